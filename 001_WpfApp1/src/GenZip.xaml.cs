/*
 * Packages a development resource folder into a versioned output folder, doing the work in two
 * background passes and then an external helper process. The start button checks the inputs, then
 * a first BackgroundWorker checks for Chinese paths, oversized PNGs and uncompressed PNGs. On its
 * completion a second worker writes the JSON snapshots and copies files into __tmp/hotupdate_temp
 * and __tmp/webres, following four selection dictionaries. Its completion starts the CallPython
 * helper with &&-joined arguments; the helper's stdout marker lines drive a 100 ms progress timer.
 * The dictionaries are rebuilt from the .garvovo snapshots by InitConfig and friends, and are
 * handed by reference to every EditShowInfo row in the list view. The workers, process events and
 * timer share state only through fields such as _isRun, _createCount, comStr and errorStr.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Text;
using Ionic.Zip;
using System.Threading.Tasks;
using System.Threading;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace WpfApp1 {
	public partial class GenZip : Window {

		/// <summary>
		/// Raised once for each non-null stdout line of the helper process. It is subscribed to
		/// ReadStdOutputAction in WindowLoaded, so it runs on whichever thread the Process class
		/// uses to deliver output.
		/// </summary>
		public event DelReadStdOutputGen ReadStdOutput;

		/// <summary>
		/// Raised for each non-null stderr line and routed to ReadErrOutputAction, which treats any
		/// such line as a failure.
		/// </summary>
		public event DelReadErrOutputGen ReadErrOutput;

		/// <summary>
		/// Section key for Util.GetFolderPath and SaveFolderPath, so the input, output, version and
		/// game id settings of this window are stored together.
		/// </summary>
		private const string FolderName = "gen_zip";

		/// <summary>
		/// Shared by every instance because it is static. Its token is passed to the
		/// Parallel.ForEach scans in CheckEncrypt and InitIsComChinese.
		/// </summary>
		private static readonly CancellationTokenSource cts = new CancellationTokenSource();

		/// <summary>
		/// Stays true while a package run is in progress. Once it turns false, the next HandleTime
		/// tick stops the timer and restores the controls. It is cleared on the early exits of
		/// BlackWorkerCompleted and in CmdProcess_Exited.
		/// </summary>
		bool _isRun = true;

		/// <summary>
		/// Progress numerator. It grows by one per copied file in BlackWorkerHandler and per
		/// recognised marker line in ReadStdOutputAction. SetProcedureState(true) resets it to
		/// zero.
		/// </summary>
		int _createCount = 0;
		/// <summary>
		/// Progress denominator. SetProcedureState(true) sets it to 100 as a placeholder, and
		/// CalcMaxNum then replaces it with a count taken from the input folder.
		/// </summary>
		int _createMaxCount = 0;

		/// <summary>
		/// An empty value means success. It receives the message from CheckBigPng and every stderr
		/// line of the helper. CalcPixBGWCompleted and CmdProcess_Exited read it to decide between
		/// the error and success paths.
		/// </summary>
		private string errorStr = "";

		/// <summary>
		/// Progress timer. A new one is created for each run in CalcPixBGWCompleted and stopped by
		/// HandleTime or on window close.
		/// </summary>
		private System.Windows.Forms.Timer _timerGetTime;

		/// <summary>
		/// 1 or 0, taken from cbEncrypt at run start and sent to the helper as the seventh argument
		/// field.
		/// </summary>
		private int isCheckedEncrypt = 0;

		/// <summary>
		/// Marker strings from Util. check_no_image returns false for any file whose bytes contain
		/// either of them.
		/// </summary>
		private string sign;
		private string sign2;

		/// <summary>
		/// Custom key read from the SetPath settings; empty means the default key is used. It is
		/// sent to the helper and used to re-key .map files during the copy.
		/// </summary>
		private string useKey;

		/// <summary>
		/// Input root for the background passes. It is copied from textBox1 on the UI thread before
		/// each worker starts.
		/// </summary>
		private string inPath = null;
		/// <summary>
		/// Run output folder, built as the chosen output folder plus output_&lt;version&gt;; the
		/// __tmp staging folders are created under it.
		/// </summary>
		private string outPath = null;

		/// <summary>
		/// Native export that rewrites the password of a .map file in place. The DLL is resolved
		/// under tools relative to the process, and the returned int is not read.
		/// </summary>
		[DllImport("tools\\996MirLib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int ResetMapFilePassword(string mapfile, string npsw);

		/// <summary>
		/// Handle to the running helper. windows_close closes it.
		/// </summary>
		private Process exeProcess;

		/// <summary>
		/// Report text built by BtnCheckErrorClicked through SetShowStr.
		/// </summary>
		private string showStr = string.Empty;
		/// <summary>
		/// Status text that HandleTime copies into comLab on each tick. It is written from worker
		/// and process-output threads.
		/// </summary>
		private object comStr = null;

		/// <summary>
		/// Ceiling on the displayed percentage, so the bar stays below 100 even when the counts
		/// pass the estimate. It starts at 99 and is raised by the last helper markers.
		/// </summary>
		private double maxPencent = 99;

		/// <summary>
		/// Number of PNGs under anim and scene that are neither gzipped nor under uiminimap.
		/// CheckEncrypt sets it back to zero when too few are found to warn about.
		/// </summary>
		private int pixCount = 0;
		/// <summary>
		/// Number of sample paths kept for the warning, capped at 8; the paths themselves go into
		/// noEtcCountMes.
		/// </summary>
		private int noEtcCount = 0;
		private string noEtcCountMes = string.Empty;



		/// <summary>
		/// Endless rotation of the loading image. It stays null in Util.isSimple mode, so the start
		/// and stop methods only toggle visibility there.
		/// </summary>
		private Storyboard animSb;
		/// <summary>
		/// Key window that is currently open, if any. It is closed before a new one is opened so
		/// only one exists.
		/// </summary>
		private Window setPath;

		/// <summary>
		/// Callback handed to each SetPath window; it points at UpdateNewKey so the key label can
		/// be rebuilt.
		/// </summary>
		public CloseSetDel closeSetFunc;

		/// <summary>
		/// MD5 snapshot of the input folder under .garvovo. It is read by GridShowHandler and
		/// rewritten by SaveDevConfig on every run.
		/// </summary>
		private string jsonPath;
		/// <summary>
		/// JSON list of the relative paths marked as resources. It is read by InitResHandler and
		/// rewritten by SaveResConfig.
		/// </summary>
		private string isResJsonPath;
		/// <summary>
		/// Maps full directory paths to true (update) or false (leave out). fileConfig does the
		/// same for files. Every list row gets these same instances, so ticking a row edits them
		/// directly.
		/// </summary>
		private Dictionary<string, bool?> dirConfig = new Dictionary<string, bool?>();
		private Dictionary<string, bool?> fileConfig = new Dictionary<string, bool?>();

		/// <summary>
		/// Maps full paths to true when the entry is a resource. In the copy loop such files are
		/// also copied into hotupdate_temp, even from anim, scene or mp3.
		/// </summary>
		private Dictionary<string, bool?> resDirConfig = new Dictionary<string, bool?>();
		private Dictionary<string, bool?> resFileConfig = new Dictionary<string, bool?>();

		/// <summary>
		/// When this equals "2", BtnCommandClicked refuses to start until a custom key is set.
		/// </summary>
		private string toolType;

		/// <summary>
		/// Hasher used by getStringMd5 for the directory names in the manifest check.
		/// </summary>
		private MD5 md5;

		/// <summary>
		/// 1 asks the helper to build apkres.zip. It drops to 0 when the checkbox is off or
		/// InitIsComChinese finds a Chinese path.
		/// </summary>
		private int isOutApkres = 1;

		/// <summary>
		/// Cleared at run start when tools\996MirLib.dll is absent; the .map re-keying step is then
		/// skipped.
		/// </summary>
		private bool mirLibFileExists = true;

		/// <summary>
		/// Flipped by both sort menu handlers; it gives the direction for CompareTime and
		/// CompareName.
		/// </summary>
		private bool isTimeSort = false;

		/// <summary>
		/// Every non-hidden directory under inPath, rebuilt by InitConfig and sorted longest path
		/// first.
		/// </summary>
		List<string> allDirList;

		/// <summary>
		/// Every non-hidden file under inPath, rebuilt by InitConfig.
		/// </summary>
		List<string> allFileList;

		/// <summary>
		/// Checkbox state copied on the UI thread at start, so the worker and the exit handler can
		/// read it without touching the control.
		/// </summary>
		private bool isCbOutApkres;

		/// <summary>
		/// Held false during WindowLoaded, so the TextChanged event fired by filling textBox1 does
		/// not rebuild the configuration before the JSON paths are set.
		/// </summary>
		bool loadComplete = true;

		/// <summary>
		/// One-shot timer that starts fading the message label out 1.5 s after it appears.
		/// </summary>
		private System.Windows.Forms.Timer _timerGetTime2;

		/// <summary>
		/// 1 when at least one file is marked to be left out; sent to the helper as the tenth
		/// field.
		/// </summary>
		private int isAddPack;                         // 是否包含本地资源的标识

		/// <summary>
		/// An empty collection is bound at once so the select-all and sort handlers have something
		/// to cast and walk.
		/// </summary>
		public GenZip() {
			InitializeComponent();
			AddToolTip();
			Title += Util.GetWebsiteStr();
			// An empty list until the input folder exists, so the select and sort handlers have a
			// list to walk.
			fileListView.ItemsSource = new ObservableCollection<EditShowInfo>();
			// Created here so the callback exists before any key window can be opened.
			closeSetFunc = new CloseSetDel(UpdateNewKey);
		}

		/// <summary>
		/// Fills the text boxes while loadComplete is false, then sets up the key label, animations
		/// and the config paths. It ends by starting InitResConfigClick, which loads the resource
		/// list, runs InitConfig and fills the list view.
		/// </summary>
		private void WindowLoaded(object sender, RoutedEventArgs e) {
			loadComplete = false;
			textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalDev");
			textBox2.Text = Util.GetFolderPath(FolderName, "output", "generalOut");
			tbGameId.Text = Util.GetFolderPath(FolderName, "gameId");
			string verStr = Util.GetFolderPath(FolderName, "versions");
            // A saved version is appended to the label text, so the next version number can be
            // chosen against it.
            if (!string.IsNullOrEmpty(verStr)) {
				VersionsLab.Content = VersionsLab.Content?.ToString() + "  上次版本号: " + verStr;
            }
            // Subscribed once here, before any run can start the helper.
            ReadStdOutput += new DelReadStdOutputGen(ReadStdOutputAction);
			ReadErrOutput += new DelReadErrOutputGen(ReadErrOutputAction);

			// Read once; check_no_image compares file bytes against these.
			sign = Util.GoGotSign();
			sign2 = Util.GoGotSign2();
			UpdateNewKey();
			InitLoadAnim();
			InitShowTimer();
			// These follow the input folder: set here at load and again when it changes.
			jsonPath = Path.Combine(textBox1.Text, ".garvovo", "dev_zip_config.json");
			isResJsonPath = Path.Combine(textBox1.Text, ".garvovo", "dev_res_config.json");
			toolType = Util.GetFolderPath("SetPath", "toolType");
			md5 = MD5.Create();
			// Returns at once when the input folder is empty or missing, which leaves the list
			// empty.
			InitResConfigClick();
			loadComplete = true;
		}

		private void AddToolTip() {
			btn_start.ToolTip = "包含所有资源(后台--更新配置--母版资源更新--资源上传)\n打包好的整包不能超过5G,热更补丁最好不超过300MB";
			btnReset.ToolTip = "第一次上传包或更新内容不全 请重置\n, 重置后将更新全部内容!";
			btnInitConfig.ToolTip = "对比上次更新, 挑选出改变或新增资源进行勾选打包。";
			cbOutApkres.ToolTip = "勾选可以导出apkres.zip\n安卓ios包默认资源。";
			lbGameId.ToolTip = "后台上传检测游戏id，不填写不影响上传";
			tbGameId.ToolTip = "后台上传检测游戏id，不填写不影响上传";
        }

		/// <summary>
		/// Opens a folder browser at the saved path for pathType and saves the chosen folder. When
		/// the dialog is cancelled, the saved path is returned unchanged, so the text box keeps its
		/// previous value. Errors from reading or saving the setting are shown and then rethrown.
		/// </summary>
		public string GetButton_Click(string pathType) {
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.Description = "请选择文件夹";
			fbd.ShowNewFolderButton = true;
			string selectPath;
            try {
				selectPath = Util.GetFolderPath(FolderName, pathType);
			} catch (Exception ex) {
				System.Windows.MessageBox.Show($"获取路径失败：{ex}");
				throw;
			}
			fbd.SelectedPath = selectPath;
			if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				selectPath = fbd.SelectedPath;
				try {
					Util.SaveFolderPath(FolderName, pathType, selectPath);
				} catch (Exception ex) {
					System.Windows.MessageBox.Show($"保存路径失败：{ex}");
					throw;
				}
			}
			return selectPath;
		}

		private void BtnOpenFileClicked(object sender, RoutedEventArgs e) {
			textBox1.Text = GetButton_Click("input");
		}

		private void BtnOutFileClicked(object sender, RoutedEventArgs e) {
			textBox2.Text = GetButton_Click("output");
		}

		/// <summary>
		/// Called at the start of each packaging run. The input path is not saved here because
		/// InputTextChange saves it on every edit.
		/// </summary>
		private void SaveVersions() {
			Util.SaveFolderPath(FolderName, "versions", textBox3.Text);
			Util.SaveFolderPath(FolderName, "output", textBox2.Text);
			Util.SaveFolderPath(FolderName, "gameId", tbGameId.Text);
		}

		/// <summary>
		/// Saves the input path on every change. After load, a non-empty value resets inPath and
		/// both JSON paths to the new folder, merges new entries into the dictionaries through
		/// InitConfig(true), and shows the new root. Existing dictionary entries are kept, because
		/// InitConfig only adds missing keys.
		/// </summary>
		private void InputTextChange(object sender, System.Windows.Controls.TextChangedEventArgs e) {
			Util.SaveFolderPath(FolderName, "input", textBox1.Text, "generalDev");
			if (loadComplete && !string.IsNullOrEmpty(textBox1.Text)) {
				inPath = textBox1.Text;
				jsonPath = Path.Combine(textBox1.Text, ".garvovo", "dev_zip_config.json");
				isResJsonPath = Path.Combine(textBox1.Text, ".garvovo", "dev_res_config.json");
                InitConfig(true);
                RushDirMes(textBox1.Text);
            }
		}

		/// <summary>
		/// Runs when the fade-out ends, so the label is hidden only after it is fully transparent.
		/// </summary>
		private void AnimationHeightCompleted(object sender, EventArgs e) {
			mesShow.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// The timer is only configured here; ShowMessageLable starts it.
		/// </summary>
		private void InitShowTimer() {
			_timerGetTime2 = new System.Windows.Forms.Timer();
			_timerGetTime2.Tick += new EventHandler(HandleTime2);
			_timerGetTime2.Interval = 1500;	//1.5sec
		}

		/// <summary>
		/// Stops itself, so it fires once per message, then fades the label from 1 to 0 over 0.3 s.
		/// </summary>
		public void HandleTime2(System.Object myObject, EventArgs myEventArgs) {
			_timerGetTime2.Stop();
			DoubleAnimation widthAnim = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
			widthAnim.Completed += new EventHandler(AnimationHeightCompleted);
			mesShow.BeginAnimation(OpacityProperty, widthAnim);
		}

		/// <summary>
		/// Fades the message in over 0.3 s. Stopping and then starting the timer gives each new
		/// message a full 1.5 s, even while an earlier one is still showing.
		/// </summary>
		private void ShowMessageLable(string str) {
			MessageLable.Content = str;
			mesShow.Opacity = 0;
			mesShow.Visibility = Visibility.Visible;
			DoubleAnimation ani = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
			mesShow.BeginAnimation(OpacityProperty, ani);
			_timerGetTime2.Stop();
			_timerGetTime2.Start();
		}

		private void MouseDown(object sender, MouseButtonEventArgs e) {
			Util.OpenSelPath("http://docs.example/web/#/54/10227");
		}

		private void Helpclick(object sender, EventArgs e) {
			Util.OpenSelPath("http://docs.example/web/#/54/9151");
		}

		/// <summary>
		/// Builds a one-second 0 to 360 degree rotation about the image centre that repeats
		/// forever. The image starts hidden.
		/// </summary>
		private void InitLoadAnim() {
			imgLoad.Visibility = Visibility.Hidden;
			if (!Util.isSimple) {
				RotateTransform rt = new RotateTransform();
				imgLoad.RenderTransform = rt;
				imgLoad.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
				DoubleAnimation rotationAnimation = new DoubleAnimation(0, 360, new Duration(System.TimeSpan.FromSeconds(1)));
				rotationAnimation.RepeatBehavior = RepeatBehavior.Forever;
				animSb = new Storyboard();
				animSb.Children.Add(rotationAnimation);
				Storyboard.SetTarget(rotationAnimation, imgLoad);
				Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath("RenderTransform.Angle"));
			}
		}

		private void StartLoadAnim() {
			imgLoad.Visibility = Visibility.Visible;
			if (animSb != null)
				animSb.Begin();
		}

		private void StopLoadAnim() {
			imgLoad.Visibility = Visibility.Hidden;
			if (animSb != null)
				animSb.Stop();
		}

		/// <summary>
		/// Both branches reset the bar, the status text and the 99 cap. True hides the start button
		/// and game id and shows the status label; it also sets the counters to 0 of 100 until
		/// CalcMaxNum runs. False restores the controls and stops the spinner.
		/// </summary>
		private void SetProcedureState(bool state) {
			progressBar1.Value = 0;
			LabelProgress.Content = "0%";
			comStr = "";
			maxPencent = 99;
			if (state) {
				btn_start.Visibility = Visibility.Hidden;
				tbGameId.Visibility = Visibility.Hidden;
                lbGameId.Visibility = Visibility.Hidden;
                comLab.Visibility = Visibility.Visible;
				_createCount = 0;
				_createMaxCount = 100;
			} else {
				btn_start.Visibility = Visibility.Visible;
				tbGameId.Visibility = Visibility.Visible;
                lbGameId.Visibility = Visibility.Visible;
                comLab.Visibility = Visibility.Hidden;
				StopLoadAnim();
			}
		}

		/// <summary>
		/// On close, stops the progress timer and closes the helper handle. It then kills every
		/// process whose name contains CallPython and ignores any errors. Finally it shows the main
		/// window again.
		/// </summary>
		private void windows_close(object sender, CancelEventArgs e) {
			try {
				if(_timerGetTime != null) {
					_timerGetTime.Stop();
				}
				if(exeProcess != null) {
					exeProcess.Close();
				}
				Process[] processes = Process.GetProcesses();
				for (int i = 0; i <= processes.Length - 1; i++) {
					if (processes[i].ProcessName.Contains("CallPython")) {
						processes[i].Kill();
					}
				}
			} catch (Exception) { }
			if(Util.mainScene != null) {
				Util.mainScene.Show();
			}
		}

		/// <summary>
		/// Runs on a worker thread. It makes sure .garvovo exists, runs the Chinese-path check only
		/// when apkres output was asked for, and then checks anim and then scene with CheckBigPng.
		/// The first non-empty message is stored in errorStr and ends the pass. Otherwise
		/// CheckEncrypt counts the uncompressed PNGs.
		/// </summary>
		private void DoWorkCalcPixBGW(object sender, DoWorkEventArgs args) {
			errorStr = "";
			Util.CheckDir(Path.Combine(inPath, ".garvovo"));
			if (isCbOutApkres) {
                InitIsComChinese();
            } else {
				isOutApkres = 0;
            }
			string checkStr = Util.CheckBigPng(Path.Combine(inPath, "anim"));
			if (!string.IsNullOrEmpty(checkStr)) {
				errorStr = checkStr;
				return;
			}
			string checkStr2 = Util.CheckBigPng(Path.Combine(inPath, "scene"));
			if (!string.IsNullOrEmpty(checkStr2)) {
				errorStr = checkStr2;
				return;
			}
			if (string.IsNullOrEmpty(errorStr)) {
				CheckEncrypt(inPath);
			}
		}

		/// <summary>
		/// Joins eleven fields with "&amp;&amp;", and the empty sixth field produces
		/// "&amp;&amp;&amp;&amp;". Whitespace is stripped from the version, so "1. 0" becomes
		/// "1.0". A game id that does not parse as an int becomes 0. For example, input D:\dev,
		/// output D:\out\output_1.0, version 1.0, flags 1 and 1, key k, flag 0 and id 12 give
		/// function&amp;&amp;gen_assets_dev&amp;&amp;D:\dev&amp;&amp;D:\out\output_1.0&amp;&amp;1.0&amp;&amp;&amp;&amp;1&amp;&amp;1&amp;&amp;k&amp;&amp;0&amp;&amp;12,
		/// provided setBlank leaves the values unchanged.
		/// </summary>
		private string GetPythonArgs(string outPath, int isAddPack) {
			string fun = "gen_assets_dev";
			string versions = Regex.Replace(textBox3.Text, @"\s", "");
			string inPath = textBox1.Text;
			int.TryParse(tbGameId.Text.Trim(), out int gameId);

			Util.setBlank(ref inPath);
			Util.setBlank(ref outPath);
			Util.setBlank(ref versions);

			// 应用参数 - function && 功能 && 输入路径 && 输出路径 && 版本号 && 空字符串 && isCheckedEncrypt && isOutApkres && useKey && 1 or 0是否添加本地资源 && gameId
			string pyArgs = $"function&&{fun}&&{inPath}&&{outPath}&&{versions}&&&&{isCheckedEncrypt}&&{isOutApkres}&&{useKey}&&{isAddPack}&&{gameId}";

			return pyArgs;
		}

		// 点击生成 生成按钮事件 打包
		private void BtnCommandClicked(object sender, RoutedEventArgs e) {
			// The checks run in order, and each failure shows a message and returns before any
			// state or file is changed.
			if (textBox2.Text.Length == 0 || textBox1.Text.Length == 0) {
				System.Windows.MessageBox.Show("请选择文件！");
				return;
			}
			if (textBox3.Text.Length == 0) {
				System.Windows.MessageBox.Show("请输入版本号！");
				return;
			}
			if (!Directory.Exists(textBox1.Text)) {
				System.Windows.MessageBox.Show("导入目录不存在");
				return;
			}
			if (!Directory.Exists(textBox2.Text)) {
				System.Windows.MessageBox.Show("导出目录不存在");
				return;
			}
			// With toolType "2" a custom key is required, so the key window is opened in place of
			// starting.
			if (toolType == "2" && string.IsNullOrEmpty(useKey)) {
				System.Windows.MessageBox.Show("必须使用自定义秘钥才能打包!", "提示");
				BtnChangeKeyClicked(null, null);
				return;
			}
			string outStr = CheckNameUpLow();
			if (!string.IsNullOrEmpty(outStr)) {
				System.Windows.MessageBox.Show(outStr, "提示");
				return;
			}
			// Both the Temp check and the later tools paths depend on the process working
			// directory.
			string currentPath = Environment.CurrentDirectory;

			string TempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp");
			if(currentPath.Contains(TempDir)) {
				System.Windows.MessageBox.Show("工具不要在压缩包内执行! \r\n工具不要放在" + TempDir + "目录下执行!", "错误");
				return;
			}
			// Run paths are fixed here on the UI thread; the output folder is named after the
			// version text.
			inPath = textBox1.Text;
			outPath = Path.Combine(textBox2.Text, "output_" + textBox3.Text);
			Util.CreateDir(outPath);
			isOutApkres = 1;
			// Copied now so the worker and the exit handler do not read the checkbox.
			isCbOutApkres = cbOutApkres.IsChecked == true;
			if (!File.Exists(Path.Combine(currentPath, "tools", "996MirLib.dll"))) {
				mirLibFileExists = false;
			}
			// Deletes data_config/msg_decoder_config.txt from the input before anything is scanned
			// or copied.
			removeNoUseFile();
			SetProcedureState(true);
			comLab.Content = "检测资源压缩";
			pixCount = 0;
			noEtcCountMes = string.Empty;
			noEtcCount = 0;
			StartLoadAnim();
			// First pass. CalcPixBGWCompleted decides whether the copy pass starts.
			BackgroundWorker bgw = new BackgroundWorker();
			bgw.DoWork += new DoWorkEventHandler(DoWorkCalcPixBGW);
			bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CalcPixBGWCompleted);
			if (!bgw.IsBusy) {
				bgw.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Recursively scans the .txt files under data_config and reports the two file names whose
		/// first letter has the wrong case. The comparison is exact, so only SceneAtlasSplitConfigs
		/// and modelAtlasSplitConfigs produce a message. For example, SceneAtlasSplitConfigs.txt
		/// adds a line telling the user to use sceneAtlasSplitConfigs.txt. Returns "" when
		/// data_config is missing.
		/// </summary>
		private string CheckNameUpLow() {
			string datapath = Path.Combine(textBox1.Text, "data_config");
			if (!Directory.Exists(datapath)) {
				return "";
			}
			string name1 = Path.Combine(datapath, "sceneAtlasSplitConfigs.txt");
			string name2 = Path.Combine(datapath, "SceneAtlasSplitConfigs.txt");

			string name3 = Path.Combine(datapath, "ModelAtlasSplitConfigs.txt");
			string name4 = Path.Combine(datapath, "modelAtlasSplitConfigs.txt");

			IEnumerable<string> files = Directory.GetFiles(datapath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".txt"));
			string str = "";
			foreach (string path in files) {
				string fileName = Path.GetFileNameWithoutExtension(path);
				if(fileName == "SceneAtlasSplitConfigs") {
					str = str + name2 + "名字错误\r\n请改成sceneAtlasSplitConfigs.txt\r\n";
				}else if (fileName == "modelAtlasSplitConfigs") {
					str = str + name4 + "名字错误\r\n请改成ModelAtlasSplitConfigs.txt\r\n";
				}
			}
			return str;
		}

		// 更换秘钥
		private void BtnChangeKeyClicked(object sender, RoutedEventArgs e) {
			// Only one key window is kept, and it is owned by this window.
			if (setPath != null) setPath.Close();
			setPath = new SetPath(null, closeSetFunc);
			setPath.Owner = this;
			setPath.Show();
			Util.SetWindowOwner(setPath, this);
		}

		/// <summary>
		/// Removes Grid1's first child, taken to be the previous key label, and rebuilds the label
		/// from the saved key. When no key is saved it shows the default text. Clicking the link
		/// opens the key window again.
		/// </summary>
		public void UpdateNewKey() {
			if (Grid1.Children.Count > 0) {
				Grid1.Children.Remove(Grid1.Children[0]);
			}
			useKey = Util.GetFolderPath("SetPath", "newKey");
			string banbenStr = "密钥:默认密码";
			if (!string.IsNullOrEmpty(useKey)) {
				banbenStr = "密钥:" + useKey;
			}
			System.Windows.Controls.Label stb = new System.Windows.Controls.Label();
			System.Windows.Documents.Hyperlink lk = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(banbenStr));
			lk.Click += new RoutedEventHandler(BtnChangeKeyClicked);
			stb.Content = lk;
			Grid1.Children.Add(stb);
		}

		/// <summary>
		/// The path is relative to inPath, so it must be set before this runs.
		/// </summary>
		private void removeNoUseFile() {
			string path = Path.Combine(inPath, "data_config/msg_decoder_config.txt");
			if (File.Exists(path)) {
				File.Delete(path);
			}
		}

		/// <summary>
		/// Counts, in parallel over up to four threads, the PNGs under anim and scene that are
		/// neither under uiminimap nor gzipped. Counting stops at 500, and the first 8 paths found
		/// are kept for the prompt.
		/// </summary>
		private void CheckEncrypt(string cinPath) {
			CancellationToken cancellationToken = cts.Token;
			List<string> dirNames = new List<string> { "anim", "scene" };
			int csFileCount = 0;
			pixCount = 0;
			foreach (string dirName in dirNames) {
				string fpath = Path.Combine(cinPath, dirName);
				if (Directory.Exists(fpath)) {
					IEnumerable<string> files = Directory.GetFiles(fpath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png"));
					csFileCount += files.Count();

					Parallel.ForEach(files, new ParallelOptions() { MaxDegreeOfParallelism = 4, CancellationToken = cancellationToken }, (filePath, state) => {
						// Once 500 uncompressed files are seen, the remaining iterations return at
						// once.
						if (pixCount >= 500) {
							return;
						}
						if(!filePath.Contains("uiminimap") && !Util.isGzipped(filePath)) {
							pixCount++;
							if (noEtcCount < 8) {
								noEtcCount++;
								noEtcCountMes += filePath + "\r\n";
							}
						}
					});
				}
			}

			// The warning is dropped when fewer than 500 are found and no more than one fifth of
			// all PNGs are uncompressed. For example, with 100 PNGs, 20 uncompressed gives 20 <=
			// 20 and no prompt, while 21 gives a prompt. 500 or more always prompts.
			if (pixCount < 500 && pixCount <= (csFileCount / 5)) {
				pixCount = 0;
			}
		}

		/// <summary>
		/// Runs on the UI thread when the check pass ends and does nothing if the window is no
		/// longer visible. Errors and check messages end the run. Uncompressed PNGs lead to a
		/// yes/no prompt. If the run goes on, it starts the 100 ms progress timer, sizes the
		/// progress, saves the settings and starts the copy pass.
		/// </summary>
		private void CalcPixBGWCompleted(object sender, RunWorkerCompletedEventArgs args) {
			if (!IsVisible) {
				return;
			}
			if (args.Error != null) {
				System.Windows.MessageBox.Show(args.Error.GetBaseException().Message, "错误");
				SetProcedureState(false);
				return;
			}
			if (!string.IsNullOrEmpty(errorStr)) {
				System.Windows.MessageBox.Show(errorStr, "错误");
				SetProcedureState(false);
				return;
			}

			//每5张图片中只要有1张图不是pix图就不提示
			if (pixCount > 0) {
				noEtcCountMes += "......";
				if (System.Windows.MessageBox.Show($"有{pixCount}张图片未压缩，是否继续打包。\r\n注:资源未压缩容易出现特效模型不显示\r\n" + noEtcCountMes, "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) {
					SetProcedureState(false);
					return;
				}
			}
			// Called again to zero the counters, because CalcMaxNum replaces only the denominator.
			SetProcedureState(true);
			_timerGetTime = new System.Windows.Forms.Timer();
			_timerGetTime.Tick += new EventHandler(HandleTime);
			_timerGetTime.Interval = 100;
			_timerGetTime.Enabled = true;
			_timerGetTime.Start();

			comStr = "拷贝资源请等待";
			CalcMaxNum();
			// Must be set before the copy pass, since HandleTime would otherwise stop the timer on
			// its first tick.
			_isRun = true;
			SaveVersions();
			errorStr = "";
			isCheckedEncrypt = cbEncrypt.IsChecked == true ? 1 : 0;
			InitIsAddPack();

			BackgroundWorker bgw = new BackgroundWorker();
			bgw.WorkerReportsProgress = true;
			bgw.WorkerSupportsCancellation = true;
			bgw.DoWork += new DoWorkEventHandler(BlackWorkerHandler);
			bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BlackWorkerCompleted);
			if (!bgw.IsBusy) {
				bgw.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Sets isAddPack to 1 as soon as any file is marked false. When every file is to be
		/// updated, the MD5 snapshot, the resource list and the manifest are deleted so the next
		/// comparison starts from nothing.
		/// </summary>
		private void InitIsAddPack() {
			isAddPack = 0;
			foreach (KeyValuePair<string, bool?> fileItem in fileConfig) {
				bool? fileResult = fileItem.Value;
				if (fileResult == false) {
					isAddPack = 1;
					break;
				}
			}
			if(isAddPack != 1) {
				RemoveProjectFile();
			}
		}

		/// <summary>
		/// Runs on a worker thread. It first clears read-only flags and lower-cases the .PNG, .JPG,
		/// .JPEG and .MP3 extensions, then writes webres.json, the MD5 snapshot and the resource
		/// list. Next it creates the staging folders, and finally it copies the files in parallel.
		/// </summary>
		private void BlackWorkerHandler(object sender, DoWorkEventArgs args) {

			// The second argument starts with a backslash, so Path.Combine returns it alone and
			// topSpDir is "\.". The filters below therefore drop any path with a segment starting
			// with a dot, at any depth.
			string topSpDir = Path.Combine(inPath, @"\.");
			foreach (string path in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)
				.Where(s => !s.Contains(@"\.svn") && !s.Contains(@"\.git") && !s.Contains(@"\.garvovo") && !s.Contains(@"\.vscode") && !s.Contains(topSpDir))) {
				try {
					if (File.GetAttributes(path).ToString().IndexOf("ReadOnly") != -1) {
						File.SetAttributes(path, FileAttributes.Normal);
					}
				} catch (Exception) { }
                string extStr = Path.GetExtension(path);
				// Only exact upper-case extensions are renamed: "a.PNG" becomes "a.png", while
				// "a.Png" is left as it is.
				if (extStr == ".PNG" || extStr == ".JPG" || extStr == ".JPEG" || extStr == ".MP3") {
					string path2 = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + extStr.ToLower());
					File.Move(path, path2);
				}
			}
			// These files are written after the renames, so the snapshot uses the new names.
			// webres.json is in data_config, so the copy loop below stages it like any other
			// ordinary file.
			SaveWebresJson();
			SaveDevConfig();
			SaveResConfig();

			string __tmp = Path.Combine(outPath, "__tmp");
			Util.CreateDir(__tmp);
			string hotupdate_temp = Path.Combine(__tmp, "hotupdate_temp");
			Util.CreateDir(hotupdate_temp);
			Util.CreateDir(Path.Combine(__tmp, "hotupdate"));
			string webres = Path.Combine(__tmp, "webres");
			Util.CreateDir(webres);

			string animDir = Path.Combine(inPath, "anim");
			string sceneDir = Path.Combine(inPath, "scene");
			string mp3Dir = Path.Combine(inPath, "mp3");

			// Ignore entries are relative to inPath and are matched as substrings of the full
			// path.
			List<string> ignoresList = Util.GetIgnoresList();

			CancellationTokenSource ctsm = new CancellationTokenSource();
			CancellationToken cancellationToken = ctsm.Token;
			// Routes each file. Some tool files, .luac files and ignored paths are skipped. Files
			// under anim, scene or mp3 go to webres, and are also copied to hotupdate_temp when
			// marked as a resource. All other files go to hotupdate_temp. Destinations mirror the
			// source path, with inPath replaced by the staging folder.
			Parallel.ForEach(Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => !s.Contains(topSpDir)), new ParallelOptions() { MaxDegreeOfParallelism = 4, CancellationToken = cancellationToken }, (filePath, state) => {
				if (filePath.Contains("sui_editor_export.txt")) {
					return;
				}
				if (filePath.Contains("dev_zip_config.json")) {
					return;
				}
				if (filePath.Contains("too_bigger_textures.json")) {
					return;
				}
				if (filePath.EndsWith(".luac")) {
					return;
				}
				foreach (string ignores in ignoresList) {
					string igRePath = Path.Combine(inPath, ignores);
					if (filePath.Contains(igRePath)) {
						return;
					}
				}
                if (filePath.Contains(animDir) || filePath.Contains(sceneDir) || filePath.Contains(mp3Dir)) {
					//资源内容处理
					if (resFileConfig.TryGetValue(filePath, out bool? value)) {
						bool? ifSel = value;
						if (ifSel == true) {
							string newFile = filePath.Replace(inPath, hotupdate_temp);
							Util.CheckDir(Path.GetDirectoryName(newFile));
							File.Copy(filePath, newFile);
						}
					}
					// Only an entry that exists and is not true skips the file; a path missing
					// from fileConfig is still copied.
					if (fileConfig.TryGetValue(filePath, out bool? value2)) {
						bool? ifSel2 = value2;
						if (ifSel2 != true) {
							return;
						}
					}
					string infile = filePath.Replace(inPath, webres);
					Util.CheckDir(Path.GetDirectoryName(infile));
					// .map files are staged as a same-named .zip that holds the map at the archive
					// root.
					if (infile.EndsWith(".map")) {

						// Re-keying needs both the DLL and a custom key, and applies only to maps
						// that IsNewMap accepts with DEFAULT_MAP_PASSWORD. The map is copied and
						// re-keyed, then checked with the new key. If that check fails, the copy
						// is overwritten with the original again, and the result is zipped and
						// deleted.
						if (mirLibFileExists && !string.IsNullOrEmpty(useKey)) {
							try {
								if (Util.IsNewMap(filePath, "DEFAULT_MAP_PASSWORD")) {
									File.Copy(filePath, infile, true);
									ResetMapFilePassword(infile, useKey);
									if (!Util.IsNewMap(infile, useKey)) {
										File.Copy(filePath, infile, true);
									}
									string zipFilePath = infile.Replace(".map", ".zip");
									using (ZipFile zip = new ZipFile()) {
										zip.UseZip64WhenSaving = Zip64Option.Default;
										zip.BufferSize = 1024;
										zip.CaseSensitiveRetrieval = true;
										zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
										zip.AddItem(infile, "");
										zip.Save(zipFilePath);
									}
									File.Delete(infile);
									// This return skips the progress increment at the end of the
									// loop body.
									return;
								}
							} catch (Exception ex) {
								System.Windows.MessageBox.Show("文件错误:" + filePath + "\r\n" + ex.Message, "错误");
							}
						}
						// Reached when re-keying does not apply or failed: the original map is
						// zipped as it is.
						string zipFilePath2 = infile.Replace(".map", ".zip");
						using (ZipFile zip = new ZipFile()) {
							zip.UseZip64WhenSaving = Zip64Option.Default;
							zip.BufferSize = 1024;
							zip.CaseSensitiveRetrieval = true;
							zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
							zip.AddItem(filePath, "");
							zip.Save(zipFilePath2);
						}
					} else {
						File.Copy(filePath, infile);
					}
				} else {
					// Placements files whose paths contain item_ or player_show are left out.
					if (filePath.Contains("Placements")) {
						if (filePath.Contains("item_") || filePath.Contains("player_show")) {
							return;
						}
					}
					string newFile = filePath.Replace(inPath, hotupdate_temp);
					Util.CheckDir(Path.GetDirectoryName(newFile));
					File.Copy(filePath, newFile);
				}
				// Adds one to the progress count for each staged file.
				_createCount += 1;
			});
		}

		/// <summary>
		/// Runs on the UI thread after the copy pass. It deletes any old dir_cache.json first. If
		/// the pass threw, _isRun is cleared so the timer resets the controls.
		/// </summary>
		private void BlackWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			string cache = Path.Combine(textBox1.Text, ".garvovo", "dir_cache.json");
            if (File.Exists(cache)) {
                File.Delete(cache);
            }
			if (e.Error != null) {
				_isRun = false;
				System.Windows.MessageBox.Show(e.Error.GetBaseException().Message, "错误");
				return;
			}

			// ChechRemoveGmAssets may delete the manifest. SaveOutDirConfig runs after it and
			// writes the cache only if the manifest still exists.
			if (isAddPack == 1) {
				ChechRemoveGmAssets();
				SaveOutDirConfig();
			}
			
			string __tmp = Path.Combine(outPath, "__tmp");
			string hotupdate_temp = Path.Combine(__tmp, "hotupdate_temp");
			string webres = Path.Combine(__tmp, "webres");
			string[] hotupdate_tempfiles = Directory.GetFiles(hotupdate_temp, "*.*", SearchOption.AllDirectories);
			string[] webresfiles = Directory.GetFiles(webres, "*.*", SearchOption.AllDirectories);
			// When nothing was staged at all, the helper is not started and the run ends with a
			// message.
			if (hotupdate_tempfiles.Count() == 0 && webresfiles.Count() == 0) {
				_isRun = false;
				System.Windows.MessageBox.Show("请关闭杀毒软件或将程序添加白名单!", "结果");
				return;
			}

			string curPath = Environment.CurrentDirectory;
			string pyArgs = GetPythonArgs(outPath, isAddPack);
			// Lets the window process pending messages before the helper starts.
			System.Windows.Forms.Application.DoEvents();

			// No window; all three standard streams are redirected. Output is read asynchronously
			// line by line through the two DataReceived handlers.
			exeProcess = new Process {
				StartInfo = {
					FileName = Path.Combine(curPath, "tools", "CallPython.exe"),
					Arguments = pyArgs,
					CreateNoWindow = true,
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				}
			};
			exeProcess.OutputDataReceived += new DataReceivedEventHandler(P_OutputDataReceived);
			exeProcess.ErrorDataReceived += new DataReceivedEventHandler(P_ErrorDataReceived);
			// Required for the Exited event to be raised.
			exeProcess.EnableRaisingEvents = true;
			exeProcess.Exited += new EventHandler(CmdProcess_Exited);
			exeProcess.Start();
			exeProcess.BeginOutputReadLine();
			exeProcess.BeginErrorReadLine();
		}

		//定时器
		public void HandleTime(System.Object myObject, EventArgs myEventArgs) {
			if (!_isRun) {
				_timerGetTime.Stop();
				SetProcedureState(false);
				return;
			}
			double pencent = _createCount * 100.0 / _createMaxCount;
			pencent = Math.Round(pencent, 2);

			pencent = pencent > maxPencent ? maxPencent : pencent;

			progressBar1.Value = pencent;
			LabelProgress.Content = pencent.ToString() + "%";

			comLab.Content = comStr;
		}

		//处理运行时输出信息
		private void P_OutputDataReceived(object sender, DataReceivedEventArgs e) {
			if (e.Data != null) {
				ReadStdOutput?.Invoke(e.Data);
			}
		}

		//处理运行时异常信息
		private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e) {
			if (e.Data != null) {
				ReadErrOutput?.Invoke(e.Data);
			}
		}

		/// <summary>
		/// Each recognised marker adds one to the progress count and sets the status text. The
		/// first match wins, and unrecognised lines are ignored. The last three markers raise the
		/// cap to 99.2, 99.5 and 99.98, so the bar still moves during the slow final steps.
		/// </summary>
		private void ReadStdOutputAction(string result) {
			if (result.Contains("copy_hotupdate_walk")) {
				_createCount += 1;
				comStr = "正在拷贝普通资源";
			} else if (result.Contains("copy_addition_walk")) {
				_createCount += 1;
				comStr = "正在拷贝热更目录资源";
			} else if (result.Contains("generate_assets")) {
				_createCount += 1;
				comStr = "正在拷贝首包资源";
			} else if (result.Contains("gen_webres_walk")) {
				_createCount += 1;
				comStr = "正在拷贝地图和特效资源";
			} else if (result.Contains("create_apkres_zip")) {
				_createCount += 1;
				comStr = "正在生成首包压缩包apkres.zip";
				maxPencent = 99.2;
			} else if (result.Contains("create_output_zip")) {
				_createCount += 1;
				comStr = "正在生成总压缩包output.zip  生成压缩包较慢请稍等";
				maxPencent = 99.5;
			} else if (result.Contains("clear_temp")) {
				_createCount += 1;
				comStr = "清理缓存";
				maxPencent = 99.98;
			}
		}

		/// <summary>
		/// Every stderr line is appended with no separator, and any text at all turns the run into
		/// a failure.
		/// </summary>
		private void ReadErrOutputAction(string result) {
			Console.WriteLine(result + " ReadErrOutputAction");
			errorStr += result;
		}

		private void CmdProcess_Exited(object sender, EventArgs e) {
			// This is raised off the UI thread. Clearing _isRun lets the next timer tick stop the
			// timer and reset the controls. WaitForExit first waits until the redirected output and
			// error have been read to their end, so errorStr is complete.
			exeProcess.WaitForExit();
			_isRun = false;
			// On success it opens the output folder. When apkres was requested but turned off by
			// the Chinese-path check, a note is added to the message.
			if (string.IsNullOrEmpty(errorStr)) {
				string runStr = "运行成功\n";
				if(isCbOutApkres && isOutApkres == 0) {
					runStr += "文件含有中文, 不生成首包。 \n(不使用平台首包功能可以忽略, 不影响更新)";
                }
				Util.OpenSelPath(outPath);
				System.Windows.MessageBox.Show(runStr, "结果");
			} else {
				System.Windows.MessageBox.Show("运行失败\n" + errorStr, "结果");
			}
		}

		// 比较以前不更新的文件 将重复的数据清理掉
		private void ChechRemoveGmAssets() {
			string assetsPath = Path.Combine(textBox1.Text, ".garvovo", "gm_assets_project.manifest");
			if (!File.Exists(assetsPath)) { return; }

			// hotupdate_temp的所有路径
			string t1 = Path.Combine(Path.Combine(outPath, "__tmp"), "hotupdate_temp");
			string[] td1 = Directory.GetDirectories(t1, "*.*", SearchOption.AllDirectories);
			Dictionary<string, bool> newMd5Dir = new Dictionary<string, bool>();
			foreach (string pa in td1) {
				string[] td2 = Directory.GetFiles(pa, "*.*", SearchOption.TopDirectoryOnly);
				if (td2.Length != 0) {
					string tSp = pa.Replace(t1, "").Replace(@"\", "/");
					string preMd5 = getStringMd5(tSp);
					newMd5Dir[preMd5] = true;

					if (td2.Length > 500) {
						// For example, 1200 files gives floor(2.4) + 1 = 3, which adds "_2" and
						// "_3". Exactly 500 files adds nothing.
						double needMd5Count = Math.Floor((double)td2.Length / 500) + 1;
						for (int index = 2; index <= needMd5Count; index++) {
							string nextTsp = tSp + string.Format("_{0}", index);
							string preMd52 = getStringMd5(nextTsp);
							newMd5Dir[preMd52] = true;
						}
					}
				}
			}

			try {
				List<string> manifestList = new List<string>();
				StreamReader read = File.OpenText(assetsPath);
				var configs = JsonConvert.DeserializeObject<Dictionary<string, object>>(read.ReadToEnd());
				read.Dispose();
				read.Close();
				if(configs.TryGetValue("assets", out object assetStr)) {
                    foreach (KeyValuePair<string, object> dress in JsonConvert.DeserializeObject<Dictionary<string, object>>(assetStr.ToString())) {
						manifestList.Add(dress.Key);
                    }
                }
				
				foreach (string file in manifestList) {
					if (!newMd5Dir.ContainsKey(file)) {
						File.Delete(assetsPath);
                        break;
                    }
				}
			} catch (Exception) { }
		}

		/// <summary>
		/// Returns the lowercase 32-character hex MD5 of the UTF-8 bytes, followed by ".zip", which
		/// is the form the manifest keys are compared in.
		/// </summary>
		private string getStringMd5(string cStr) {
			byte[] buff = Encoding.UTF8.GetBytes(cStr);
			return BitConverter.ToString(md5.ComputeHash(buff)).Replace("-", "").ToLower() + ".zip";
		}

		// 保存不更新的目录到dir_cache.json
		private void SaveOutDirConfig() {
			string assetsPath = Path.Combine(textBox1.Text, ".garvovo", "gm_assets_project.manifest");
			if (!File.Exists(assetsPath)) { return; }
			string t1 = Path.Combine(Path.Combine(outPath, "__tmp"), "hotupdate_temp");
			Dictionary<string, byte> dirDic = new Dictionary<string, byte>();
			string dataConfig = Path.Combine(t1, "data_config");
			foreach (KeyValuePair<string, bool?> abc in dirConfig) {
				bool? result = abc.Value;
				if (result == false) {
					string showStr = abc.Key.Replace(inPath, t1);
					if (showStr != dataConfig && !dirDic.ContainsKey(showStr)) {
						dirDic[showStr] = 1;
					}
				}
			}

			string cacheFold = Path.Combine(textBox1.Text, ".garvovo");
			Util.CheckDir(cacheFold);
			string fileName = Path.Combine(cacheFold, "dir_cache.json");
			string json3 = JsonConvert.SerializeObject(dirDic, Formatting.Indented);
			FileStream fileStream = new FileStream(fileName, FileMode.Create);
			StreamWriter streamWriter = new StreamWriter(fileStream);
			streamWriter.WriteLine(json3);
			streamWriter.Close();
			fileStream.Close();
		}

		// dev下的全部资源json文件夹
		private void SaveWebresJson() {
			string dconfigPath = Path.Combine(inPath, @"data_config");
			Util.CheckDir(dconfigPath);
			string webresJsonPath = Path.Combine(dconfigPath, @"webres.json");
			string scenePath = Path.Combine(inPath, "scene");
			string mp3Path = Path.Combine(inPath, "mp3");
			string animPath = Path.Combine(inPath, "anim");
			string mapPath = Path.Combine(scenePath, "map");
			List<string> webresList = new List<string>();
			List<string> LoopPaths = new List<string> { scenePath, mp3Path, animPath };
			foreach (string path in LoopPaths) {
				if (Directory.Exists(path)) {
					string[] dirList = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
					foreach (string dirPath in dirList) {
                        if (!Path.GetFileName(dirPath).Contains(" ")) {
							string newdirPath = dirPath.Replace(inPath + "\\", "");
							newdirPath = newdirPath.Replace("\\", "/");
							if (dirPath.Contains(mapPath) && dirPath.EndsWith(".map")) {
								newdirPath = newdirPath.Replace(".map", ".zip");
							}
							webresList.Add(newdirPath);
						}
					}
				}
			}
			string json2 = JsonConvert.SerializeObject(webresList, Formatting.Indented);
			FileStream fileStream = new FileStream(webresJsonPath, FileMode.Create);
			StreamWriter streamWriter = new StreamWriter(fileStream);
			streamWriter.WriteLine(json2);
			streamWriter.Close();
			fileStream.Close();
		}

		/// <summary>
		/// The estimate is the non-hidden files outside anim, mp3 and scene, plus every file inside
		/// them, plus every subdirectory; hotupdate stays 0. For example, 300 files, 700 files and
		/// 50 directories give 1050. Marker lines and skipped files make the real count differ,
		/// which the cap absorbs.
		/// </summary>
		private void CalcMaxNum() { //这个计算只用于显示进度
			string exclude4 = Path.Combine(textBox1.Text, "anim");
			string exclude5 = Path.Combine(textBox1.Text, "mp3");
			string exclude6 = Path.Combine(textBox1.Text, "scene");
			int hotupdate = 0, webres = 0, fileCount = 0, dirCount = 0;

			if (Directory.Exists(textBox1.Text)) {
				IEnumerable<string> files2 = Directory.GetFiles(textBox1.Text, "*.*", SearchOption.AllDirectories).Where(s => !s.Contains(exclude4) && !s.Contains(exclude5) && !s.Contains(exclude6) && !s.Contains(@"\."));
				fileCount += files2.Count();

				webres = Directory.GetFiles(textBox1.Text, "*.*", SearchOption.AllDirectories).Where(s => s.Contains(exclude4) || s.Contains(exclude5) || s.Contains(exclude6)).Count();
				webres += fileCount;

				string[] dirList = Directory.GetDirectories(textBox1.Text, "*.*", SearchOption.AllDirectories);
				dirCount += dirList.Length;
			}
			_createMaxCount = webres + 2 * hotupdate + dirCount;
			Console.WriteLine(_createMaxCount);
		}

		/// <summary>
		/// Appends only while the text is under 3000 characters, so the last entry may go past that
		/// size and later ones are dropped.
		/// </summary>
		private void SetShowStr(ref string showStr, string needStr, string errHead) {
			if (showStr.Length < 3000) { // 打印3k
				showStr += (errHead + ": " + needStr + "\n");
			}
		}

		/// <summary>
		/// Reports paths relative to the input that contain Chinese or "%", and files under res
		/// larger than 2 MB. The size is rounded to two decimals before the comparison, so 2.004 MB
		/// rounds to 2.00 and is not reported.
		/// </summary>
		private void BtnCheckErrorClicked(object sender, RoutedEventArgs e) {
			string spath = textBox1.Text;
			showStr = string.Empty;
			foreach (string path in Directory.GetFiles(spath, "*.*", SearchOption.AllDirectories).Where(s => !s.Contains(@"\.svn") && !s.Contains(@"\.git") && !s.Contains(@"\.garvovo") && !s.Contains(@"\.vscode"))) {
				string sp = path.Replace(spath, "");
				sp = sp.Replace("\\", "/");

				if (Util.IsChina(sp)) {
					SetShowStr(ref showStr, sp, "含有中文");
				}
				if (sp.Contains("%")) {
					SetShowStr(ref showStr, sp, "含有特殊符号");
				}
			}

			string resPath2 = Path.Combine(textBox1.Text, "res");
			if (Directory.Exists(resPath2)) {
				foreach (string path2 in Directory.GetFiles(resPath2, "*.*", SearchOption.AllDirectories).Where(s => !s.Contains(@"\.svn") && !s.Contains(@"\.git") && !s.Contains(@"\.garvovo") && !s.Contains(@"\.vscode"))) {
					string sp2 = path2.Replace(spath, "");
					sp2 = sp2.Replace("\\", "/");

					FileInfo fileInfo = new FileInfo(path2);
					double fileSize = Math.Round(fileInfo.Length / 1048576.0, 2);
					if (fileSize > 2) {
						string str = string.Format("文件大于2MB 大小:{0}MB", fileSize);
						SetShowStr(ref showStr, sp2, str);
					}
				}
			}

			if (string.IsNullOrEmpty(showStr)) {
				System.Windows.MessageBox.Show("资源正确", "结果");
			} else {
				System.Windows.MessageBox.Show("资源优化(中文不影响打包,不生成首包)\n" + showStr, "结果");
			}
		}

		/// <summary>
		/// Returns false when the raw bytes contain either marker string or when any exception
		/// occurs. Otherwise it decodes the image and counts byte values over width * height * 3
		/// bytes. It returns true only when fewer than 100 bytes differ from the most common value.
		/// For example, a 100x100 image gives 30000 bytes; if 29950 share one value, 50 &lt; 100
		/// and the result is true.
		/// </summary>
		private bool check_no_image(string imgPath) {
			try {
				int[] myCount = new int[256];
				using (var fileStream = new FileStream(imgPath, FileMode.Open)) {
					byte[] imgByte = new byte[fileStream.Length];
					fileStream.Read(imgByte, 0, imgByte.Length);
					string indexStr = Encoding.UTF8.GetString(imgByte);
					if (indexStr.Contains(sign) || indexStr.Contains(sign2)) {
						return false;
					}
					Bitmap bitmap = new Bitmap(System.Drawing.Image.FromStream(fileStream));
					Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

					BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
					IntPtr ptr = data.Scan0;
					int length = bitmap.Width * bitmap.Height * 3;
					byte[] rgb = new byte[length];
					Marshal.Copy(ptr, rgb, 0, length);
					byte index = 0;
					int big = 0;
					for (int i = 0; i < length; i++) {
						index = rgb[i];
						myCount[index]++;
						if (myCount[index] > big) {
							big = myCount[index];
						}
					}

					bitmap.UnlockBits(data);
					if (length - big < 100) {
						return true;
					}
				}
			} catch (Exception) {
				return false;
			}
			return false;
		}

		/// <summary>
		/// Shows one folder level in the list. At the root, directories are ordered by Compare;
		/// deeper down, Util.GetSortList orders them. Hidden and ignored directories are skipped,
		/// while files skip only the four tool folders. Each row gets the four shared dictionaries.
		/// LbShowRoot holds the path relative to the root, which OpenUpClick uses to go up.
		/// </summary>
		private void RushDirMes(string usePath) {
			if (!Directory.Exists(textBox1.Text)) {
				return;
			}
			LbShowRoot.Text = usePath.Replace(textBox1.Text, "");

			ObservableCollection<EditShowInfo> EditShowInfoDis = new ObservableCollection<EditShowInfo>();
			string[] ds1 = Directory.GetDirectories(usePath, "*.*", SearchOption.TopDirectoryOnly);
			List<string> dirList = new List<string>();
			if (usePath == textBox1.Text) {
				foreach (string path in ds1) {
					dirList.Add(path);
				}
				//将scene mp3 anim目录排在最后面
				dirList.Sort(new Comparison<string>(Compare));
			}else {
				dirList = Util.GetSortList(ds1);
			}

			List<string> ignoresList = Util.GetIgnoresList();
			foreach (string path in dirList) {
				if (!path.Contains(@"\.")) {	//屏蔽掉所有.隐藏文件
					bool isIgnores = false;
					foreach (string ignores in ignoresList) {
						string igRePath = Path.Combine(textBox1.Text, ignores);
						if (path.Contains(igRePath)) {
							isIgnores = true;
							break;
						}
					}

					if (!isIgnores) {
						EditShowInfo collectDis = new EditShowInfo(dirConfig, fileConfig, resDirConfig, resFileConfig, Path.GetFileName(path), "文件夹", path, true, textBox1.Text);
						EditShowInfoDis.Add(collectDis);
					}
				}
			}

			string[] ds2 = Directory.GetFiles(usePath, "*.*", SearchOption.TopDirectoryOnly);
			List<string> fileList = Util.GetSortList(ds2);
			foreach (string path in fileList) {
				if (!path.Contains(@"\.git") && !path.Contains(@"\.svn") && !path.Contains(@"\.garvovo") && !path.Contains(@"\.vscode")) {
					string name = Path.GetFileName(path);
					string type = Path.GetExtension(path);
					type = type.Replace(".", "");
					EditShowInfo collectDis = new EditShowInfo(dirConfig, fileConfig, resDirConfig, resFileConfig, name, type, path, false, textBox1.Text);
					EditShowInfoDis.Add(collectDis);
				}
			}
			fileListView.ItemsSource = EditShowInfoDis;
		}

		/// <summary>
		/// Puts the scene, mp3 and anim folders after the others: x being one of them gives 2
		/// against 0, so a positive result. For example, scene against data_config sorts scene
		/// later. If only y is one of them, 0 against 3 gives a negative result.
		/// </summary>
		int Compare(string x, string y) {
			string animDir = Path.Combine(textBox1.Text, "scene");
			string mp3vDir = Path.Combine(textBox1.Text, "mp3");
			string sceneDir = Path.Combine(textBox1.Text, "anim");
			int tmp_x = 0, tmp_y = 0;
			if (x == animDir || x == mp3vDir || x == sceneDir) {
				tmp_x = 2;
			} else if (y == animDir || y == mp3vDir || y == sceneDir) {
				tmp_y = 3;
			}
			return tmp_x.CompareTo(tmp_y);
		}

		/// <summary>
		/// Only directories are opened; double-clicking a file does nothing.
		/// </summary>
		private void PMLDDirListNameDouble(object sender, MouseButtonEventArgs e) {
			if (fileListView.SelectedIndex < 0 || fileListView.SelectedIndex > fileListView.Items.Count - 1) {
				return;
			}
			EditShowInfo item = fileListView.Items[fileListView.SelectedIndex] as EditShowInfo;
			string path = item.path;
			if (Directory.Exists(path)) {
				RushDirMes(path);
			}
		}

		private void OpenFirstClick(object sender, RoutedEventArgs e) {
			RushDirMes(textBox1.Text);
		}

		/// <summary>
		/// Rebuilds the current full path from the root and the relative label, then takes its
		/// parent. For example, root D:\dev with label \anim\a goes to D:\dev\anim. At the root the
		/// parent D:\ is shorter than the root, so nothing happens.
		/// </summary>
		private void OpenUpClick(object sender, RoutedEventArgs e) {
			string path = Path.GetDirectoryName(textBox1.Text + LbShowRoot.Text.ToString());
			if (!string.IsNullOrEmpty(path) && Directory.Exists(path) && path.Length >= textBox1.Text.Length) {
				RushDirMes(path);
			}
		}

		/// <summary>
		/// Marks every visible row for update. The same collection is assigned back to ItemsSource.
		/// </summary>
		private void SelAllClick(object sender, RoutedEventArgs e) {
			ObservableCollection<EditShowInfo> collects = fileListView.ItemsSource as ObservableCollection<EditShowInfo>;
			foreach (var collect in collects) {
				collect.IsUpdate = true;
			}
			fileListView.ItemsSource = collects;
		}

		private void SelNoClick(object sender, RoutedEventArgs e) {
			ObservableCollection<EditShowInfo> collects = fileListView.ItemsSource as ObservableCollection<EditShowInfo>;
			foreach (var collect in collects) {
				collect.IsUpdate = false;
			}
			fileListView.ItemsSource = collects;
		}

		/// <summary>
		/// Marks every visible row as a resource. If the rows include scene, mp3 or anim, a
		/// one-time warning asks for confirmation. Util.isShowApkRes is set whichever answer is
		/// given, so the warning is not asked again while it stays set. Declining leaves the rows
		/// unchanged.
		/// </summary>
		private void SelAllClick2(object sender, RoutedEventArgs e) {
			ObservableCollection<EditShowInfo> collects = fileListView.ItemsSource as ObservableCollection<EditShowInfo>;
			bool isRst = false;
			string scenePath = Path.Combine(textBox1.Text, "scene");
			string mp3vPath = Path.Combine(textBox1.Text, "mp3");
			string animPath = Path.Combine(textBox1.Text, "anim");
			foreach (var collect in collects) {
				if (collect.path == scenePath || collect.path == mp3vPath || collect.path == animPath) {
					isRst = true;
					break;
				}
			}
			if (!Util.isShowApkRes && isRst) {
				if (System.Windows.MessageBox.Show("选择大量边玩边下资源放入首包中会使包过大, 是否继续!", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
					Util.isShowApkRes = true;
				} else {
					Util.isShowApkRes = true;
					return;
				}
			}
			foreach (var collect in collects) {
				collect.IsResPak = true;
			}
			fileListView.ItemsSource = collects;
		}

		// 点击对比上次更新按钮事件 生成dirConfig
		private void InitConfigClick(object sender, RoutedEventArgs e) {
			inPath = textBox1.Text;
			gridShowMes.Visibility = Visibility.Visible;
			BackgroundWorker bgw = new BackgroundWorker();
			bgw.WorkerReportsProgress = true;
			bgw.WorkerSupportsCancellation = true;
			bgw.DoWork += new DoWorkEventHandler(GridShowHandler);
			bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GridShowCompleted);
			if (!bgw.IsBusy) {
				bgw.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Starts from empty update dictionaries. Each file whose relative path is in the snapshot
		/// becomes false if its MD5 matches and true if it differs; a matching file whose name
		/// contains _9999_ is also marked false as a resource. Files not in the snapshot are added
		/// as true by InitConfig. For example, snapshot {"anim\a.png": "abc"} and a current hash of
		/// "abc" give false.
		/// </summary>
		private void GridShowHandler(object sender, DoWorkEventArgs args) {
			dirConfig = new Dictionary<string, bool?>();
            fileConfig = new Dictionary<string, bool?>();
            if (string.IsNullOrEmpty(inPath) || !Directory.Exists(inPath)) {
				return;
			}
			if(File.Exists(jsonPath)) {
				StreamReader read = File.OpenText(jsonPath);
				var configs = JsonConvert.DeserializeObject<Dictionary<string, string>>(read.ReadToEnd());
				foreach (string path in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => !s.Contains(@"\.svn") && !s.Contains(@"\.git") && !s.Contains(@"\.garvovo") && !s.Contains(@"\.vscode"))) {
					string sp = path.Replace(inPath + "\\", "");
					if(configs.TryGetValue(sp, out string value)) {
						string md5 = Util.CalcMD5(path);
						if(value == md5) {
							if(!fileConfig.ContainsKey(path)) {
								fileConfig[path] = false;
								if (Path.GetFileNameWithoutExtension(path).Contains("_9999_")) {
									resFileConfig[path] = false;
								}
							}
						}else if(!fileConfig.ContainsKey(path)) {
							fileConfig[path] = true;
                        }
                    }
				}
				read.Dispose();
				read.Close();
            }
			InitConfig();
		}

		/// <summary>
		/// Rebuilds the list from the root so the new states are shown, then shows a short
		/// confirmation.
		/// </summary>
		private void GridShowCompleted(object sender, RunWorkerCompletedEventArgs args) {
			gridShowMes.Visibility = Visibility.Hidden;
			if (args.Error != null) {
				System.Windows.MessageBox.Show(args.Error.GetBaseException().Message, "错误");
				return;
			}
			RushDirMes(textBox1.Text);
			ShowMessageLable("已对比上次更新");
		}

		/// <summary>
		/// Called at load. It loads the saved resource list in the background, then refreshes the
		/// list.
		/// </summary>
		private void InitResConfigClick() {
			if(string.IsNullOrEmpty(textBox1.Text) || !Directory.Exists(textBox1.Text)) {
				return;
            }
			inPath = textBox1.Text;
			BackgroundWorker bgw = new BackgroundWorker();
			bgw.WorkerReportsProgress = true;
			bgw.WorkerSupportsCancellation = true;
			bgw.DoWork += new DoWorkEventHandler(InitResHandler);
			bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InitResCompleted);
			if (!bgw.IsBusy) {
				bgw.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Starts from empty resource dictionaries and marks each saved relative path, joined to
		/// inPath, as a resource. InitConfig(true) then fills in the rest.
		/// </summary>
		private void InitResHandler(object sender, DoWorkEventArgs args) {
            resDirConfig = new Dictionary<string, bool?>();
            resFileConfig = new Dictionary<string, bool?>();
            if (File.Exists(isResJsonPath)) {
				StreamReader read = File.OpenText(isResJsonPath);
				var configs = JsonConvert.DeserializeObject<List<string>>(read.ReadToEnd());
				foreach (string data in configs) {
					resFileConfig[Path.Combine(inPath, data)] = true;
				}
				read.Dispose();
				read.Close();
			}
			InitConfig(true);
		}

		private void InitResCompleted(object sender, RunWorkerCompletedEventArgs args) {
			RushDirMes(textBox1.Text);
		}

		/// <summary>
		/// Longer strings first, so deeper paths come before their parents.
		/// </summary>
		private int CompareStringCount(string x, string y) {
			return y.Length.CompareTo(x.Length);
		}

		/// <summary>
		/// Adds missing entries without overwriting existing ones: directories default to update
		/// true and resource false, files likewise. With isQL, any file whose name contains _9999_
		/// is forced to resource true. Each directory's entries are then rewritten from
		/// EditShowInfo.GetIsSel and GetIsRes. When inPath does not exist, the lists stay empty.
		/// </summary>
		private void InitConfig(bool isQL = false) {
			if (dirConfig== null) {
				dirConfig = new Dictionary<string, bool?>();
			}
			if (fileConfig == null) {
				fileConfig = new Dictionary<string, bool?>();
			}
			if (resDirConfig == null) {
				resDirConfig = new Dictionary<string, bool?>();
			}
			if (resFileConfig == null) {
				resFileConfig = new Dictionary<string, bool?>();
			}
			allDirList = new List<string>();
			allFileList = new List<string>();
			if (Directory.Exists(inPath)) {
				foreach (string path in Directory.GetDirectories(inPath, "*.*", SearchOption.AllDirectories)) {
					if (!path.Contains(@"\.") && Directory.Exists(path)) { //屏蔽掉.隐藏文件
						if (!dirConfig.ContainsKey(path)) {
							dirConfig.Add(path, true); // true为更新
						}
						if (!resDirConfig.ContainsKey(path)) {
							resDirConfig.Add(path, false); // true为资源
						}
						allDirList.Add(path);
					}
				}
				foreach (string path in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories)) {
					if (!path.Contains(@"\.")) { //屏蔽掉.隐藏文件
						if (!fileConfig.TryGetValue(path, out bool? isFileUp)) {
							fileConfig.Add(path, true);
						}
						if (isQL && Path.GetFileNameWithoutExtension(path).Contains("_9999_")) {
							resFileConfig[path] = true;
                        } else if (!resFileConfig.TryGetValue(path, out bool? isFileRes)) {
							resFileConfig.Add(path, false);
						}

						allFileList.Add(path);
					}
				}

				//这三个固定资源不用动, 防止自已更新
				string scenePath = Path.Combine(inPath, "scene");
				string mp3Path = Path.Combine(inPath, "mp3");
				string animPath = Path.Combine(inPath, "anim");

				dirConfig[scenePath] = true;
				resDirConfig[scenePath] = false;
				dirConfig[mp3Path] = true;
				resDirConfig[mp3Path] = false;
				dirConfig[animPath] = true;
				resDirConfig[animPath] = false;
			}
			// With the longest paths first, each subdirectory's entry is rewritten before that of
			// any directory containing it.
			allDirList.Sort(new Comparison<string>(CompareStringCount));
			EditShowInfo item = new EditShowInfo(dirConfig, fileConfig, resDirConfig, resFileConfig, inPath, "文件夹", inPath, true, inPath);
			foreach (string data in allDirList) {
				bool? isDirUp = item.GetIsSel(data);
				dirConfig[data] = isDirUp;

                bool? isIsRes = item.GetIsRes(data);
                resDirConfig[data] = isIsRes;
			}
		}

		/// <summary>
		/// Stores the MD5 of every file except those in the four tool folders, keyed by path
		/// relative to inPath, and replaces the snapshot. GridShowHandler compares against this on
		/// the next run.
		/// </summary>
		private void SaveDevConfig() {
			Dictionary<string, string> configs = new Dictionary<string, string>();
			foreach (string path in Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => !s.Contains(@"\.svn") && !s.Contains(@"\.git") && !s.Contains(@"\.garvovo") && !s.Contains(@"\.vscode"))) {
				string md5 = Util.CalcMD5(path);
				string sp = path.Replace(inPath + "\\", "");
				if(!configs.ContainsKey(sp)) {
					configs.Add(sp, md5);
				}
			}
			string json = JsonConvert.SerializeObject(configs, Formatting.Indented);
			Util.CheckDir(Path.GetDirectoryName(jsonPath));
			FileStream fileStream = new FileStream(jsonPath, FileMode.Create);
			StreamWriter streamWriter = new StreamWriter(fileStream);
			streamWriter.WriteLine(json);
			streamWriter.Close();
			fileStream.Close();

		}

		/// <summary>
		/// Saves the relative paths whose resource value is true; a null value counts as false. The
		/// file is replaced on each run.
		/// </summary>
		private void SaveResConfig() {
			List<string> reslist = new List<string>();
			foreach (KeyValuePair<string, bool?> fileItem in resFileConfig) {
				bool? fileResult = fileItem.Value;
				if (fileResult.GetValueOrDefault() == true) {
					reslist.Add(fileItem.Key.Replace(inPath + "\\", ""));
				}
			}

			string json = JsonConvert.SerializeObject(reslist, Formatting.Indented);
			FileStream fileStream = new FileStream(isResJsonPath, FileMode.Create);
			StreamWriter streamWriter = new StreamWriter(fileStream);
			streamWriter.WriteLine(json);
			streamWriter.Close();
			fileStream.Close();

		}

		/// <summary>
		/// Sorts a copy of the visible rows by time and binds a new collection. isTimeSort is
		/// shared with the name sort, so each click on either menu reverses the direction.
		/// </summary>
		private void ContextMenu_Click(object sender, RoutedEventArgs e) {
			ObservableCollection<EditShowInfo> EditShowInfos = fileListView.ItemsSource as ObservableCollection<EditShowInfo>;
			List<EditShowInfo> itemDis = new List<EditShowInfo>();
			foreach (EditShowInfo item in EditShowInfos) {
				itemDis.Add(item as EditShowInfo);
			}
			isTimeSort = !isTimeSort;
			itemDis.Sort(new Comparison<EditShowInfo>(CompareTime));
			ObservableCollection<EditShowInfo> EditShowInfoDis = new ObservableCollection<EditShowInfo>();
			foreach (EditShowInfo item in itemDis) {
				EditShowInfoDis.Add(item);
			}
			fileListView.ItemsSource = EditShowInfoDis;
		}

		/// <summary>
		/// Same as the time sort, but ordered by ShowStr.
		/// </summary>
		private void ContextMenuNameClick(object sender, RoutedEventArgs e) {
			ObservableCollection<EditShowInfo> EditShowInfos = fileListView.ItemsSource as ObservableCollection<EditShowInfo>;
			List<EditShowInfo> itemDis = new List<EditShowInfo>();
			foreach (EditShowInfo item in EditShowInfos) {
				itemDis.Add(item as EditShowInfo);
			}
			isTimeSort = !isTimeSort;
			itemDis.Sort(new Comparison<EditShowInfo>(CompareName));
			ObservableCollection<EditShowInfo> EditShowInfoDis = new ObservableCollection<EditShowInfo>();
			foreach (EditShowInfo item in itemDis) {
				EditShowInfoDis.Add(item);
			}
			fileListView.ItemsSource = EditShowInfoDis;
		}

		/// <summary>
		/// Parses each row's time text with DateTime.Parse; text that does not parse throws.
		/// </summary>
		int CompareTime(EditShowInfo x, EditShowInfo y) {
			if (isTimeSort) {
				return DateTime.Parse(x.time).CompareTo(DateTime.Parse(y.time));
			} else {
				return DateTime.Parse(y.time).CompareTo(DateTime.Parse(x.time));
			}
		}

		/// <summary>
		/// Compares with string.CompareTo, which uses the current culture.
		/// </summary>
		int CompareName(EditShowInfo x, EditShowInfo y) {
			if (isTimeSort) {
				return x.ShowStr.CompareTo(y.ShowStr);
			} else {
				return y.ShowStr.CompareTo(x.ShowStr);
			}
		}

		/// <summary>
		/// After confirmation, clears all four dictionaries, deletes the snapshot, the resource
		/// list and the manifest, and then rebuilds everything as update true. The next run
		/// therefore includes every file.
		/// </summary>
		private void RestClick(object sender, RoutedEventArgs e) {
			if (System.Windows.MessageBox.Show("恢复默认, 打出全量包!", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
				dirConfig = new Dictionary<string, bool?>();
                fileConfig = new Dictionary<string, bool?>();
                resDirConfig = new Dictionary<string, bool?>();
                resFileConfig = new Dictionary<string, bool?>();
                inPath = textBox1.Text;
				RemoveProjectFile();
				InitConfig(true);
				RushDirMes(textBox1.Text);
			}
		}

		/// <summary>
		/// Deletes the three saved state files, each only if it exists. The manifest path comes
		/// from textBox1 and not from inPath.
		/// </summary>
		private void RemoveProjectFile() {
			if (File.Exists(jsonPath)) {
				File.Delete(jsonPath);
			}
			if (File.Exists(isResJsonPath)) {
				File.Delete(isResJsonPath);
			}
			string assetsPath = Path.Combine(textBox1.Text, ".garvovo", "gm_assets_project.manifest");
			if (File.Exists(assetsPath)) {
				File.Delete(assetsPath);
			}
		}

		// 含有中文不生成首包
		private void InitIsComChinese() {
			string animDir = Path.Combine(inPath, "anim");
			string sceneDir = Path.Combine(inPath, "scene");
			string mp3Dir = Path.Combine(inPath, "mp3");
			Parallel.ForEach(Directory.GetFiles(inPath, "*.*", SearchOption.AllDirectories).Where(s => !s.Contains(@"\.")), new ParallelOptions() { MaxDegreeOfParallelism = 4, CancellationToken = cts.Token }, (filePath, state) => {
				if (isOutApkres == 0) {
					return;
				}
				if (filePath.Contains("sui_editor_export.txt")) {
					return;
				}
				if (filePath.Contains("dev_zip_config.json")) {
					return;
				}
				if (filePath.Contains("too_bigger_textures.json")) {
					return;
				}
				if (filePath.Contains(@"\.")) {
					return;
				}
				if (!filePath.Contains(animDir) && !filePath.Contains(sceneDir) && !filePath.Contains(mp3Dir)) {
					if (Util.IsChina(filePath.Replace(inPath, ""))) {
						isOutApkres = 0;
					}
				}
			});
		}
	}
}
