/*
 * Removes client map files that the server's map list no longer names, then removes scene image
 * sheets that none of the remaining maps uses. The click handler checks both folders and
 * MapInfo.txt, and collects the listed map names into mapDic. It lists the .map files missing from
 * it and deletes them after confirmation. It then parses every remaining map with LoadMap, which
 * records the object, tile and small-tile set numbers in three dictionaries; these must be filled
 * before the objects, tiles and smtiles folders are pruned against them. All four dictionaries are
 * rebuilt on each click.
 */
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

		/// <summary>
		/// Key under which both folder paths are saved and restored through Util.
		/// </summary>
		private const string FolderName = "ClearUselessMap";

		private string inPath;
		private string outPath;
		/// <summary>
		/// Names of maps listed in MapInfo.txt; only the keys matter, every value stored is true.
		/// </summary>
		private Dictionary<string, bool> mapDic;
		/// <summary>
		/// Set numbers, as decimal strings, seen in any map's cells for objects, tiles and small
		/// tiles; an image sheet whose number is absent gets deleted.
		/// </summary>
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
			string mapInfoPath = Path.Combine(this.textBox2.Text, "Mir200\\Envir\\MapInfo.txt");
			if (!File.Exists(mapInfoPath))
			{
				System.Windows.MessageBox.Show(mapInfoPath + "不存在!", "提示");
				return;
			}
			this.SaveVersions();
			this.lsObjDic = new Dictionary<string, bool>();
			this.lsTileDic = new Dictionary<string, bool>();
			this.lsSmtileDic = new Dictionary<string, bool>();
			this.mapDic = new Dictionary<string, bool>();
			// Lines are split on CRLF only and blank lines are dropped, so each remaining line has
			// at least one character for the comment check below.
			string[] lines = File.ReadAllText(mapInfoPath, Encoding.Default).Split(new string[]
			{
				"\r\n"
			}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string line in lines)
			{
				// Lines starting with ';' are comments and contribute no map.
				if (!line[0].ToString().Equals(";"))
				{
					// The contents of the first [...] block are split on spaces and tabs, and the
					// first word is the entry. For example "[0|mapA Town]" gives "0|mapA", and the
					// part after the first '|' makes "mapA" the key. Lines without brackets give
					// an empty group and are skipped.
					string bracket = new Regex("\\[([^]]+)\\]", RegexOptions.IgnoreCase).Match(line).Groups[1].Value;
					if (!string.IsNullOrEmpty(bracket))
					{
						string[] words = bracket.Split(new string[]
						{
							" ",
							"\t"
						}, StringSplitOptions.RemoveEmptyEntries);
						if (Enumerable.Count<string>(words) != 0)
						{
							if (words[0].Contains("|"))
							{
								string[] names = words[0].Split(new char[]
								{
									'|'
								});
								if (Enumerable.Count<string>(names) != 0)
								{
									this.mapDic[names[1].Trim()] = true;
								}
							}
							else
							{
								this.mapDic[words[0].Trim()] = true;
							}
						}
					}
				}
			}
			// Map files are matched by file name without extension against the keys, which compare
			// case-sensitively.
			List<string> unusedMaps = new List<string>();
			string mapDir = Path.Combine(this.textBox1.Text, "scene\\map");
			foreach (string mapFile in Enumerable.Where<string>(Directory.GetFiles(mapDir, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".map")))
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(mapFile);
				if (!this.mapDic.ContainsKey(fileNameWithoutExtension))
				{
					unusedMaps.Add(fileNameWithoutExtension);
				}
			}
			if (Enumerable.Count<string>(unusedMaps) > 0)
			{
				string listText = "";
				int count = 1;
				foreach (string name in unusedMaps)
				{
					// The confirmation lists at most 100 names, five per line. For example, 7
					// unused maps show five names, a line break, then two; a 101st name appends
					// "..." instead.
					if (count > 100)
					{
						listText += "...";
						break;
					}
					listText = listText + name + "\t";
					if (count % 5 == 0)
					{
						listText += "\r\n";
					}
					count++;
				}
				// Choosing No ends the whole cleanup, so the image folders are not pruned either.
				if (System.Windows.MessageBox.Show("确定清理无用地图么？\r\n" + listText, "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
				foreach (string name in unusedMaps)
				{
					File.Delete(Path.Combine(mapDir, name + ".map"));
				}
			}
			// The folder is listed again so that only maps that survived the deletion feed the set
			// dictionaries.
			foreach (string mapFile in Enumerable.Where<string>(Directory.GetFiles(mapDir, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".map")))
			{
				// A map that can't be read whole would leave its image sets unmarked, so nothing is
				// deleted.
				if (!this.LoadMap(mapFile))
				{
					System.Windows.MessageBox.Show(mapFile + " 读取失败", "错误");
					return;
				}
			}
			string objectsDir = Path.Combine(this.textBox1.Text, "scene\\objects");
			// A folder is pruned only when at least one map referenced that kind of image and the
			// folder exists; with an empty set every sheet would fail the lookup.
			if (this.lsObjDic.Count > 0 && Directory.Exists(objectsDir))
			{
				foreach (string file in Enumerable.Where<string>(Directory.GetFiles(objectsDir, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".plist")))
				{
					string name = Path.GetFileNameWithoutExtension(file);
					// The set number is the digits between a non-digit prefix and an underscore,
					// e.g. "objects3_0" gives "3". A name without that shape yields an empty
					// string, which is never a key, so that file is deleted too.
					string setId = new Regex("\\D+(\\d+)_\\d+", RegexOptions.IgnoreCase).Match(name).Groups[1].Value;
					if (!this.lsObjDic.ContainsKey(setId))
					{
						File.Delete(file);
					}
				}
			}
			string tilesDir = Path.Combine(this.textBox1.Text, "scene\\tiles");
			// Same rule as the objects folder, checked against the tile sets.
			if (this.lsTileDic.Count > 0 && Directory.Exists(tilesDir))
			{
				foreach (string file in Enumerable.Where<string>(Directory.GetFiles(tilesDir, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".plist")))
				{
					string name = Path.GetFileNameWithoutExtension(file);
					string setId = new Regex("\\D+(\\d+)_\\d+", RegexOptions.IgnoreCase).Match(name).Groups[1].Value;
					if (!this.lsTileDic.ContainsKey(setId))
					{
						File.Delete(file);
					}
				}
			}
			string smtilesDir = Path.Combine(this.textBox1.Text, "scene\\smtiles");
			// Same rule again, checked against the small-tile sets.
			if (this.lsSmtileDic.Count > 0 && Directory.Exists(smtilesDir))
			{
				foreach (string file in Enumerable.Where<string>(Directory.GetFiles(smtilesDir, "*.*", SearchOption.TopDirectoryOnly), (string s) => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".plist")))
				{
					string name = Path.GetFileNameWithoutExtension(file);
					string setId = new Regex("\\D+(\\d+)_\\d+", RegexOptions.IgnoreCase).Match(name).Groups[1].Value;
					if (!this.lsSmtileDic.ContainsKey(setId))
					{
						File.Delete(file);
					}
				}
			}
			System.Windows.MessageBox.Show("清理完成", "完成");
		}

		/// <summary>
		/// Ids are stored as the index byte plus one, in decimal: byte 2 marks set "3". Returns
		/// false when the map ends before all its cells are read.
		/// </summary>
		private bool LoadMap(string mapPath)
		{
			FileInfo fileInfo = new FileInfo(mapPath);
			// An empty file can be deleted on request and then counts as read. If the user
			// declines, the first header read below throws and the map is reported as unreadable.
			if (fileInfo.Length == 0L && System.Windows.MessageBox.Show("地图文件错误, 是否删除？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				File.Delete(mapPath);
				return true;
			}
			BinaryReader binaryReader = new BinaryReader(new FileStream(mapPath, FileMode.Open));
			ushort width;
			ushort height;
			int format;
			try
			{
				// The header holds width and height as little-endian 16-bit values, 24 skipped
				// bytes, then a 24-byte block whose first byte selects the cell layout, 52 bytes
				// in all.
				width = binaryReader.ReadUInt16();
				height = binaryReader.ReadUInt16();
				binaryReader.ReadBytes(16);
				binaryReader.ReadBytes(8);
				byte[] bytes = binaryReader.ReadBytes(24);
				// ASCII decoding keeps byte values 0–127 as the same char code, so a first byte of
				// 2 or 6 gives format 2 or 6; any other value uses the plain cell layout.
				format = Encoding.ASCII.GetChars(bytes)[0];
			}
			catch (Exception)
			{
				binaryReader.Close();
				return false;
			}
			// Cells are stored column by column: for each x, all y values follow in order.
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					try
					{
						ushort tileImg = binaryReader.ReadUInt16();
						ushort smTileImg = binaryReader.ReadUInt16();
						ushort objImg = binaryReader.ReadUInt16();
						// A cell starts with three 16-bit image numbers and six bytes, the fifth
						// holding the object set. Format 2 adds two bytes for the tile and
						// small-tile sets (14 bytes per cell), and format 6 adds those plus 22
						// skipped bytes (36). Other formats leave both sets at 0, which marks set
						// "1".
						byte[] cellBytes = binaryReader.ReadBytes(6);
						char objArea = '\0';
						char tileArea = '\0';
						char smTileArea = '\0';
						if (format == 2)
						{
							byte[] areaBytes = binaryReader.ReadBytes(2);
							objArea = (char)cellBytes[4];
							tileArea = (char)areaBytes[0];
							smTileArea = (char)areaBytes[1];
						}
						else if (format == 6)
						{
							byte[] areaBytes = binaryReader.ReadBytes(2);
							objArea = (char)cellBytes[4];
							tileArea = (char)areaBytes[0];
							smTileArea = (char)areaBytes[1];
							binaryReader.ReadBytes(22);
						}
						else
						{
							objArea = (char)cellBytes[4];
						}
						int objIndex = -1;
						int objSet = 0;
						// The top bit of the object number is masked off, so 0x8000 alone counts
						// as no object. For example, 0x8005 with set byte 0 marks object set "1".
						int objId = objImg & 32767;
						if (objId > 0)
						{
							objIndex = objId - 1;
							objSet = objArea;
						}
						if (objIndex != -1)
						{
							this.lsObjDic[(objSet + 1).ToString()] = true;
						}
						// Tiles are recorded only on cells where both x and y are even, so a tile
						// number in any odd row or column is ignored. Its top bit is masked like
						// the object number.
						if ((tileImg & 32767) > 0 && j % 2 == 0 && i % 2 == 0)
						{
							this.lsTileDic[(tileArea + 1).ToString()] = true;
						}
						int smTileIndex = -1;
						int smTileSet = 0;
						// The small-tile number is tested without masking, so any nonzero value
						// marks its set.
						if (smTileImg > 0)
						{
							smTileIndex = smTileImg - 1;
							smTileSet = smTileArea;
						}
						if (smTileIndex > -1)
						{
							this.lsSmtileDic[(smTileSet + 1).ToString()] = true;
						}
					}
					catch (Exception)
					{
						binaryReader.Close();
						return false;
					}
				}
			}

			binaryReader.Close();
			return true;
		}
	}
}
