/*
 * Batch-packs map tile images: the window collects every folder under the input root that directly
 * holds PNG or BMP files and processes them one at a time. For the current folder, TjWork_Handler
 * copies integer-named images into numbered group subfolders sized by GetNeedCount, then
 * RunTjCompleted_Handler starts DoWork_Handler, which runs tools\CallPython.exe on each group in
 * parallel and deletes the group afterwards. RunWorkerCompleted_Handler either advances exIndex
 * and restarts that cycle, or after the last folder writes per-atlas group sizes to
 * sceneAtlasSplitConfigs.txt and trims every packed PNG through PackAnim.DisposPng. The handlers
 * share inPath, outPath, exList, exIndex, allPackDic and needCountJsonDic, and SetProcedureState
 * keeps the start button disabled for the length of a run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using Newtonsoft.Json;

namespace WpfApp1 {
  //地图
  internal class AllMapInfo {
    public string name;
    public ushort width;
    public ushort height;
    public byte version;
    public Dictionary<int, ShowMapStrInfo> objList;
    public Dictionary<int, ShowMapStrInfo> tileList;
    public Dictionary<int, ShowMapStrInfo> smtileList;
    public Dictionary<int, bool> blockDic;

    /// <summary>
    /// Keeps the passed dictionaries by reference, so later changes to them show through this
    /// object.
    /// </summary>
    public AllMapInfo(string _name,ushort _width,ushort _height,byte _version,Dictionary<int,ShowMapStrInfo> _objList,Dictionary<int,ShowMapStrInfo> _tileList,Dictionary<int,ShowMapStrInfo> _smtileList, Dictionary<int, bool> _blockDic) {
      name = _name;
      width = _width;
      height = _height;
      version = _version;
      objList = _objList;
      tileList = _tileList;
      smtileList = _smtileList;
      blockDic = _blockDic;
    }
  }
  internal class ShowMapStrInfo {
    public Dictionary<int, bool> mapDic;
    public int minNum;
    public int maxNum;
    public int index;
    /// <summary>
    /// The set starts with the one given number, which is also the first minimum and maximum; index
    /// keeps its default of 0.
    /// </summary>
    public ShowMapStrInfo(int _num) {
      mapDic = new Dictionary<int, bool>();
      mapDic.Add(_num, true);
      minNum = _num;
      maxNum = _num;
    }
  }
  internal class MapTileInfo {
    public bool isBlend = false;
    public MapTileInfo(int _mapX,int _mapY,int _FrImg,int _atlasType,int _tileArea,int _tileID,int _aniFrame) {
      mapX = _mapX;
      mapY = _mapY;
      FrImg = _FrImg;
      atlasType = _atlasType;
      tileArea = _tileArea;
      tileID = _tileID;
      aniFrame = _aniFrame;

      // Bit 0x80 marks a blended effect whose frame count is the low seven bits: 0x85 gives
      // frameNum 5 with isBlend true, while 0x80 alone leaves frameNum 0 and isBlend false.
      // Without that bit the whole value is the frame count; zero or negative leaves frameNum at
      // 0.
      if (aniFrame > 0) {
        //判断是否叠加特效
        if ((aniFrame & 0x80) > 0) {
          int _blendFrame = aniFrame & 0x7f;
          if (_blendFrame > 0) {
            frameNum = _blendFrame;
            isBlend = true;
          }
        } else {
          frameNum = aniFrame;
        }
      }
    }
    public int mapX { get; set; }
    public int mapY { get; set; }
    public int FrImg { get; set; }
    public int atlasType { get; set; }
    public int tileArea { get; set; }
    public int tileID { get; set; }
    public int frameNum { get; set; }
    public int aniFrame { get; set; }
  }
  /// <summary>
  /// cqmapTools.xaml 的交互逻辑
  /// </summary>
  public partial class cqmapTools:Window {
    private const String FolderName = "cqmapTools";
    /// <summary>
    /// Static, so every instance of this window shares one cancellation source; DoWork_Handler and
    /// SplitAllPng hand its token to Parallel.ForEach.
    /// </summary>
    private static readonly CancellationTokenSource cts = new CancellationTokenSource();
    private readonly CancellationToken token = cts.Token;
    private string inPath;
    private string outPath;
    /// <summary>
    /// Atlas id to group size for WriteJson; the first folder seen for an id keeps its value.
    /// </summary>
    private Dictionary<string, int> needCountJsonDic;
    /// <summary>
    /// Group folders of the current source folder only; keys matter, values are always true.
    /// </summary>
    private Dictionary<string, bool> allPackDic;
    /// <summary>
    /// Index into exList of the folder in progress; RunWorkerCompleted_Handler advances it up to
    /// the last entry.
    /// </summary>
    private int exIndex;
    private List<string> exList;
    private Dictionary<string, string> atlasDic;
    public cqmapTools() {
      InitializeComponent();
      this.Title += Util.GetWebsiteStr();
      this.textBox1.Text=Util.GetFolderPath(FolderName,"input");
      this.textBox2.Text=Util.GetFolderPath(FolderName,"output");
      InitAtlasDic();
      tjWorker = new BackgroundWorker();
      tjWorker.WorkerReportsProgress = true;
      tjWorker.WorkerSupportsCancellation = true;
      tjWorker.DoWork += new DoWorkEventHandler(TjWork_Handler);
      tjWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunTjCompleted_Handler);
      bgWorker = new BackgroundWorker();
      bgWorker.WorkerReportsProgress = true;
      bgWorker.WorkerSupportsCancellation = true;
      bgWorker.DoWork += new DoWorkEventHandler(DoWork_Handler);
      bgWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler);
      bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler);
    }
    private void window_close(object sender, System.ComponentModel.CancelEventArgs e) {
      // Only the grouping worker is asked to stop here; the window held in Util.mainScene is shown
      // again if set.
      if (tjWorker.IsBusy) {
        tjWorker.CancelAsync();
      }
      if (Util.mainScene != null) {
        Util.mainScene.Show();
      }
    }
    private void input_text_change(object sender,System.Windows.Controls.TextChangedEventArgs e) {
      Util.SaveFolderPath(FolderName,"input",this.textBox1.Text);
    }
    private void input_text_change2(object sender,System.Windows.Controls.TextChangedEventArgs e) {
      Util.SaveFolderPath(FolderName,"output",this.textBox2.Text);
    }
    public String GetButton_Click(string input_dir) {
      var dialog = new System.Windows.Forms.FolderBrowserDialog();
      var hwnd=PresentationSource.FromVisual(this);
      dialog.Description = "请选择文件夹";
      // If the dialog is cancelled, the passed path comes back unchanged.
      string lastPath = input_dir;
      dialog.ShowNewFolderButton = true;
      dialog.SelectedPath = lastPath;
      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
        lastPath = dialog.SelectedPath;
      }
      return lastPath;
    }
    private void btnOpenFileClicked(object sender,RoutedEventArgs e) {
      this.textBox1.Text = GetButton_Click(this.textBox1.Text);
    }
    private void btnOutFileClicked(object sender,RoutedEventArgs e) {
      this.textBox2.Text = GetButton_Click(this.textBox2.Text);
    }
    /// <summary>
    /// Maps folder paths relative to the input root, each with a leading backslash, to atlas ids
    /// "0" to "74" in five blocks of 15: root, Wood, Sand, Snow, Forest. TjWork_Handler needs an
    /// exact, case-sensitive match, and WriteJson only emits ids 0 to 74.
    /// </summary>
    private void InitAtlasDic() {
      atlasDic = new Dictionary<string, string>();
      atlasDic.Add(@"\Tilesc","0");
      atlasDic.Add(@"\Tiles30c","1");
      atlasDic.Add(@"\Tiles5c","2");
      atlasDic.Add(@"\SmTilesc","3");
      atlasDic.Add(@"\Housesc","4");
      atlasDic.Add(@"\Cliffsc","5");
      atlasDic.Add(@"\Dungeonsc","6");
      atlasDic.Add(@"\Innersc","7");
      atlasDic.Add(@"\Furnituresc","8");
      atlasDic.Add(@"\Wallsc","9");
      atlasDic.Add(@"\SmObjectsc","10");
      atlasDic.Add(@"\Animationsc","11");
      atlasDic.Add(@"\Object1c","12");
      atlasDic.Add(@"\Object2c","13");
      atlasDic.Add(@"\Custom","14");
      atlasDic.Add(@"\Wood\Tilesc","15");
      atlasDic.Add(@"\Wood\Tiles30c","16");
      atlasDic.Add(@"\Wood\Tiles5c","17");
      atlasDic.Add(@"\Wood\SmTilesc","18");
      atlasDic.Add(@"\Wood\Housesc","19");
      atlasDic.Add(@"\Wood\Cliffsc","20");
      atlasDic.Add(@"\Wood\Dungeonsc","21");
      atlasDic.Add(@"\Wood\Innersc","22");
      atlasDic.Add(@"\Wood\Furnituresc","23");
      atlasDic.Add(@"\Wood\Wallsc","24");
      atlasDic.Add(@"\Wood\SmObjectsc","25");
      atlasDic.Add(@"\Wood\Animationsc","26");
      atlasDic.Add(@"\Wood\Object1c","27");
      atlasDic.Add(@"\Wood\Object2c","28");
      atlasDic.Add(@"\Wood\Custom","29");
      atlasDic.Add(@"\Sand\Tilesc","30");
      atlasDic.Add(@"\Sand\Tiles30c","31");
      atlasDic.Add(@"\Sand\Tiles5c","32");
      atlasDic.Add(@"\Sand\SmTilesc","33");
      atlasDic.Add(@"\Sand\Housesc","34");
      atlasDic.Add(@"\Sand\Cliffsc","35");
      atlasDic.Add(@"\Sand\Dungeonsc","36");
      atlasDic.Add(@"\Sand\Innersc","37");
      atlasDic.Add(@"\Sand\Furnituresc","38");
      atlasDic.Add(@"\Sand\Wallsc","39");
      atlasDic.Add(@"\Sand\SmObjectsc","40");
      atlasDic.Add(@"\Sand\Animationsc","41");
      atlasDic.Add(@"\Sand\Object1c","42");
      atlasDic.Add(@"\Sand\Object2c","43");
      atlasDic.Add(@"\Sand\Custom","44");
      atlasDic.Add(@"\Snow\Tilesc","45");
      atlasDic.Add(@"\Snow\Tiles30c","46");
      atlasDic.Add(@"\Snow\Tiles5c","47");
      atlasDic.Add(@"\Snow\SmTilesc","48");
      atlasDic.Add(@"\Snow\Housesc","49");
      atlasDic.Add(@"\Snow\Cliffsc","50");
      atlasDic.Add(@"\Snow\Dungeonsc","51");
      atlasDic.Add(@"\Snow\Innersc","52");
      atlasDic.Add(@"\Snow\Furnituresc","53");
      atlasDic.Add(@"\Snow\Wallsc","54");
      atlasDic.Add(@"\Snow\SmObjectsc","55");
      atlasDic.Add(@"\Snow\Animationsc","56");
      atlasDic.Add(@"\Snow\Object1c","57");
      atlasDic.Add(@"\Snow\Object2c","58");
      atlasDic.Add(@"\Snow\Custom","59");
      atlasDic.Add(@"\Forest\Tilesc","60");
      atlasDic.Add(@"\Forest\Tiles30c","61");
      atlasDic.Add(@"\Forest\Tiles5c","62");
      atlasDic.Add(@"\Forest\SmTilesc","63");
      atlasDic.Add(@"\Forest\Housesc","64");
      atlasDic.Add(@"\Forest\Cliffsc","65");
      atlasDic.Add(@"\Forest\Dungeonsc","66");
      atlasDic.Add(@"\Forest\Innersc","67");
      atlasDic.Add(@"\Forest\Furnituresc","68");
      atlasDic.Add(@"\Forest\Wallsc","69");
      atlasDic.Add(@"\Forest\SmObjectsc","70");
      atlasDic.Add(@"\Forest\Animationsc","71");
      atlasDic.Add(@"\Forest\Object1c","72");
      atlasDic.Add(@"\Forest\Object2c","73");
      atlasDic.Add(@"\Forest\Custom", "74");
    }
    private void btnCommandClicked(object sender,RoutedEventArgs e) {
      if (textBox2.Text.Length == 0 ||textBox1.Text.Length == 0) {
        MessageBox.Show("请选择文件！","提示");
        return;
      }
      inPath = textBox1.Text;
      // Results go to a fixed subfolder of the chosen output folder, created before scanning.
      outPath = Path.Combine(textBox2.Text,"地图资源批量导出");
      needCountJsonDic = new Dictionary<string,int>();
      allPackDic = new Dictionary<string, bool>();
      Util.CreateDir(outPath);
      SetProcedureState(true);
      exIndex = 0;

      // Folders are listed recursively; only a folder whose own name equals Util.offsetDicName is
      // dropped, so folders below it still pass.
      IEnumerable<string> files = Directory.GetDirectories(inPath, "*.*", SearchOption.AllDirectories)
          .Where  (s=>(Path.GetFileName(s)!=Util.offsetDicName) );
      exList = new List<string>();
      foreach (var item in files) {
        // A folder qualifies if its top level holds at least one .png or .bmp file, in any letter
        // case.
        if (Directory.GetFiles(item, "*.*",SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".png")||s.ToLower().EndsWith(".bmp")).Count()>0) {
          exList.Add(item);
        }
      }
      if (exList.Count == 0) {
        MessageBox.Show("没有可导出的图片！","提示");
        SetProcedureState(false);
        return;
      }
      // Shows the 1-based position and the path relative to the input root, e.g. "(1/3)
      // \Wood\Tilesc".
      exLab.Content = string.Format("({0}/{1}) ", exIndex+1, exList.Count) + exList[exIndex].Replace(inPath, "");
      if (!tjWorker.IsBusy) {
        tjWorker.RunWorkerAsync();
      }
    }

    private void RunTjCompleted_Handler(Object sender, RunWorkerCompletedEventArgs args) {
      // A grouping error ends the run here, before any packing starts.
      if (args.Error != null) {
        MessageBox.Show(args.Error.Message, "错误");
        SetProcedureState(false);
        return;
      }
      // The bar counts groups, not percent; ProgressChanged_Handler turns the count into a
      // percentage.
      progressBar.Maximum = allPackDic.Count();
      //启动异步线程
      if (!bgWorker.IsBusy) {
        bgWorker.RunWorkerAsync();
      }
    }
    private void TjWork_Handler(Object sender, DoWorkEventArgs args) {
      string exPath = exList[exIndex];
      if (tjWorker.CancellationPending) {
        // 是否取消线程
        args.Cancel = true;
        return; 
      }
      // For input C:\in and folder C:\in\Wood\Tilesc, newFolder is the same relative path under
      // outPath and pathFileName becomes "Wood_Tilesc", the prefix for copied files.
      string newFolder = exPath.Replace(inPath, outPath);
      string pathFileName = exPath.Replace(inPath+@"\", "");
      pathFileName = pathFileName.Replace(@"\","_");
      Util.CheckDir(newFolder);
      Util.SetDirNameBits(exPath);
      IEnumerable<string> files = Directory.GetFiles(exPath, "*.*", SearchOption.TopDirectoryOnly)
            .Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".bmp") );
      int needCount=GetNeedCount(files);
      string t_str = exPath.Replace(inPath,"");
      string t_atlasType;
      // Folders not in atlasDic are still grouped and packed but add nothing to the JSON.
      if (atlasDic.TryGetValue(t_str, out t_atlasType)) {
        int keyValue;
        if (!needCountJsonDic.TryGetValue(t_atlasType, out keyValue)) {
          needCountJsonDic.Add(t_atlasType, needCount);
        }
      }
      // Rebuilt per folder, so groups from the previous folder are not packed again.
      allPackDic = new Dictionary<string, bool>();
      foreach (var FileName in files) {
        string shortName = System.IO.Path.GetFileNameWithoutExtension(FileName);
        int num;
        // Only integer-named files are grouped, inside the source folder: with needCount 270,
        // 130.png goes to exPath\0 and 600.png to exPath\2 as Wood_Tilesc_600.png.
        if (int.TryParse(shortName,out num)) {
          int index = num / needCount;
          string gCPackPath = System.IO.Path.Combine(exPath,index.ToString());
          Util.CheckDir(gCPackPath);
          System.IO.File.Copy(FileName, System.IO.Path.Combine(gCPackPath, pathFileName+"_"+System.IO.Path.GetFileName(FileName)),true);
          bool keyValue;
          if (!allPackDic.TryGetValue(gCPackPath, out keyValue)) {
            allPackDic.Add(gCPackPath, true);
          }
        }
      }
    }
    /// <summary>
    /// Among images with a side under 260, takes the one with the largest area and counts how many
    /// (w+10) by (h+10) cells fit in 2048 by 2048.
    /// </summary>
    private int GetNeedCount(IEnumerable<string> filesList) {
      int needWidth = 0;
      int needHeight = 0;
      int max = 0;
      foreach (var FileName in filesList) {
        using (System.Drawing.Image image = System.Drawing.Image.FromFile(FileName)) {
          if (image.Width < 260 || image.Height < 260) {
            int a1 = image.Width * image.Height;
            if (a1 > max) {
              max = a1;
              needWidth = image.Width;
              needHeight = image.Height;
            }
          }
        }
      }
      // A 100x120 image gives col 2048/110 = 18 and row 2048/130 = 15, so 270; with no qualifying
      // image both sizes stay 0, giving 204*204, which the cap cuts to 500.
      int col=2048/ (needWidth+10); 
      int row=2048/ (needHeight+10); 
      int count = col * row;
      count = count > 500 ? 500 : count;
      return count;
    }
    /// <summary>
    /// Writes needCountJsonDic as indented JSON, e.g. {"15": 270}; looping over ids 0 to 74 orders
    /// keys by id rather than by processing order.
    /// </summary>
    private void WriteJson() {
      Dictionary<string, int> strDic = new Dictionary<string, int>();
      for (int i = 0; i < 75; i++) {
        int a1;
        if (needCountJsonDic.TryGetValue(i.ToString(), out a1)) {
          strDic.Add(i.ToString(), a1);
        }
      }
      string json = JsonConvert.SerializeObject(strDic, Newtonsoft.Json.Formatting.Indented);
      string filePath = Path.Combine(outPath, "sceneAtlasSplitConfigs" + ".txt");
      // Deleting first matters because FileMode.OpenOrCreate would otherwise keep the tail of a
      // longer old file.
      if (File.Exists(filePath)) {
        File.Delete(filePath);
      }
      FileStream fileStream = new FileStream(filePath, FileMode.OpenOrCreate);
      StreamWriter streamWriter = new StreamWriter(fileStream);
      streamWriter.WriteLine(json);
      streamWriter.Close();
      fileStream.Close();
    }
    private void ProgressChanged_Handler(object sender,ProgressChangedEventArgs args) {
      progressBar.Value = args.ProgressPercentage;
      // ProgressPercentage holds finished groups: 3 of 8 gives 300 / 8 = 37.5, shown as "37.5%"
      // and clamped at 100.
      double val = args.ProgressPercentage * 100 / progressBar.Maximum;
      val = Math.Round(val, 2);
      val=val > 100 ? 100 : val;
      LabelProgress.Content = val.ToString() + "%";
    }
    private BackgroundWorker bgWorker = new BackgroundWorker();
    private BackgroundWorker tjWorker = new BackgroundWorker();
    /// <summary>
    /// Builds the &amp;&amp;-separated line for CallPython.exe: function, class Packer, group name,
    /// group folder, output folder, then the fixed field 0#0#0; both paths first pass through
    /// Util.setBlank by reference.
    /// </summary>
    private string GetPythonArgs(string cName, string packPath, string outStr) {
      Util.setBlank(ref packPath);
      Util.setBlank(ref outStr);
      string className = "Packer";
      return "function&&"+ className + "&&" + cName + "&&" + packPath + "&&" + outStr + "&&0#0#0";
    }
    /// <summary>
    /// Packs each group of the current folder with up to 10 CallPython.exe processes at once, taken
    /// from a tools folder under the current directory.
    /// </summary>
    private void DoWork_Handler(Object sender,DoWorkEventArgs args) {
      int file_num  = 0;
      var token = cts.Token;
      string root_path = Environment.CurrentDirectory;
      Parallel.ForEach(allPackDic,
            new ParallelOptions {MaxDegreeOfParallelism=10, CancellationToken= token},
            (dicPath, state) => {
              // Checked before each group; state.Stop keeps further groups from starting.
              if (bgWorker.CancellationPending) {
                // 是否取消线程
                args.Cancel = true;
                state.Stop();
                return;
              }
              string t_path = dicPath.Key;
              string t_name = System.IO.Path.GetFileName(t_path);
              // The group's parent is the source folder, so swapping inPath for outPath gives the
              // mirrored folder that TjWork_Handler made, passed as the output argument.
              string t_outPath = System.IO.Path.GetDirectoryName(t_path).Replace(inPath, outPath);
              Util.CheckDir(t_outPath);
              string sProcessStartInfo = GetPythonArgs(t_name, t_path, t_outPath);
              Process p = new Process {
                StartInfo ={
                  FileName = System.IO.Path.Combine(root_path, "tools", "CallPython.exe"), //调用程序名字
                  Arguments = sProcessStartInfo, //参数列表
                  CreateNoWindow= true,
                  UseShellExecute = false, //是否使用操作系统shell
                  RedirectStandardInput = true, //接受来自调用的命令输入
                  RedirectStandardOutput = true, 
                  RedirectStandardError = true
                }
              };
              //启动程序
              p.Start();
              // Output is read to the end before WaitForExit, the usual order to keep a full pipe
              // from blocking both processes.
              string resultString = p.StandardOutput.ReadToEnd();
              Console.WriteLine("resultString ==== " + resultString);
              p.WaitForExit();
              p.Close();
              // Removes the temporary group folder from the input tree once its pack step is done.
              if (Directory.Exists(t_path)) {
                Directory.Delete(t_path, true);
              }
              // Groups finish on several threads, so the count is bumped atomically;
              // BackgroundWorker raises ProgressChanged on the UI thread.
              bgWorker.ReportProgress(Interlocked.Increment(ref file_num)); 
            }
        );
    }
    /// <summary>
    /// Drives the folder loop: error or cancellation stops it, the last folder finishes the run,
    /// any other advances exIndex and restarts grouping.
    /// </summary>
    private void RunWorkerCompleted_Handler(Object sender,RunWorkerCompletedEventArgs args) {
      if (args.Error != null) {
        MessageBox.Show(args.Error.Message, "错误");
        SetProcedureState(false);
      } else if (args.Cancelled) {
        MessageBox.Show("后台任务已经被取消。","消息");
      } else if (exIndex >= exList.Count-1) {
        // Final steps run in order: JSON, then trimming every packed PNG, then re-enabling the
        // controls.
        WriteJson();
        bgWorker.CancelAsync();
        SplitAllPng();
        SetProcedureState(false);

        // Processes still named CallPython are killed before the success message.
        Process[] cList = Process.GetProcesses();
        for (int i = 1; i <= cList.Length - 1; i++) {
          if (cList[i].ProcessName == "CallPython") {
            cList[i].Kill();
          }
        }
        MessageBox.Show("导出完成", "成功");
      } else {
        // Resets the display because each folder sets its own group count as Maximum.
        progressBar.Value = 0;
        LabelProgress.Content = "0%";
        exIndex++;
        exLab.Content = string.Format("({0}/{1}) ", exIndex + 1, exList.Count) + exList[exIndex].Replace(inPath, "");
        if (!tjWorker.IsBusy) {
          tjWorker.RunWorkerAsync();
        }
      }
    }

    /// <summary>
    /// Trims each PNG beside a .plist anywhere under outPath, up to 10 at a time; Parallel.ForEach
    /// returns only when all are done, blocking the UI thread until then.
    /// </summary>
    private void SplitAllPng() {
      var token = cts.Token;
      Parallel.ForEach(Directory.GetFiles(outPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".plist")),
                new ParallelOptions { MaxDegreeOfParallelism = 10, CancellationToken = token },
                (file, state) => {
                  var anim = new PackAnim();
                  anim.DisposPng(file);
                } );
    }
    /// <summary>
    /// true disables the start button for a run; false re-enables it and zeroes the progress
    /// display.
    /// </summary>
    public void SetProcedureState(bool state) {
      if (state) {
        btn_command.IsEnabled=false;
        exLab.Content = "";
      } else {
        progressBar.Value = 0;
        LabelProgress.Content = "0%";
        btn_command.IsEnabled = true;
        exLab.Content = "";
      }
    }
  }

}
