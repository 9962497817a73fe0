/*
 * Composes each image in an input folder with the same-named image from a shadow folder into one
 * PNG, and writes the composite's drawing offset to a Placements text file. The start handler
 * saves the settings, counts the .png/.bmp inputs for the progress bar and starts a
 * BackgroundWorker. DoWork_Handler reads both folders' offsets with ReadOffset, calls OutComPng
 * for images that have a shadow, and copies or converts the rest together with their offset files.
 * Paths, checkbox state and shadow value are copied into fields before the worker starts, so the
 * worker reads fields rather than controls.
 */
using App1;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace WpfApp1
{
	public class ShadowConfig
	{
		public float cshear { get; set; }
		public float cScaleH { get; set; }

		public ShadowConfig(float _cshear,float _cScaleH)
		{
			cshear = _cshear;
			cScaleH = _cScaleH;
		}
	}

	/// <summary>
	/// ComShadow.xaml 的交互逻辑
	/// </summary>
	public partial class ComShadow : Window
	{
		private const string FolderName = "ComShadow";
		private BackgroundWorker bgWorker;
		private string inPath;
		private string shadowPath;
		/// <summary>
		/// Checkbox state captured on the window thread; when true, images pass through
		/// ImageLibraries.GeneralConvert4 before being saved or composed.
		/// </summary>
		private bool? isCbMesF;
		private string outPath;
		/// <summary>
		/// Offsets keyed by file name without extension, read from the input and shadow folders at
		/// the start of each run.
		/// </summary>
		private Dictionary<string, Point> pngOffsetDic;
		private Dictionary<string, Point> shadowOffsetDic;
		/// <summary>
		/// Two-second timer that starts fading out the message banner.
		/// </summary>
		private System.Windows.Forms.Timer _timerGetTime2;
		/// <summary>
		/// 255 leaves shadows unchanged; any other value taken from tbout3 is applied with
		/// GeneralConvertShadow.
		/// </summary>
		private byte shadowColor = 255;

		public ComShadow()
		{
			InitializeComponent();
			this.Title += Util.GetWebsiteStr();
			textBox1.Text = FolderPathHelper.GetLastPath(FolderName, "input");
			textBox2.Text = FolderPathHelper.GetLastPath(FolderName, "output");
			tBShadow.Text = FolderPathHelper.GetLastPath(FolderName, "tBShadow");
			// The saved shadow value is shown only if it parses as a byte; otherwise the field
			// keeps its default text.
			string inStr = FolderPathHelper.GetLastPath(FolderName, "tbout3");
			byte temp;
			if (Byte.TryParse(inStr, out temp))
			{
				tbout3.Text = inStr;
			}
			_timerGetTime2 = new System.Windows.Forms.Timer();
			_timerGetTime2.Tick += new System.EventHandler(HandleTime2);
			_timerGetTime2.Interval = 2000;
		}

		private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (Util.mainScene != null)
			{
				Util.mainScene.Show();
			}
		}

		/// <summary>
		/// 从文件夹获取路径配置重写
		/// </summary>
		public string GetButton_Click(string pathType)
		{
			var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = "请选择文件夹" };

			//新建文件夹按钮
			dialog.ShowNewFolderButton = true;

			string path = "";
			try
			{
				// The dialog opens at the last saved path for this key. If it is cancelled, that
				// saved path is returned unchanged; a failure to read it is shown and then
				// rethrown.
				path = FolderPathHelper.GetLastPath(FolderName, pathType);
			}
			catch (Exception e)
			{
				System.Windows.MessageBox.Show(string.Format("获取路径失败：{0}", e));
				throw;
			}
			dialog.SelectedPath = path;

			//显示文件夹浏览对话框
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				path = dialog.SelectedPath;
			}

			return path;
		}

		private void SaveVersions()
		{
			Util.SaveFolderPath(FolderName, "input", this.textBox1.Text);
			Util.SaveFolderPath(FolderName, "output", this.textBox2.Text);
			Util.SaveFolderPath(FolderName, "tBShadow", this.tBShadow.Text);
			Util.SaveFolderPath(FolderName, "tbout3", this.tbout3.Text);
		}

		private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
		{
			textBox1.Text = GetButton_Click("input");
		}

		private void BtnOutFileClicked(object sender, RoutedEventArgs e)
		{
			textBox2.Text = GetButton_Click("output");
		}


		private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
		{
			tBShadow.Text = GetButton_Click("tBShadow");
		}

		private void AnimationHeightCompleted(object sender, EventArgs e)
		{
			mesShow.Visibility = Visibility.Hidden;
		}
		public void HandleTime2(Object myObject,
			EventArgs myEventArgs)
		{
			// Stopping first makes the timer fire once per message; the fade-out's completion
			// handler then hides the banner.
			_timerGetTime2.Stop();
			DoubleAnimation opaAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
			opaAnimation.Completed += AnimationHeightCompleted;
			this.mesShow.BeginAnimation(Grid.OpacityProperty, opaAnimation);
		}
		private void ShowMessageLable(string str)
		{
			MessageLable.Content = str;
			mesShow.Opacity = 0;
			mesShow.Visibility = Visibility.Visible;
			DoubleAnimation opaAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
			this.mesShow.BeginAnimation(Grid.OpacityProperty, opaAnimation);
			// Stop followed by Start restarts the two-second countdown, so each new message stays
			// fully visible for its own interval.
			_timerGetTime2.Stop();
			_timerGetTime2.Start();
		}

		public void SetProcedureState(bool state)
		{
			// The bar and label are reset on every state change, and the start button stays hidden
			// while a run is active.
			this.progressBar.Value = 0.0;
			this.LabelProgress.Content = "0%";
			if (state)
			{
				this.btnStart.Visibility = Visibility.Hidden;
				return;
			}
			this.btnStart.Visibility = Visibility.Visible;
		}
		private void BtnCommandClicked(object sender, RoutedEventArgs e)
		{
			if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0)
			{
				System.Windows.MessageBox.Show("请选择文件！");
				return;
			}
			this.inPath = textBox1.Text;
			this.shadowPath = tBShadow.Text;
			this.isCbMesF = cbMesF.IsChecked;
			// Output goes to a subfolder named after the input folder. For example, input D:\a\hum
			// and output D:\out give D:\out\hum.
			this.outPath = Path.Combine(textBox2.Text, Path.GetFileName(this.inPath));
			Util.CreateDir(this.outPath);
			byte temp;
			// An unparsable value keeps whatever shadowColor already holds, initially 255.
			if (Byte.TryParse(tbout3.Text, out temp))
			{
				shadowColor = temp;
			}
			SetProcedureState(true);
			SaveVersions();
			IEnumerable<string> source = Directory.GetFiles(this.inPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".bmp"));
			this.progressBar.Maximum = (double)source.Count<string>();
			this.bgWorker = new BackgroundWorker();
			this.bgWorker.WorkerReportsProgress = true;
			this.bgWorker.WorkerSupportsCancellation = true;
			this.bgWorker.DoWork += new DoWorkEventHandler(this.DoWork_Handler);
			this.bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.ProgressChanged_Handler);
			this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RunWorkerCompleted_Handler);
			if (!this.bgWorker.IsBusy)
			{
				this.bgWorker.RunWorkerAsync();
			}
		}

		private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
		{
			this.progressBar.Value = (double)args.ProgressPercentage;
			// Progress counts only images that had a shadow, measured against all inputs. For
			// example, 3 reported of 12 images gives 3*100/12 = 25%; integer division truncates.
			int num = args.ProgressPercentage * 100 / (int)this.progressBar.Maximum;
			this.LabelProgress.Content = num.ToString() + "%";
		}

		private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
		{
			this.SetProcedureState(false);
			this.bgWorker.CancelAsync();
			// An exception thrown in DoWork_Handler arrives here as args.Error and is shown
			// instead of the success message.
			if (args.Error != null)
			{
				MessageBox.Show(string.Format("运行失败：{0}", args.Error.Message), "消息");
				return;
			}
			MessageBox.Show("运行成功", "消息");
		}

		private void DoWork_Handler(object sender, DoWorkEventArgs args)
		{
			this.pngOffsetDic = this.ReadOffset(this.inPath);
			this.shadowOffsetDic = this.ReadOffset(this.shadowPath);
			string text = string.Empty;
			// The offset folder is Pos when it exists, otherwise Placements; ReadOffset uses the
			// same rule.
			string text2 = Path.Combine(this.inPath, "Pos");
			string text3 = Path.Combine(this.inPath, "Placements");
			if (Directory.Exists(text3))
			{
				text = text3;
			}
			if (Directory.Exists(text2))
			{
				text = text2;
			}
			int num = 0;
			foreach (string text4 in Directory.GetFiles(this.inPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".bmp")))
			{
				// The shadow is found by replacing the input folder in the full path with the
				// shadow folder, so it must share both file name and extension.
				string text5 = text4.Replace(this.inPath, this.shadowPath);
				if (File.Exists(text5))
				{
					num++;
					this.bgWorker.ReportProgress(num);
					this.OutComPng(text4, text5);
				}
				else
				{
					// Without a shadow, the image is copied, or converted when the checkbox is
					// set, under a .png name. Its offset file, if any, is copied unchanged into
					// Placements.
					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text4);
					string text6 = Path.Combine(this.outPath, fileNameWithoutExtension + ".png");
					if (this.isCbMesF == true)
					{
						ImageLibraries.GeneralConvert4(new Bitmap(text4, false), 0).Save(text6);
					}
					else
					{
						File.Copy(text4, text6, true);
					}
					string text7 = Path.Combine(text, fileNameWithoutExtension + ".txt");
					if (File.Exists(text7))
					{
						string text8 = Path.Combine(this.outPath, "Placements");
						Util.CheckDir(text8);
						string destFileName = Path.Combine(text8, fileNameWithoutExtension + ".txt");
						File.Copy(text7, destFileName, true);
					}
				}
			}
		}

		private void OutComPng(string pngPath, string shadowPngPath)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(pngPath);
			Point point;
			// A missing offset leaves the default Point, (0,0).
			this.pngOffsetDic.TryGetValue(fileNameWithoutExtension, out point);
			Point point2;
			this.shadowOffsetDic.TryGetValue(fileNameWithoutExtension, out point2);
			Bitmap bitmap = new Bitmap(pngPath, false);
			Bitmap bitmap2 = new Bitmap(shadowPngPath, false);
			if (this.isCbMesF == true)
			{
				bitmap = ImageLibraries.GeneralConvert4(bitmap, 0);
				bitmap2 = ImageLibraries.GeneralConvert4(bitmap2, 0);
			}

			if (shadowColor != 255)
			{
				bitmap2 = ImageLibraries.GeneralConvertShadow(bitmap2, shadowColor);
			}
			// The canvas starts as both widths and both heights summed, plus any positive offset
			// of the main image.
			int num = bitmap.Width + bitmap2.Width;
			int num2 = bitmap.Height + bitmap2.Height;
			if (point.X > 0)
			{
				num += point.X;
			}
			if (point.Y > 0)
			{
				num2 += point.Y;
			}
			// point3 is the new origin. On each axis where the main offset is negative it is the
			// smaller of the two offsets; otherwise it is 0. For example, main (-10,-20) and
			// shadow (-5,-30) give (-10,-30), so the canvas grows by 10 and 30, the shadow lands
			// at (5,0) and the main image at (0,10).
			Point point3 = default(Point);
			if (point.X < 0)
			{
				point3.X = ((point2.X < point.X) ? point2.X : point.X);
			}
			if (point.Y < 0)
			{
				point3.Y = ((point2.Y < point.Y) ? point2.Y : point.Y);
			}
			Bitmap bitmap3 = new Bitmap(num - point3.X, num2 - point3.Y);
			Graphics graphics = Graphics.FromImage(bitmap3);
			// The shadow is drawn first so that the main image covers it where they overlap.
			graphics.DrawImage(bitmap2, new Rectangle(point2.X - point3.X, point2.Y - point3.Y, bitmap2.Width, bitmap2.Height), new Rectangle(0, 0, bitmap2.Width, bitmap2.Height), GraphicsUnit.Pixel);
			graphics.DrawImage(bitmap, new Rectangle(point.X - point3.X, point.Y - point3.Y, bitmap.Width, bitmap.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
			string text = Path.Combine(this.outPath, fileNameWithoutExtension + ".png");
			bitmap3.Save(text);
			graphics.Dispose();
			bitmap.Dispose();
			bitmap2.Dispose();
			bitmap3.Dispose();
			string text2 = Path.Combine(this.outPath, "Placements");
			Util.CheckDir(text2);
			using (FileStream fileStream = new FileStream(Path.Combine(text2, fileNameWithoutExtension + ".txt"), FileMode.Create))
			{
				StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.Default);
				// The new origin becomes the composite's offset, written as one integer per line
				// in the same layout ReadOffset parses.
				streamWriter.WriteLine(point3.X);
				streamWriter.WriteLine(point3.Y);
				streamWriter.Flush();
				streamWriter.Close();
			}
		}

		private Dictionary<string, Point> ReadOffset(string cPath)
		{
			Dictionary<string, Point> dictionary = new Dictionary<string, Point>();
			string text = string.Empty;
			string text2 = Path.Combine(cPath, "Pos");
			string text3 = Path.Combine(cPath, "Placements");
			if (Directory.Exists(text3))
			{
				text = text3;
			}
			if (Directory.Exists(text2))
			{
				text = text2;
			}
			// When neither Pos nor Placements exists, the folder is empty and no offsets are
			// returned.
			if (!Directory.Exists(text))
			{
				return dictionary;
			}
			foreach (string text4 in from s in Directory.GetFiles(text, "*.*", SearchOption.TopDirectoryOnly)
									 where s.ToLower().EndsWith(".txt")
									 select s)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(text4);
				string[] array = File.ReadAllText(text4, Encoding.Default).Split(new string[]
				{
					"\r\n"
				}, StringSplitOptions.RemoveEmptyEntries);
				int x;
				int y;
				Point point;
				// Each file is split on CRLF with blank lines dropped. Its first two lines must
				// parse as integers X and Y, otherwise the file is skipped; only the first entry
				// for a name is kept.
				if (array.Length > 1 && int.TryParse(array[0], out x) && int.TryParse(array[1], out y) && !dictionary.TryGetValue(fileNameWithoutExtension, out point))
				{
					dictionary.Add(fileNameWithoutExtension, new Point(x, y));
				}
			}
			return dictionary;
		}
	}
}
