/*
 * Converts every PNG under the input folder to a gzipped EtcTool result in a mirrored output tree,
 * then copies the remaining input files and can run CreateSF.exe over the output.
 * BtnCommandClicked checks both folders, fills the shared fields inPath, outPath, outPath2,
 * outSelIndex and pngList, and starts a BackgroundWorker. Its DoWork_Handler does all the file
 * work. Progress is the running count file_num measured against proMaxNum. When isCbMax is set,
 * the PNG list is split across eight parallel workers, each with its own tool folder copied from
 * tools\oldEtc. On success, RunWorkerCompleted_Handler deletes the outCaChe scratch folder and
 * opens the output folder.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Path = System.IO.Path;
using System;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zlib;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NPOI;
using NPOI.XSSF.UserModel;
using System.Diagnostics.PerformanceData;
using System.Net.Sockets;
using ICSharpCode.SharpZipLib.Zip;
using System.CodeDom;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using WpfApp1;
using System.Windows.Interop;
using System.Collections;


namespace WpfApp1
{
	/// <summary>
	/// SpPngToEtc.xaml 的交互逻辑
	/// </summary>
	public partial class SpPngToEtc : System.Windows.Window
	{
		/// <summary>
		/// Passed with "input" or "output" to Util's folder save and load calls.
		/// </summary>
		const string FolderName = "SpPngToEtc";
		private string inPath;
		private string mirPath;
		private string outName;
		private string outPath;
		private bool isCbJm;
		private bool isCbMax;
		/// <summary>
		/// Scratch root (root_path\outCaChe) for flattened PNGs and encoder results before they are
		/// gzipped; it is deleted only after a run without error.
		/// </summary>
		private string outPath2;
		/// <summary>
		/// 1 fills the background with opaque black, 2 with black at alpha 1; set from rb1/rb2
		/// before each run.
		/// </summary>
		private int outSelIndex;

		private BackgroundWorker bgWorker = new BackgroundWorker();
		private string errorStr = "";
		/// <summary>
		/// Denominator for the progress bar; set to the PNG count, then to the encryption file
		/// count if that phase runs.
		/// </summary>
		private double proMaxNum = 100;
		/// <summary>
		/// A deferred Where over the array from Directory.GetFiles, so Count() and each GetUseList
		/// call re-filter that array without rescanning the disk.
		/// </summary>
		private IEnumerable<string> pngList = new List<string>() ;
		private string comStr = "";

		public string ReceiveMes;
		private Dictionary<int, string> modelTypeDic;
		private string useKey;
		private static readonly CancellationTokenSource cts = new CancellationTokenSource();
		private string root_path;
		private BackgroundWorker newKeyWorker;
		private Window setPath;
		/// <summary>
		/// Running count of handled files sent through ReportProgress; reset to 0 before each
		/// phase.
		/// </summary>
		private int file_num;
		private System.Windows.Forms.Timer timerGetTime;
		/// <summary>
		/// Template tool folder; if it is missing, CreateEtcFunc encodes nothing.
		/// </summary>
		private string etcDefDir;

		public SpPngToEtc()
		{
			this.InitializeComponent();
			// Tool and scratch paths resolve against the working directory at the time the window
			// is created.
			root_path = System.Environment.CurrentDirectory;
			etcDefDir = Path.Combine(root_path, "tools", "oldEtc");
		}

		void UiLoaded(object sender, RoutedEventArgs e)
		{
			Title += Util.GetWebsiteStr();
			textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev", "\\anim");
			textBox2.Text = Util.GetFolderPath(FolderName, "output", "generalOut", "");
		}

		private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
		{
			var dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.Description = "请选择文件夹";
			dialog.ShowNewFolderButton = true;
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				textBox1.Text = dialog.SelectedPath;
			}
		}

		private void BtnOpenFileClicked2(object sender, RoutedEventArgs e)
		{
			var dialog = new System.Windows.Forms.FolderBrowserDialog();
			dialog.Description = "请选择文件夹";
			dialog.ShowNewFolderButton = true;
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				textBox2.Text = dialog.SelectedPath;
			}
		}

        private void TextChanged1(object sender, TextChangedEventArgs e)
        {
			Util.SaveFolderPath(FolderName, "input", textBox1.Text);
        }

        private void TextChanged2(object sender, TextChangedEventArgs e)
        {
			Util.SaveFolderPath(FolderName, "output", textBox2.Text);
		}

        /// <summary>
        /// true means a run is in progress and hides the start button; either state resets the bar
        /// and label to zero.
        /// </summary>
        public void SetProcedureState(bool state)
		{
			progressBar1.Value = 0;
			progressBar1.Maximum = 100;
			LabelProgress.Content = "0%";
			comStr = "";

			if (state)
			{
				btnStart.Visibility = Visibility.Hidden;

			}
			else
			{
				btnStart.Visibility = Visibility.Visible;
			}
		}

		void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing opens a new MainWindow centred on this window, e.g. Left 100, Width 800 and
			// a 400-wide main window give Left 300.
			MainWindow mainWindow = new MainWindow();
			mainWindow.Left = this.Left + (this.Width - mainWindow.Width) / 2.0;
			mainWindow.Top = this.Top + (this.Height - mainWindow.Height) / 2.0;
			mainWindow.Show();
		}

		/// <summary>
		/// All four folder checks run before any field or folder is touched, so a rejected click
		/// changes nothing.
		/// </summary>
		private void BtnCommandClicked(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(textBox1.Text))
			{
				MessageBox.Show("请输入导入目录！");
				return;
			}
			if (!System.IO.Directory.Exists(textBox1.Text))
			{
				MessageBox.Show("导入目录错误！");
				return;
			}
			if (string.IsNullOrEmpty(textBox2.Text))
			{
				MessageBox.Show("请输入导出目录！");
				return;
			}
			if (!System.IO.Directory.Exists(textBox2.Text))
			{
				MessageBox.Show("导出目录错误！");
				return;
			}

			SetProcedureState(true);

			inPath = textBox1.Text;
			// Takes the last path segment, e.g. C:\res\anim gives "anim", so output lands in
			// <output>\anim; a trailing backslash gives "", and outPath is then the output folder
			// itself.
			outName = System.IO.Path.GetFileNameWithoutExtension(textBox1.Text);

			outPath = System.IO.Path.Combine(textBox2.Text, outName);
			outPath2 = Path.Combine(root_path, "outCaChe");

			// Stays 1 when neither radio button is checked.
			outSelIndex = 1;
			if (rb1.IsChecked  == true)
			{
				outSelIndex = 1;
			}
			else if (rb2.IsChecked == true)
			{
				outSelIndex = 2;
			}

			Util.CheckDir(outPath);
			Util.CreateDir(outPath2);
			// Matches the extension case-insensitively and includes all subfolders.
			pngList = Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));

			file_num = 0;
			proMaxNum = pngList.Count();
			// A fresh worker per run keeps handlers from an earlier run from being attached twice.
			bgWorker = new BackgroundWorker();
			bgWorker.WorkerReportsProgress = true;
			bgWorker.WorkerSupportsCancellation = true;
			bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
			bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
			bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
			if (!bgWorker.IsBusy) bgWorker.RunWorkerAsync();

		}

		/// <summary>
		/// ProgressPercentage carries a file count, not a percentage; the label converts it, e.g.
		/// 37 of 200 shows 18.5%.
		/// </summary>
		private void ProgressChanged_Handler(object sender, ProgressChangedEventArgs args)
		{
			// ProgressChangedEventArgs参数含有一个ProgressPercentage属性，该属性表示在DoWork方法中调用      ReportProgress方法报送的进度
			progressBar1.Maximum = proMaxNum;
			progressBar1.Value = args.ProgressPercentage;

			double nowNum = args.ProgressPercentage * 100 / progressBar1.Maximum;
			nowNum = (double)Math.Round(nowNum, 2);
			// The cap means the label never reads 100%; completion resets it to 0%.
			if (nowNum > 99.8) nowNum = 99.8;

			LabelProgress.Content = (nowNum).ToString() + "%";
		}

		/// <summary>
		/// Builds the EtcTool arguments: RGBA8 format, rgba error metric, 10 jobs, effort 0, then
		/// "-output" followed by the first path and the second; CreateEtcFunc passes the scratch
		/// result path, then the flattened source.
		/// </summary>
		string GetEtcToolJson(string outputPath,
			string outputPath2)
		{
			string argStr = " -format RGBA8" +
				" -errormetric rgba" +
				" -j 10 -effort 0" +
				" -output";
			Util.setBlank(ref outputPath);
			Util.setBlank(ref outputPath2);
			return argStr + " " +
				outputPath + " " + outputPath2;
		}

        /// <summary>
        /// For each PNG in pList, copies its .plist, then either keeps a gzipped output, copies a
        /// gzipped input, or flattens, encodes and gzips the file.
        /// </summary>
        private void CreateEtcFunc(List<string> pList, string etcName)
        {
			// Without the template folder no PNG is encoded or counted, and PNGs reach the output
			// only as raw copies from CopyAllFile.
			if (!Directory.Exists(etcDefDir)) return;
			string etcDir = Path.Combine(root_path, "tools", etcName);
			// A worker's tool folder is filled from the template only once; an existing folder is
			// reused as it is.
			if (!Directory.Exists(etcDir))
			{
				Util.CreateDir(etcDir);
				foreach (string item in Directory.GetFiles(etcDefDir, "*.*", SearchOption.TopDirectoryOnly))
				{
					File.Copy(item, Path.Combine(etcDir, Path.GetFileName(item)));
				}
			}

			foreach (var file in pList)
			{
				// Skips files whose directory path contains a segment starting with a dot; skipped
				// files are not counted, so the bar may stop short of its maximum.
				if (Path.GetDirectoryName(file).Contains("\\.")) continue;
				file_num = file_num + 1;
				bgWorker.ReportProgress(file_num);

				string newfile = file;

				//复制plist
				string plistFile = newfile.Replace(".png", ".plist");
				string outPlistFile = plistFile.Replace(inPath, outPath);
				Util.CheckDir(Path.GetDirectoryName(outPlistFile));
				if (File.Exists(plistFile))
				{
					File.Copy(plistFile, outPlistFile, true);
				}

				string outPng = newfile.Replace(inPath, outPath);
				// A gzipped file already at the output path counts as done, so a rerun skips
				// finished PNGs.
				if (!File.Exists(outPng) || !Util.isGzipped(outPng))
				{
					//先Gzip压缩png
					if (Util.isGzipped(newfile))
					{
						// An input that is already gzipped is copied unchanged, without encoding.
						File.Copy(newfile, outPng, true);
					}
					else
					{
						string outPng2 = newfile.Replace(inPath, outPath2);
						Util.CheckDir(System.IO.Path.GetDirectoryName(outPng2));
						// Returns the flattened copy's path, or the original path if loading or
						// saving failed, so the encoder then reads the original.
						newfile = ChangeBendPng(newfile, outPng2);

						comStr = "_" + Path.GetFileName(outPng2);

						string outfold = Path.GetDirectoryName(outPng2);
						if (!Directory.Exists(outfold))
						{
							Directory.CreateDirectory(outfold);
						}
						Process process = new Process();
						process.StartInfo.WorkingDirectory = etcDir;
						process.StartInfo.FileName = Path.Combine(etcDir, "EtcTool.exe");
						process.StartInfo.Arguments = GetEtcToolJson(outPng2, newfile);
						process.StartInfo.CreateNoWindow = true;
						process.StartInfo.UseShellExecute = false;
						process.StartInfo.RedirectStandardInput = true;
						process.StartInfo.RedirectStandardOutput = true;
						process.StartInfo.RedirectStandardError = true;
						process.Start();
						// Both outputs are drained, so a full pipe cannot block the tool.
						process.BeginOutputReadLine();
						process.BeginErrorReadLine();
						process.WaitForExit();
						process.Close();

						// A missing encoder result, or the flattened PNG the encoder left as it was,
						// skips this file.
						if (!File.Exists(outPng2) || !Util.isEtcFile(outPng2))
						{
							continue;
						}

						Util.CheckDir(Path.GetDirectoryName(outPng));
						// Only the gzipped encoder result reaches the output; the scratch file is
						// removed afterwards.
						GzipFile(outPng2, outPng);

						File.Delete(outPng2);
					}//不存在要重新创建
					
				}

			}
        }

        /// <summary>
        /// Round-robin slice: slot id takes indices id, id+8, and so on; e.g. 20 files give id 3
        /// the files at 3, 11 and 19.
        /// </summary>
        private List<string> GetUseList(int id)
        {
			List<string> retList = new List<string>();
			int index = 0;
			foreach (var file in pngList)
			{
				if(index % 8 == id)
                {
					retList.Add(file);
				}
				index++;
			}
			return retList;
        }
        /// <summary>
        /// Each CreateEtcN takes one slice and its own tool folder, so the eight EtcTool processes
        /// never share a working directory.
        /// </summary>
        private void CreateEtc1()
        {
			var pList = GetUseList(0);
			if (pList.Count == 0) return;
			CreateEtcFunc(pList, "oldEtc");
		}
		private void CreateEtc2()
		{
			var pList = GetUseList(1);
			if (pList.Count == 0) return;
			CreateEtcFunc(pList, "oldEtc2");
		}
		private void CreateEtc3()
		{
			var pList = GetUseList(2);
			if (pList.Count == 0) return;
			CreateEtcFunc(pList, "oldEtc3");
		}
		private void CreateEtc4()
		{
			var pList = GetUseList(3);
			if (pList.Count == 0) return;
			CreateEtcFunc(pList, "oldEtc4");
		}
		private void CreateEtc5()
		{
			var pList = GetUseList(4);
			if (pList.Count == 0) return;
			CreateEtcFunc(pList, "oldEtc5");
		}
		private void CreateEtc6()
		{
			var pList = GetUseList(5);
			if (pList.Count == 0) return;
			CreateEtcFunc(pList, "oldEtc6");
		}

		private void CreateEtc7()
		{
			var pList = GetUseList(6);
			if (pList.Count == 0) return;
			CreateEtcFunc(pList, "oldEtc7");
		}

		private void CreateEtc8()
		{
			var pList = GetUseList(7);
			if (pList.Count == 0) return;
			CreateEtcFunc(pList, "oldEtc8");
		}

		/// <summary>
		/// Runs on the worker thread: encode PNGs, copy the other input files, then optionally run
		/// CreateSF.exe.
		/// </summary>
		private void DoWork_Handler(object sender, DoWorkEventArgs args)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			CancellationToken token = cts.Token;

			#region ETC压缩
			//ETC压缩
			if (isCbMax)
            {
				// Parallel.Invoke returns only after all eight slices finish, so copying starts
				// after encoding.
				Parallel.Invoke(
					() => CreateEtc1(),
					() => CreateEtc2(),
					() => CreateEtc3(),
					() => CreateEtc4(),
					() => CreateEtc5(),
					() => CreateEtc6(),
					() => CreateEtc7(),
					() => CreateEtc8()//可根据实际开启的线程来这里添加
				);
			}
			else
            {
				// With one worker, the whole list goes through the template folder itself.
				List<string> pList = new List<string>();
				foreach (var file in pngList)
				{
					pList.Add(file); ;
				}
				CreateEtcFunc(pList, "oldEtc");
			}


            #endregion

            //复制图片过去
            CopyAllFile(inPath);

            #region sf文件加密

            if (isCbJm)
            {
                // Encryption progress restarts at zero against a new total.
                file_num = 0;
                // Scans the output tree, so it covers gzipped PNGs and copied files alike.
                IEnumerable<String> allList = Directory.GetFiles(outPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".txt")
                || s.ToLower().EndsWith(".plist")
                || s.ToLower().EndsWith(".jpg")
                || s.ToLower().EndsWith(".lua")
                || s.ToLower().EndsWith(".json")
                || s.ToLower().EndsWith(".png")
                );

                proMaxNum = allList.Count();
                string animDir = Path.Combine(outPath, "anim");
                string sceneDir = Path.Combine(outPath, "scene");
                // At most four CreateSF.exe processes run at once.
                Parallel.ForEach(allList, new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = token }, (file, state) =>
                {
                    if (file.Contains("\\.")) return;
                    // Files Util.isEncrypt reports as done are skipped, so a rerun does not
                    // process them twice.
                    if (Util.isEncrypt(file)) return;
                    if (Path.GetExtension(file) == ".png")
                    {
                        // PNGs under output anim or scene go on only if Util.isEtcFile accepts
                        // them; other PNGs always go on.
                        if (file.Contains(animDir) || file.Contains(sceneDir))
                        {
							if (!Util.isEtcFile(file)) return;
                        }
                    }

                    comStr = "_" + Path.GetFileName(file);

                    string newfile = file;
                    Util.setBlank(ref newfile);

					Process process = new Process();

					process.StartInfo.FileName = Path.Combine(root_path, "tools", "CreateSF.exe");
					// Same path as input and output, so each file is replaced in place; useKey is
					// the third argument.
					process.StartInfo.Arguments = newfile + " " + newfile + " " + useKey;
					process.StartInfo.CreateNoWindow = true;
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardInput = true;
					process.StartInfo.RedirectStandardOutput = true;
					process.StartInfo.RedirectStandardError = true;
					process.Start();
					// Both outputs are drained, so a full pipe cannot block the tool.
					process.BeginOutputReadLine();
					process.BeginErrorReadLine();
					process.WaitForExit();
					process.Close();

					file_num = file_num + 1;
                    worker.ReportProgress(file_num);

                });

            }

			#endregion

		}

		/// <summary>
		/// If the window is no longer visible, nothing is reset or shown.
		/// </summary>
		private void RunWorkerCompleted_Handler(object sender, RunWorkerCompletedEventArgs args)
		{
			if (!this.IsVisible)
			{
				return;
			}

			SetProcedureState(false);
			bgWorker.CancelAsync();
			// On error the message is shown and the scratch folder is left in place.
			if (args.Error != null)
			{
				MessageBox.Show(args.Error.GetBaseException().Message, "错误");
				return;
			}

			if (Directory.Exists(outPath2))
			{
				Directory.Delete(outPath2, true);
			}

			// Opens the output folder through the shell.
			System.Diagnostics.Process.Start(outPath);
			MessageBox.Show(new String("运行成功".ToCharArray()), new String("消息".ToCharArray()));
		}
		/// <summary>
		/// Copies each input file, outside dot folders, that has no counterpart in the output yet,
		/// so encoded PNGs are kept and unencoded ones arrive raw.
		/// </summary>
		private void CopyAllFile(string path)
		{
			if (!Directory.Exists(path))
			{
				return;
			}

			foreach (var file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
			{
				if (Path.GetDirectoryName(file).Contains("\\.")) continue;
				string outFile = file.Replace(inPath, outPath);
				if (File.Exists(outFile)) continue;

				Util.CheckDir(Path.GetDirectoryName(outFile));
				// overwrite is false; the File.Exists check above already skipped existing
				// targets.
				File.Copy(file, outFile, false);

				//anim和scene的png为安卓etc压缩
				if (Path.GetExtension(file) == ".png")
				{
					if (file.Contains("\\anim") || file.Contains("\\scene"))
					{
						if (!Util.isEtcFile(file)) continue;
					}

				}
			}

		}

		/// <summary>
		/// Parameters shadow the inPath/outPath fields: here inPath is the source PNG and outPath
		/// the scratch file.
		/// </summary>
		private string ChangeBendPng(string inPath, string outPath)
		{
			string oldPath = inPath;

			if (System.IO.File.Exists(inPath))
			{

				try
				{
					System.Drawing.Bitmap tmpbtm = new System.Drawing.Bitmap(inPath, false); //read only
					// Same size as the source; the loop below paints every pixel with the
					// background chosen by outSelIndex.
					System.Drawing.Bitmap etcBtm = new System.Drawing.Bitmap(tmpbtm.Width, tmpbtm.Height); //read write

					for (int bx = 0; bx < etcBtm.Width; bx++)
					{
						for (int by = 0; by < etcBtm.Height; by++)
						{

							if (outSelIndex == 1)
							{
								etcBtm.SetPixel(bx, by, System.Drawing.Color.Black);
							}
							else if(outSelIndex == 2)
                            {
								etcBtm.SetPixel(bx, by, System.Drawing.Color.FromArgb(1, 0, 0, 0));
							}
						}
					}

					System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(etcBtm);

					// Draws the source over the painted background, so transparent pixels become
					// black (option 1) or black at alpha 1 (option 2), and partly transparent
					// pixels blend onto it.
					graph.DrawImage(tmpbtm, new System.Drawing.Rectangle(0, 0, tmpbtm.Width, tmpbtm.Height),
					new System.Drawing.Rectangle(0, 0, tmpbtm.Width, tmpbtm.Height),
							 System.Drawing.GraphicsUnit.Pixel);

					etcBtm.Save(outPath);
					oldPath = outPath;
					graph.Dispose();
					tmpbtm.Dispose();
					etcBtm.Dispose();

				}
				catch (Exception)
				{
					// Any load, draw or save failure returns the source path unchanged.
					return oldPath;
				}
			}

			return oldPath;
		}

		/// <summary>
		/// Reads the whole file into memory, gzips it with CompressBytes, and writes the result,
		/// replacing any existing file.
		/// </summary>
		private void GzipFile(string inFilePath, string outFilePath)
        {
			//read the file bytes
			FileStream fs = new FileStream(inFilePath, FileMode.Open);
			byte[] outBytes = new byte[fs.Length];
			fs.Read(outBytes, 0, outBytes.Length);
			fs.Close();
			//compress the bytes
			byte[] compress = CompressBytes(outBytes);

			using (FileStream f = new FileStream(outFilePath, FileMode.Create, FileAccess.Write))
			{
				f.Write(compress, 0, compress.Length);
			}
		}

		public static byte[] CompressBytes(byte[] bytes)
		{
			using (var outStream = new MemoryStream())
			{
				// The GZipStream must be disposed before ToArray so that the gzip trailer is
				// written into outStream.
				using (var tinyStream = new GZipStream(outStream, Ionic.Zlib.CompressionMode.Compress))
					tinyStream.Write(bytes, 0, bytes.Length);
				return outStream.ToArray();
			}
		}
	}
}
