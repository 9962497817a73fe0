using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace WpfApp1
{
	public class MapBinData
	{
		public int w;
		public int h;
		public Dictionary<int, List<int>> data;

		public MapBinData()
		{
			data = new Dictionary<int, List<int>>();
		}
	}
	public class MatrixData
	{
		public int ver;
		public int[][] matrix;
		public MatrixData()
		{
		}
	}
    /// <summary>
    /// ClearUselessMap.xaml 的交互逻辑
    /// </summary>
    public partial class ClearUselessMap : System.Windows.Window
    {

		private const string FolderName = "ClearUselessMap";

		private string inPath;
		private string outPath;
		private Dictionary<string, bool> mapDic;
		private Dictionary<string, bool> lsObjDic;
		private Dictionary<string, bool> lsTileDic;
		private Dictionary<string, bool> lsSmtileDic;

		public ClearUselessMap()
		{
			this.InitializeComponent();

			this.textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev", "");
			this.textBox2.Text = Util.GetFolderPath(FolderName, "mirserver", "generalMirserver", "");
		}

		private void SaveVersions()
		{
			Util.SaveFolderPath(FolderName, "input", this.textBox1.Text, "generalDev");
			Util.SaveFolderPath(FolderName, "mirserver", this.textBox2.Text);
		}

		private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
		{
			var dialog = new FolderBrowserDialog() { Description = "请选择文件夹", ShowNewFolderButton = true };

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.textBox1.Text = dialog.SelectedPath;
			}
		}

		private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
		{
			var dialog = new FolderBrowserDialog() { Description = "请选择文件夹", ShowNewFolderButton = true };

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.textBox2.Text = dialog.SelectedPath;
			}
		}

		private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (Util.mainScene != null)
			{
				Util.mainScene.Show();
			}
		}

		/// <summary>
		/// Deletes files permanently. The order matters: read names from MapInfo.txt, delete
		/// unnamed .map files, then read the remaining maps to find the used object, tile and
		/// small-tile image sets and delete the rest.
		/// </summary>
		private void ClearResClicked(object sender, RoutedEventArgs e)
		{
			if (!Directory.Exists(this.textBox1.Text))
			{
				System.Windows.MessageBox.Show("客户端目录目录不存在!", "提示");
				return;
			}
			if (!Directory.Exists(this.textBox2.Text))
			{
				System.Windows.MessageBox.Show("版本目录不存在!", "提示");
				return;
			}
			string text = Path.Combine(this.textBox2.Text, "Mir200\\Envir\\MapInfo.txt");
			if (!File.Exists(text))
			{
				System.Windows.MessageBox.Show(text + "不存在!", "提示");
				return;
			}
			this.SaveVersions();
			this.lsObjDic = new Dictionary<string, bool>();
			this.lsTileDic = new Dictionary<string, bool>();
			this.lsSmtileDic = new Dictionary<string, bool>();
			this.mapDic = new Dictionary<string, bool>();
			// Lines are split on CRLF only, and lines starting with ';' are skipped. The name is
			// the first space- or tab-separated word inside the first [...], taking the part after
			// '|' if there is one: "[a|b c]" gives "b".
			string[] array = File.ReadAllText(text, Encoding.Default).Split(new string[]
			{
				"\r\n"
			}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string text2 in array)
			{
				if (!text2[0].ToString().Equals(";"))
				{
					string value = new Regex("\\[([^]]+)\\]", RegexOptions.IgnoreCase).Match(text2).Groups[1].Value;
					if (!string.IsNullOrEmpty(value))
					{
						string[] array3 = value.Split(new string[]
						{
							" ",
							"\t"
						}, StringSplitOptions.RemoveEmptyEntries);
						if (Enumerable.Count<string>(array3) != 0)
						{
							if (array3[0].Contains("|"))
							{
								string[] array4 = array3[0].Split(new char[]
								{
									'|'
								});
								if (Enumerable.Count<string>(array4) != 0)
								{
									this.mapDic[array4[1].Trim()] = true;
								}
							}
							else
							{
								this.mapDic[array3[0].Trim()] = true;
							}
						}
					}
				}
			}
			List<string> list = new List<string>();
			string path = Path.Combine(this.textBox1.Text, "scene\\map");
			// Matching is by name without extension and is case-sensitive.
			foreach (string text3 in Enumerable.Where<string>(Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".map")))
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text3);
				if (!this.mapDic.ContainsKey(fileNameWithoutExtension))
				{
					list.Add(fileNameWithoutExtension);
				}
			}
			if (Enumerable.Count<string>(list) > 0)
			{
				string text4 = "";
				// Lists at most 100 names, five per line; 12 names give lines of 5, 5 and 2.
				int num = 1;
				foreach (string text5 in list)
				{
					if (num > 100)
					{
						text4 += "...";
						break;
					}
					text4 = text4 + text5 + "\t";
					if (num % 5 == 0)
					{
						text4 += "\r\n";
					}
					num++;
				}
				// Answering No returns before any deletion, including the image cleanup.
				if (System.Windows.MessageBox.Show("确定清理无用地图么？\r\n" + text4, "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
				foreach (string text6 in list)
				{
					File.Delete(Path.Combine(path, text6 + ".map"));
				}
			}
			// The folder is scanned again after deletion so that only surviving maps mark image
			// sets as used.
			foreach (string text7 in Enumerable.Where<string>(Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".map")))
			{
				this.LoadMap(text7);
			}
			string text8 = Path.Combine(this.textBox1.Text, "scene\\objects");
			// An empty set skips the folder, so if no map yields an id, no image is deleted.
			if (this.lsObjDic.Count > 0 && Directory.Exists(text8))
			{
				foreach (string text9 in Enumerable.Where<string>(Directory.GetFiles(text8, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".plist")))
				{
					string text10 = Path.GetFileNameWithoutExtension(text9);
					// The set id is the digit run between leading non-digits and '_', so
					// "ab3_12.png" and "ab3_12.plist" both give "3". Names the pattern does not
					// match are deleted.
					string value2 = new Regex("\\D+(\\d+)_\\d+", RegexOptions.IgnoreCase).Match(text10).Groups[1].Value;
					if (!this.lsObjDic.ContainsKey(value2))
					{
						File.Delete(text9);
					}
				}
			}
			string text11 = Path.Combine(this.textBox1.Text, "scene\\tiles");
			if (this.lsTileDic.Count > 0 && Directory.Exists(text11))
			{
				foreach (string text12 in Enumerable.Where<string>(Directory.GetFiles(text11, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".plist")))
				{
					string text13 = Path.GetFileNameWithoutExtension(text12);
					string value3 = new Regex("\\D+(\\d+)_\\d+", RegexOptions.IgnoreCase).Match(text13).Groups[1].Value;
					if (!this.lsTileDic.ContainsKey(value3))
					{
						File.Delete(text12);
					}
				}
			}
			string text14 = Path.Combine(this.textBox1.Text, "scene\\smtiles");
			if (this.lsSmtileDic.Count > 0 && Directory.Exists(text14))
			{
				foreach (string text15 in Enumerable.Where<string>(Directory.GetFiles(text14, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".plist")))
				{
					string text16 = Path.GetFileNameWithoutExtension(text15);
					string value4 = new Regex("\\D+(\\d+)_\\d+", RegexOptions.IgnoreCase).Match(text16).Groups[1].Value;
					if (!this.lsSmtileDic.ContainsKey(value4))
					{
						File.Delete(text15);
					}
				}
			}
			System.Windows.MessageBox.Show("清理完成", "完成");
		}

		/// <summary>
		/// Ids are stored as the index byte plus one, in decimal: byte 2 marks set "3".
		/// </summary>
		private void LoadMap(string mapPath)
		{
			FileInfo fileInfo = new FileInfo(mapPath);
			if (fileInfo.Length == 0L && System.Windows.MessageBox.Show("地图文件错误, 是否删除？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				File.Delete(mapPath);
				return;
			}
			// Header: two loop counts, 24 skipped bytes, then 24 bytes whose first byte picks the
			// cell size. A cell is 12 bytes by default, 14 for format 2 and 36 for format 6.
			BinaryReader binaryReader = new BinaryReader(new FileStream(mapPath, FileMode.Open));
			ushort num;
			ushort num2;
			int num3;
			try
			{
				num = binaryReader.ReadUInt16();
				num2 = binaryReader.ReadUInt16();
				binaryReader.ReadBytes(16);
				binaryReader.ReadBytes(8);
				byte[] bytes = binaryReader.ReadBytes(24);
				num3 = Encoding.ASCII.GetChars(bytes)[0];
			}
			catch (Exception)
			{
				binaryReader.Close();
				return;
			}
			for (int i = 0; i < (int)num; i++)
			{
				for (int j = 0; j < (int)num2; j++)
				{
					try
					{
						ushort num4 = binaryReader.ReadUInt16();
						ushort num5 = binaryReader.ReadUInt16();
						ushort num6 = binaryReader.ReadUInt16();
						byte[] array = binaryReader.ReadBytes(6);
						char c = '\0';
						char c2 = '\0';
						char c3 = '\0';
						if (num3 == 2)
						{
							byte[] array2 = binaryReader.ReadBytes(2);
							c = (char)array[4];
							c2 = (char)array2[0];
							c3 = (char)array2[1];
						}
						else if (num3 == 6)
						{
							byte[] array3 = binaryReader.ReadBytes(2);
							c = (char)array[4];
							c2 = (char)array3[0];
							c3 = (char)array3[1];
							binaryReader.ReadBytes(22);
						}
						else
						{
							c = (char)array[4];
						}
						string.Format("{0},{1}", i, j);
						int num7 = -1;
						int num8 = 0;
						// Only the low 15 bits count: 0x8000 marks no object, but 0x8005 does.
						int num9 = (int)num6 & 32767;
						if (num9 > 0)
						{
							num7 = num9 - 1;
							num8 = (int)c;
						}
						if (num7 != -1)
						{
							this.lsObjDic[(num8 + 1).ToString()] = true;
						}
						// Tile ids are read only from cells where both indices are even.
						if (((int)num4 & 32767) > 0 && j % 2 == 0 && i % 2 == 0)
						{
							this.lsTileDic[((int)c2 + 1).ToString()] = true;
						}
						int num10 = -1;
						int num11 = 0;
						ushort num12 = num5;
						// This field is tested whole, with no mask.
						if (num12 > 0)
						{
							num10 = (int)(num12 - 1);
							num11 = (int)c3;
						}
						if (num10 > -1)
						{
							this.lsSmtileDic[(num11 + 1).ToString()] = true;
						}
					}
					catch (Exception)
					{
						binaryReader.Close();
						return;
					}
				}
			}

			binaryReader.Close();
		}
	}
}
