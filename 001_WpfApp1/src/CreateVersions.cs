/*
 * A WPF window that holds one server root folder and runs conversion tools against folders derived
 * from it. Each tool's returned string is shown in a message box. The constructor restores the
 * last root that Util saved under FolderName, and falls back to probing drives when nothing was
 * saved. TextChange is the only place _mirPath and _txtPath are set, and it saves the root back
 * through Util. Tool handlers therefore use whatever paths the most recent TextChange produced,
 * and null before it has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WpfApp1.Ui;

namespace WpfApp1
{
    /// <summary>
    /// CreateVersions.xaml 的交互逻辑
    /// </summary>
    public partial class CreateVersions : Window
    {
        /// <summary>
        /// Envir folder under the root; most tools receive this path.
        /// </summary>
        string _txtPath;
        /// <summary>
        /// Mir200 folder under the root; the level, conceal, map-cleanup and official-map tools
        /// receive this path instead.
        /// </summary>
        string _mirPath;
        /// <summary>
        /// Key under which Util stores and restores the root path, together with "input" and
        /// "generalMirserver".
        /// </summary>
        readonly string FolderName = "CreateVersions";

        public CreateVersions()
        {
            InitializeComponent();
            AddToolTip();
            this.Title += Util.GetWebsiteStr();
            textBox1.Text = Util.GetFolderPath(FolderName, "input", "generalMirserver", "");
            // An empty saved value means nothing was stored, so the drive probe supplies a
            // default, which may itself be empty.
            if (textBox1.Text.Length == 0) {
                textBox1.Text = this.GetMirTxt();
            }
        }

        private void AddToolTip()
        {
            this.setMapinfo.ToolTip = "MapInfo.txt 坐标导出cfg_mapinfo.xls";
            this.changeColor.ToolTip = "修改颜色结构和颜色编号\r\n{FCOLOR/数字}***{FCOLOR/12} --->{***/FCOLOR=数字}";
            this.changeExplode.ToolTip = "TXT爆率转换成cfg_monitems.xls";
            this.btnSafePos.ToolTip = "StartPoint回城点坐标\r\nSafeZone安全区坐标\r\n把以上2个文件放到Envir目录\r\n自动导出到DATA下cfg_startpoint.xls";
            this.btnMonGen.ToolTip = "使用此工具自动转换成cfg_mongen.xls";
            this.btnNpc.ToolTip = "Envir目录下MerChant.txt转换成cfg_npclist.xls";
            this.btnMapToLower.ToolTip = "一键把MAP目录下面文件名改成小写";
            this.btnClearMap.ToolTip = "一键清理MapInfo.txt文件中没有的MAP文件";
        }

        private void Helpclick(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://video-help.example:9999/shipin/bbzhjs.mp4");
        }

        private void Windows_close(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Shows the main window kept in Util again if one is set; the close is never cancelled
            // here.
            if (Util.mainScene != null) Util.mainScene.Show(); 
        }

        /// <summary>
        /// Tracks whether the explanation panel is shown, so each mouse press flips it.
        /// </summary>
        bool explainState = false;
        private void MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (explainState)
            {
                // Hidden rather than Collapsed, so the panel keeps its layout space while
                // invisible.
                explan.Visibility = Visibility.Hidden;
                explainState = false;
            }
            else
            {
                explan.Visibility = Visibility.Visible;
                explainState = true;
            }
        }

        /// <summary>
        /// 获取服务端路径
        /// </summary>
        private void BtnOpenFileClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "请选择文件夹",
                ShowNewFolderButton = true
            };
            // The root is replaced only on OK; the new text then goes through TextChange, which
            // derives the paths again.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.textBox1.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// 获取服务端路径
        /// </summary>
        private void TextChange(object sender, TextChangedEventArgs e)
        {
            // Runs on every edit, keystrokes included. For example, "D:\MirServer" gives _mirPath
            // "D:\MirServer\Mir200" and _txtPath "D:\MirServer\Mir200\Envir". Empty text gives the
            // relative paths "Mir200" and "Mir200\Envir".
            this._mirPath = Path.Combine(textBox1.Text, "Mir200");
            this._txtPath = Path.Combine(textBox1.Text, @"Mir200\Envir");
            // Saves each intermediate value, so the last text typed is what the constructor
            // restores next time.
            Util.SaveFolderPath(FolderName, "input", textBox1.Text, "generalMirserver");
        }

        /// <summary>
        /// 获取服务端路径
        /// </summary>
        private string GetMirTxt()
        {
            List<string> pathList = new List<string>
            {
                "C:\\",
                "D:\\",
                "E:\\",
                "F:\\",
                "G:\\"
            };
            // Drives are checked in list order and the first existing MirServer folder wins. If
            // both D: and E: have one, "D:\MirServer" is returned; if none exists, the result is
            // String.Empty.
            foreach (var item in pathList)
            {
                String path = Path.Combine(item, "MirServer");
                if (Directory.Exists(path))
                {
                    return path;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// 商城规则
        /// </summary>
        private void EnterShopClick(object sender, RoutedEventArgs e)
        {
            SetShop widows = new SetShop();
            // The shop tool reads from the Envir path and returns a text summary, which becomes
            // the message body.
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_txtPath), "结果");
        }

        /// <summary>
        ///  安全区坐标
        /// </summary>
        private void EnterSafePosClick(object sender, RoutedEventArgs e)
        {
            SetSafePos widows = new SetSafePos();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_txtPath), "结果");
        }

        /// <summary>
        ///  物品备注
        /// </summary>
        private void EnterRemarkClicked(object sender, RoutedEventArgs e)
        {
            SetRemark widows = new SetRemark();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_txtPath), "结果");
        }

        /// <summary>
        ///  套装属性
        /// </summary>
        private void EnterSuitClicked(object sender, RoutedEventArgs e)
        {
            SetSuit widows = new SetSuit();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_txtPath), "结果");
        }

        /// <summary>
        /// NPC列表
        /// </summary>
        private void EnterNpcClicked(object sender, RoutedEventArgs e)
        {
            SetNpc widows = new SetNpc();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_txtPath), "结果");
        }

        /// <summary>
        ///  物品规则
        /// </summary>
        private void EnterGoodsClicked(object sender, RoutedEventArgs e)
        {
            SetGoods widows = new SetGoods();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_txtPath), "结果");
        }

        /// <summary>
        ///  等级说明
        /// </summary>
        private void EnterLevelClicked(object sender, RoutedEventArgs e)
        {
            SetLevel widows = new SetLevel();
            // Level and the tools that follow it take the Mir200 root rather than Envir.
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_mirPath), "结果");
        }

        /// <summary>
        ///  隐藏脚本
        /// </summary>
        private void EnterConcealClicked(object sender, RoutedEventArgs e)
        {
            SetConceal widows = new SetConceal();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_mirPath), "结果");
        }

        private void ClearMapClicked(object sender, RoutedEventArgs e)
        {
            ClearMap widows = new ClearMap();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_mirPath), "结果");
        }

        private void SetOfficialMapClicked(object sender, RoutedEventArgs e)
        {
            SetOfficialMap widows = new SetOfficialMap();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_mirPath), "结果");
        }

        private void EnterRunAllClicked(object sender, RoutedEventArgs e)
        {
            // Runs eight tools in a fixed order, each on a new instance. Every result becomes a
            // labelled line, and all lines appear in one message. Map lowercasing, monster
            // generation, new remarks, map info, colour, drop-rate, map cleanup and official-map
            // tools are not part of this batch.
            string result = "";
            // There is no try block around the steps, so an exception from any tool ends the batch
            // before the summary box is shown.
            result += "商城      " + new SetShop().executeXml(this._txtPath) + "\n";
            result += "安全区    " + new SetSafePos().executeXml(this._txtPath) + "\n";
            result += "添加备注  " + new SetRemark().executeXml(this._txtPath) + "\n";
            result += "套装属性  " + new SetSuit().executeXml(this._txtPath) + "\n";
            result += "NPC       " + new SetNpc().executeXml(this._txtPath) + "\n";
            result += "物品规则  " + new SetGoods().executeXml(this._txtPath) + "\n";
            // The last two steps use _mirPath, matching their single-tool handlers.
            result += "等级说明  " + new SetLevel().executeXml(_mirPath) + "\n";
            result += "隐藏脚本  " + new SetConceal().executeXml(_mirPath) + "\n";
            System.Windows.Forms.MessageBox.Show(result, "结果");
        }

        /// <summary>
        ///  一键转换MAP地图
        /// </summary>
        private void EnterMapToLowerClicked(object sender, RoutedEventArgs e)
        {
            // Built directly from the text box rather than from _mirPath, but it resolves to the
            // same Mir200\Map folder under the root.
            string MapPath = Path.Combine(textBox1.Text, @"Mir200\Map");
            SetMapToLower obj = new SetMapToLower();
            // This tool takes two paths, the Envir folder and the Map folder.
            System.Windows.Forms.MessageBox.Show(obj.executeXml(this._txtPath, MapPath), "结果");
        }

        /// <summary>
        ///  一键转MonsterGen
        /// </summary>
        private void EnterMonGenClicked(object sender, RoutedEventArgs e)
        {
            SetMonGen widows = new SetMonGen();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_txtPath), "结果");
        }

        /// <summary>
        ///  新物品备注
        /// </summary>
        private void EnteSetNewRemarkClicked(object sender, RoutedEventArgs e)
        {
            SetNewRemark widows = new SetNewRemark();
            System.Windows.Forms.MessageBox.Show(widows.executeXml(_txtPath), "结果");
        }

        /// <summary>
        ///  MapInfo.txt 坐标导出cfg_mapinfo.xls
        /// </summary>
        private void SetMapinfoClick(object sender, RoutedEventArgs e)
        {
            SetMapinfo widows = new SetMapinfo();
            // Map info receives the raw root text, not a derived path, so it resolves its own
            // subfolders.
            System.Windows.Forms.MessageBox.Show(widows.Execute(this.textBox1.Text), "结果");
        }

        /// <summary>
        ///修改颜色结构和颜色编号
        ///{FCOLOR/数字}***{FCOLOR/12} 
        ///--->
        ///{***/FCOLOR=数字}
        /// </summary>
        private void ChangeColorClick(object sender, RoutedEventArgs e)
        {
            ChangeColor widows = new ChangeColor();
            // The colour tool also receives the raw root text.
            System.Windows.Forms.MessageBox.Show(widows.Execute(this.textBox1.Text), "结果");
        }
        /// <summary>
        ///TXT爆率转换成cfg_monitems.xls
        /// </summary>
        private void ChangeExplodeClick(object sender, RoutedEventArgs e)
        {
            ChangeExplode widows = new ChangeExplode();
            // The drop-rate conversion takes the Envir path, like most tools.
            System.Windows.Forms.MessageBox.Show(widows.Execute(this._txtPath), "结果");
        }
    }
}
