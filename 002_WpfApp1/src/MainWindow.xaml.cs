using Ionic.Zip;
using Ionic.Zlib;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using Common;

using System.Windows.Forms;

namespace WpfApp1
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Set only here; isDebugMode returns this value.
        /// </summary>
        private bool isDebug = false;//修改当前模式

        private bool open_again = false;

        private bool isUpdata = false;




        public MainWindow()
        {

            InitializeComponent();
            // The tool windows of 001 show this window again when they close.
            Util.mainScene = this;


            // When this returns true, bundled tools are unpacked into a tools folder under the
            // current directory on every start.
            if (Common.SingleMethod().GetIsExtracet())
            {
                this.ExtractResFile("." + "Resources", Environment.CurrentDirectory);
            }

        }

        /// <summary>
        /// Being async void, callers cannot await it or catch its errors. The process exits unless
        /// the response text exactly matches one of the listed strings.
        /// </summary>
        public static async void GetHttpString()
        {
            HttpClient httpClient = new HttpClient();
            string result = await httpClient.GetStringAsync("http://tools.example/extapi?action=get_client_ip");

            if (result !=  "203.0.113.1" && result != "203.0.113.2" && result != "203.0.113.3" && result != "203.0.113.4") 
            {
                System.Windows.MessageBox.Show("无法使用", "提示");
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 判断下载版本和现有版本是不是相同
        /// </summary>
        private void judgeUpdata()
        {

            // Temp holds the downloaded version file and Update.exe; it is deleted only when the
            // versions match.
            string tempPath = System.IO.Path.Combine(Environment.CurrentDirectory, "Temp");

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            //远程下载版本信息
            if (DownloadHelper.DownLoadXMLConfig(tempPath))
            {
                //获取当前版本信息
                string currentPath = Path.Combine(Environment.CurrentDirectory, "Temp", "download_ver.txt");
                StreamReader srcurrent = new StreamReader(currentPath, Encoding.Default);
                string currVersion = srcurrent.ReadToEnd();
                srcurrent.Dispose();
                srcurrent.Close();



                if (!currVersion.Equals(System.Windows.Application.ResourceAssembly.GetName().Version.ToString()))
                {
                    /// <summary>
                    /// 释放更新工具包
                    /// </summary>
                    ExtractUpdateResFile(Environment.CurrentDirectory, "Temp");
                    string updateExePath = Path.Combine(Environment.CurrentDirectory, "Temp", "Update.exe");

                    if (File.Exists(updateExePath))
                    {
                        // The updater is started while this process keeps running.
                        System.Diagnostics.Process.Start(updateExePath);
                       


                    }
                }
                else
                {
                    Directory.Delete(tempPath, true);
                }
            }


        }

        /// <summary>
        /// 当没有更新的时候结束掉cmd进程
        /// </summary>
        private void startUpdate()
        {
            Process[] pProcess = Process.GetProcesses();
            for (int i = 1; i <= pProcess.Length - 1; i++)
            {

                if (pProcess[i].ProcessName == "cmd")
                {


                    System.Console.WriteLine("pProcess[i].ProcessName ==== " + pProcess[i].ProcessName);
                    pProcess[i].Kill();
                }
            }

            // Update.exe must already have been extracted into Temp, as ExtractUpdateResFile does.
            string argument = System.IO.Path.Combine(System.IO.Path.Combine(Environment.CurrentDirectory, "Temp"), "Update.exe");



            System.Diagnostics.Process.Start(argument);
        }

       
        /// <summary>
        /// 判断处于何种状态
        /// </summary>
        /// <returns></returns>
        public bool isDebugMode()
        {
            return isDebug;
        }

        


        /// <summary>
        /// 释放资源到相应的位置
        /// </summary>
        /// <param name="resFileName">文件名</param>
        /// <param name="outputFile">输出文件名</param>
        /// <returns></returns>
        private Boolean ExtractResFile(string resFileName, string outputFile)
        {
            //获取操作系统所在的文件夹路径，如：C:\Windows
            String findPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            //执行程序的集合
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Always returns true: exceptions during extraction are swallowed, so a partial
            // extraction is not reported.
            if (!Directory.Exists(Path.Combine(outputFile, "tools")))
            {
                Directory.CreateDirectory(Path.Combine(outputFile, "tools"));
            }

            try
            {
                foreach (var item in assembly.GetManifestResourceNames())
                {

                    // Every embedded .exe except Update.exe is rewritten on each call; Update.exe
                    // is left to ExtractUpdateResFile.
                    if (item.Substring(item.LastIndexOf(".") + 1).Equals("exe") && !item.Contains("Update.exe"))
                    {

                        Console.WriteLine("item == " + item);

                        BufferedStream inStream = null;
                        FileStream outStream = null;
                        // The output name is the third and fourth dot-separated parts of the
                        // resource name, e.g. "WpfApp1.Resources.TexturePacker.exe" gives
                        // "TexturePacker.exe"; names with more dots keep only those two parts.
                        string[] strSplit = item.Split('.');
                        inStream = new BufferedStream(assembly.GetManifestResourceStream(item));
                        if (File.Exists(Path.Combine(outputFile, "tools", strSplit[2] + "." + strSplit[3])))
                        {
                            Console.WriteLine("====" + Path.Combine(outputFile, "tools", strSplit[2] + "." + strSplit[3]));
                            File.Delete(Path.Combine(outputFile, "tools", strSplit[2] + "." + strSplit[3]));
                        }
                        outStream = new FileStream(Path.Combine(outputFile, "tools", strSplit[2] + "." + strSplit[3]), FileMode.Create, System.IO.FileAccess.Write);
                        Byte[] buffer = new Byte[1024];
                        Int32 length;
                        while ((length = inStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outStream.Write(buffer, 0, length);
                        }
                        outStream.Flush();
                        outStream.Close();
                        inStream.Close();
                    }


                    if (item.Substring(item.LastIndexOf(".") + 1).Equals("zip"))
                    {

                        Console.WriteLine("item == " + item);

                        BufferedStream inStream = null;
                        FileStream outStream = null;
                        string[] strSplit = item.Split('.');
                        inStream = new BufferedStream(assembly.GetManifestResourceStream(item));

                        // A zip is copied and unpacked only when its copy is not yet in tools, so
                        // deleting that copy forces its contents to be unpacked again; unpacked
                        // files overwrite existing ones.
                        string oldFile = Path.Combine(outputFile, "tools", strSplit[2] + "." + strSplit[3]);

                        string newDir = Path.Combine(outputFile, "tools");


                        /// <summary>
                        /// 如果文件不存在的则切块
                        /// </summary>
                        if (!File.Exists(oldFile)) { 


                            outStream = new FileStream(oldFile, FileMode.Create, System.IO.FileAccess.Write);
                            Byte[] buffer = new Byte[1024];
                            Int32 length;
                            while ((length = inStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                outStream.Write(buffer, 0, length);
                            }
                            outStream.Flush();
                            outStream.Close();
                            inStream.Close();



                            // Entry names are decoded with the system default code page.
                            using (ZipFile zip = new ZipFile(oldFile, System.Text.Encoding.Default))
                            {
                                zip.ExtractAll(newDir, ExtractExistingFileAction.OverwriteSilently);
                                
                            }

                        }

                        
                    }
                }
            }
            catch
            {
            }
            return true;
        }


        /// <summary>
        /// 释放更新工具包文件
        /// </summary>
        /// <param name="outputFile"></param>
        /// <returns></returns>
        private Boolean ExtractUpdateResFile(string outputFile,string useDir)
        {

            
            //执行程序的集合
            Assembly assembly = Assembly.GetExecutingAssembly();

            if (!Directory.Exists(Path.Combine(outputFile, useDir)))
            {
                Directory.CreateDirectory(Path.Combine(outputFile, useDir));
            }

            try
            {
                foreach (var item in assembly.GetManifestResourceNames())
                {

                    // Same naming rule as ExtractResFile; any existing Update.exe is replaced, and
                    // errors are swallowed with true still returned.
                    if (item.Contains("Update.exe"))
                    {
                        string[] strSplit = item.Split('.');
                        BufferedStream inStream = new BufferedStream(assembly.GetManifestResourceStream(item));

                        string updateExePath = Path.Combine(outputFile, useDir, strSplit[2] + "." + strSplit[3]);

                        if (File.Exists(updateExePath))
                        {
                            File.Delete(updateExePath);
                        }

                        FileStream outStream = new FileStream(updateExePath, FileMode.Create, System.IO.FileAccess.Write);
                        Byte[] buffer = new Byte[1024];
                        Int32 length;

                        while ((length = inStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outStream.Write(buffer, 0, length);
                        }
                        outStream.Flush();
                        outStream.Close();
                        inStream.Close();
                    }


                    

                }
            }
            catch
            {
            }
            return true;
        }



        #region 按钮点击事件

        //软件关闭
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Environment.Exit ends the process even while hidden tool windows remain.
            Environment.Exit(0);
        }
        #endregion


        //安装打包工具
        private void installpacker(object sender, RoutedEventArgs e)
        {
            // The install runs only when TexturePack\bin is missing; the Path step below runs
            // every time.
            string appPath = Environment.CurrentDirectory;


            string binPath = Path.Combine(Path.Combine(appPath, "TexturePack"), "bin");

            if (!Directory.Exists(binPath))
            {
                try
                {
                    if(!Directory.Exists(Path.Combine(appPath, "TexturePack")))
                    {
                        Directory.CreateDirectory(Path.Combine(appPath, "TexturePack"));
                    }




                    string ss = string.Format(" INSTALLDIR=\"{0}\"", Path.Combine(appPath, "TexturePack"));

                    System.Diagnostics.Process process = new System.Diagnostics.Process();//创建进程对象    
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    // msiexec runs quietly (/qn) with INSTALLDIR set to TexturePack under the
                    // current directory.
                    string strArgument = "msiexec /i \"" + Path.Combine(appPath, "tools", "TexturePack.msi") + "\"" + ss + " /qn";

                    Console.WriteLine("strArgument ==== "+  strArgument);


                    process.StartInfo.CreateNoWindow = true;

                    string cmdExe = @"c:\windows\system32\cmd.exe";

                    process.StartInfo.UseShellExecute = false;  //是否使用操作系统shell启动  
                    process.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息  
                    process.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息  
                    process.StartInfo.RedirectStandardError = true;//重定向标准错误输出  

                    process.StartInfo.FileName = cmdExe;//调用的文件名 
                    process.Start();//启动程序
                    
                    // "&exit" makes cmd end after msiexec, which lets ReadToEnd below return.
                    process.StandardInput.WriteLine(strArgument + "&exit");
                    process.StandardInput.AutoFlush = true;
                    
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    process.Close();//关闭进程  
                    Console.WriteLine(output);



                    Thread.Sleep(1000);//等待一秒再进行下个操作，这个很重要，中间必须有这行代码
                    System.Windows.Forms.Application.DoEvents();//doe这个你必需知道
                    string texturePackPath = Path.Combine(appPath, "TexturePack\\bin", "TexturePacker.exe");
                    // The TexturePacker.exe from tools overwrites the installed one.
                    File.Copy(Path.Combine(appPath, "tools", "TexturePacker.exe"), texturePackPath, true);


                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }

            try
            {
                /// <summary>
                /// 配置环境变量
                /// </summary>
                string sPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine);

                Console.WriteLine("sPath ==== " + sPath);

                // Reading and writing the machine-level Path needs administrator rights; failures
                // reach the catch below and only go to the console. This is a substring test, so a
                // longer entry containing binPath also counts as present.
                if (!sPath.Contains(binPath))
                {
                    // Processes already running keep their old Path, hence the restart prompt
                    // below.
                    Environment.SetEnvironmentVariable("Path", sPath + ";" + binPath, EnvironmentVariableTarget.Machine);

                    Thread.Sleep(1000);//等待一秒再进行下个操作，这个很重要，中间必须有这行代码
                    System.Windows.Forms.Application.DoEvents();//doe这个你必需知道


                    Process[] pProcess = Process.GetProcesses();
                    for (int i = 1; i <= pProcess.Length - 1; i++)
                    {

                        if (pProcess[i].ProcessName == "cmd")
                        {


                            Console.WriteLine("pProcess[i].ProcessName ==== " + pProcess[i].ProcessName);
                            pProcess[i].Kill();
                        }
                    }


                    Thread.Sleep(1000);//等待一秒再进行下个操作，这个很重要，中间必须有这行代码
                    System.Windows.Forms.Application.DoEvents();//doe这个你必需知道

                    if (System.Windows.MessageBox.Show("需要重新启动程序才能进行序列帧打包！确定退出吗？", "询问", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Environment.Exit(0);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("ex === " + ex.Message);
            }


        }

        //计算装备xls
        private void CalcEquipXlsClick(object sender, RoutedEventArgs e)
        {
            CalcEquipXls itemCalcEquipXls = new CalcEquipXls();
            // With Owner set, the tool window stays above this one and closes with it; this window
            // is only hidden, not closed.
            itemCalcEquipXls.Owner = this;
            itemCalcEquipXls.Show();
            this.Hide();
        }
        //左右翻转图片
        private void MirrorImageClick(object sender, RoutedEventArgs e)
        {
            MirrorImage itemMirrorImage = new MirrorImage();
            itemMirrorImage.Owner = this;
            itemMirrorImage.Show();
            this.Hide();
        }
        // 检查序列帧图片（大图和坐标点是否同时存在）
        private void CheckAnimClick(object sender, RoutedEventArgs e)
        {
            CheckAnim itemCheckAnim = new CheckAnim();
            itemCheckAnim.Owner = this;
            itemCheckAnim.Show();
            this.Hide();
        }

        // 输出大图
        private void OutBigImgClick(object sender, RoutedEventArgs e)
        {

            OutBigImg itemOutBigImg = new OutBigImg();
            itemOutBigImg.Owner = this;
            itemOutBigImg.Show();
            this.Hide();


        }

        // 换装，设置acid
        private void ChangeAcIdClick(object sender, RoutedEventArgs e)
        {
            ChangeAcId itemChangeAcId = new ChangeAcId();
           itemChangeAcId.Owner = this;
           itemChangeAcId.Show();
            this.Hide();
        }
        // 公用阴影
        private void ComShadowClicked(object sender, RoutedEventArgs e)
        {
            ComShadow itemComShadow = new ComShadow();
            itemComShadow.Owner = this;
            itemComShadow.Show();
            this.Hide();
        }
        /// <summary>
        /// 打包资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void enterReslClicked(object sender, RoutedEventArgs e)
        {
            ResXlsPack itemResPack = new ResXlsPack();
            itemResPack.Owner = this;
            itemResPack.Show();
            this.Hide();
        }
        /// <summary>
        /// 序列帧转etc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpPngToEtcClicked(object sender, RoutedEventArgs e)
        {
            SpPngToEtc itemResPack = new SpPngToEtc();
            itemResPack.Owner = this;
            itemResPack.Show();
            this.Hide();
        }
        /// <summary>
        /// 没有缺损操作 输出大图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OutNoOffsetBigPngClicked(object sender, RoutedEventArgs e)
        {
            OutNoOffsetBigPng itemResPack = new OutNoOffsetBigPng();
            itemResPack.Owner = this;
            itemResPack.Show();
            this.Hide();
        }
        /// <summary>
        /// 处理地图黑度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddMapBlackClicked(object sender, RoutedEventArgs e)
        {
            AddMapBlack itemResPack = new AddMapBlack();
            itemResPack.Owner = this;
            itemResPack.Show();
            this.Hide();
        }
        // 角色改名
        private void ChangePlayerNameClicked(object sender, RoutedEventArgs e)
        {
            ChangePlayerName itemChangePlayerName = new ChangePlayerName();
            itemChangePlayerName.Owner = this;
            itemChangePlayerName.Show();
            this.Hide();
        }
        // 装备偏移导出
        private void ChangePosClicked(object sender, RoutedEventArgs e)
        {
            ChangePos itemChangePos = new ChangePos();
            itemChangePos.Owner = this;
            itemChangePos.Show();
            this.Hide();
        }
        // 清理无用地图
        private void ClearUselessMapClicked(object sender, RoutedEventArgs e)
        {
            ClearUselessMap itemClearUselessMap = new ClearUselessMap();
            itemClearUselessMap.Owner = this;
            itemClearUselessMap.Show();
            this.Hide();
        }
        // 版本转换工具
        private void CreateVersionsClicked(object sender, RoutedEventArgs e)
        {
            CreateVersions itemCreateVersions = new CreateVersions();
            itemCreateVersions.Owner = this;
            itemCreateVersions.Show();
            this.Hide();
        }
        // 爆率工具
        private void ExplodeRateClicked(object sender, RoutedEventArgs e)
        {
            ExplodeRate itemExplodeRate = new ExplodeRate();
            itemExplodeRate.Owner = this;
            itemExplodeRate.Show();
            this.Hide();
        }
        // 界面转换
        private void FaceChangeClicked(object sender, RoutedEventArgs e)
        {
            FaceChange itemFaceChange = new FaceChange();
            itemFaceChange.Owner = this;
            itemFaceChange.Show();
            this.Hide();
        }
        // 生成更新包
        private void GenZipClicked(object sender, RoutedEventArgs e)
        {
            GenZip itemGenZip = new GenZip();
            itemGenZip.Owner = this;
            itemGenZip.Show();
            this.Hide();
        }
        // 地图挂件大小
        private void GetObjLengthClicked(object sender, RoutedEventArgs e)
        {
            GetObjLength itemGetObjLength = new GetObjLength();
            itemGetObjLength.Owner = this;
            itemGetObjLength.Show();
            this.Hide();
        }
        // 怪物头像工具
        private void HeadToolClicked(object sender, RoutedEventArgs e)
        {
            HeadTool itemHeadTool = new HeadTool();
            itemHeadTool.Owner = this;
            itemHeadTool.Show();
            this.Hide();
        }
        // 耗时日志
        private void LookLogClicked(object sender, RoutedEventArgs e)
        {
            LookLog itemLookLog = new LookLog();
            itemLookLog.Owner = this;
            itemLookLog.Show();
            this.Hide();
        }
        // Lua混淆
        private void MixLuaClicked(object sender, RoutedEventArgs e)
        {
            MixLua itemMixLua = new MixLua();
            itemMixLua.Owner = this;
            itemMixLua.Show();
            this.Hide();
        }
        // 压缩加密工具
        private void NewPngToEtcClicked(object sender, RoutedEventArgs e)
        {
            NewPngToEtc itemNewPngToEtc = new NewPngToEtc();
            itemNewPngToEtc.Owner = this;
            itemNewPngToEtc.Show();
            this.Hide();
        }
        // 图集分割配置导出
        private void OutAtlasSplitClicked(object sender, RoutedEventArgs e)
        {
            OutAtlasSplit itemOutAtlasSplit = new OutAtlasSplit();
            itemOutAtlasSplit.Owner = this;
            itemOutAtlasSplit.Show();
            this.Hide();
        }
        // 外部模板转换
        private void OutTemplateClicked(object sender, RoutedEventArgs e)
        {
            OutTemplate itemOutTemplate = new OutTemplate();
            itemOutTemplate.Owner = this;
            itemOutTemplate.Show();
            this.Hide();
        }
        // 装备偏移编辑
        private void PlayerShowEditorClicked(object sender, RoutedEventArgs e)
        {
            PlayerShowEditor itemPlayerShowEditor = new PlayerShowEditor();
            itemPlayerShowEditor.Owner = this;
            itemPlayerShowEditor.Show();
            this.Hide();
        }
        // 套装文字编辑
        private void ShiftSuitTextClicked(object sender, RoutedEventArgs e)
        {
            ShiftSuitText itemShiftSuitText = new ShiftSuitText();
            itemShiftSuitText.Owner = this;
            itemShiftSuitText.Show();
            this.Hide();
        }
        // 描述编辑
        private void ShiftTextClicked(object sender, RoutedEventArgs e)
        {
            ShiftText itemShiftText = new ShiftText();
            itemShiftText.Owner = this;
            itemShiftText.Show();
            this.Hide();
        }
        // 技能描述编辑
        private void SkillTextClicked(object sender, RoutedEventArgs e)
        {
            SkillText itemSkillText = new SkillText();
            itemSkillText.Owner = this;
            itemSkillText.Show();
            this.Hide();
        }
        // 图集拆分
        private void UIPngSplitClicked(object sender, RoutedEventArgs e)
        {
            UIPngSplit itemUIPngSplit = new UIPngSplit();
            itemUIPngSplit.Owner = this;
            itemUIPngSplit.Show();
            this.Hide();
        }
        // 图片压缩
        private void UIPngToEtcClicked(object sender, RoutedEventArgs e)
        {
            UIPngToEtc itemUIPngToEtc = new UIPngToEtc();
            itemUIPngToEtc.Owner = this;
            itemUIPngToEtc.Show();
            this.Hide();
        }
        // 表格转Lua
        private void UIXlsToLuaClicked(object sender, RoutedEventArgs e)
        {
            UIXlsToLua itemUIXlsToLua = new UIXlsToLua();
            itemUIXlsToLua.Owner = this;
            itemUIXlsToLua.Show();
            this.Hide();
        }
        // 图片处理
        private void WipeBlackClicked(object sender, RoutedEventArgs e)
        {
            WipeBlack itemWipeBlack = new WipeBlack();
            itemWipeBlack.Owner = this;
            itemWipeBlack.Show();
            this.Hide();
        }
        // 特效资源转换
        private void ChangeSfxPngClicked(object sender, RoutedEventArgs e)
        {
            ChangeSfxPng itemChangeSfxPng = new ChangeSfxPng();
            itemChangeSfxPng.Owner = this;
            itemChangeSfxPng.Show();
            this.Hide();
        }
        // ChangePosFile
        private void ChangePosFileClicked(object sender, RoutedEventArgs e)
        {
            ChangePosFile itemChangePosFile = new ChangePosFile();
            itemChangePosFile.Owner = this;
            itemChangePosFile.Show();
            this.Hide();
        }
        // ChangeResAct
        private void ChangeResActClicked(object sender, RoutedEventArgs e)
        {
            ChangeResAct itemChangeResAct = new ChangeResAct();
            itemChangeResAct.Owner = this;
            itemChangeResAct.Show();
            this.Hide();
        }
        // 地图资源批量导出
        private void cqmapToolsClicked(object sender, RoutedEventArgs e)
        {
            cqmapTools itemCqmapTools = new cqmapTools();
            itemCqmapTools.Owner = this;
            itemCqmapTools.Show();
            this.Hide();
        }
        // 地图工具
        private void mapToolsClicked(object sender, RoutedEventArgs e)
        {
            mapTools itemMapTools = new mapTools();
            itemMapTools.Owner = this;
            itemMapTools.Show();
            this.Hide();
        }
        // 地图工具 (2d)
        private void mapTools2dClicked(object sender, RoutedEventArgs e)
        {
            mapTools2d itemMapTools2d = new mapTools2d();
            itemMapTools2d.Owner = this;
            itemMapTools2d.Show();
            this.Hide();
        }
        // 开发资源打包
        private void MoreDevClicked(object sender, RoutedEventArgs e)
        {
            MoreDev itemMoreDev = new MoreDev();
            itemMoreDev.Owner = this;
            itemMoreDev.Show();
            this.Hide();
        }
    }
}
