/*
 * Data holders used elsewhere in the program. JsonSaveData and ActionsShowInfo carry saved
 * settings and per-action rows as public properties, and ActionsDicInfo groups a start index, an
 * action name and a count. Three INotifyPropertyChanged classes back list items: their property
 * setters raise change events so WPF bindings refresh. ResPackDir also calls back to its owner
 * whenever its selection is set.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Search;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using Binding = System.Windows.Data.Binding;
using File = System.IO.File;
using Path = System.IO.Path;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using Microsoft.Extensions.Configuration;
using NPOI.SS.UserModel;
using Newtonsoft.Json;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using Ionic.Zip;
using Application = System.Windows.Application;
using IOPath = System.IO.Path; // 将System.IO.Path别名为IOPath
using System.Windows.Documents;
using ICSharpCode.SharpZipLib.Zip;

namespace WpfApp1
{
    public class JsonSaveData
    {
        public int gender_support { get; set; }
        public string start_img { get; set; }
        /// <summary>
        /// List of action rows, whose fields are all kept as text rather than numbers.
        /// </summary>
        public List<ActionsShowInfo> actions { get; set; }
        public int type_combobox { get; set; }

    }
    public class ActionsShowInfo
    {
        public string start { get; set; }
        public string frame { get; set; }
        public string skip { get; set; }
        public string dir { get; set; }
        public string output { get; set; }

    }
    /// <summary>
    /// Unlike the bound classes below, this uses public fields set once in the constructor and
    /// raises no change events.
    /// </summary>
    public class ActionsDicInfo
    {
        public int start;
        public string act;
        public int count;
        public ActionsDicInfo(int _start, string _act, int _count) { start = _start; act = _act; count = _count; }
    }

    /// <summary>
    /// Directory entry for a selectable list. Its displayed text starts as the last segment of the
    /// path.
    /// </summary>
    class ResPackDir : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string name;
        public string path;
        private bool isSel;
        /// <summary>
        /// Owner callback invoked with the path and the new selection on every IsSel assignment. It
        /// may be null.
        /// </summary>
        public DelRushDirLs DirIsClickFunc;
        public ResPackDir(string _path, DelRushDirLs _DirIsClickFunc) { path = _path; name = Path.GetFileName(path); DirIsClickFunc = _DirIsClickFunc; }
        /// <summary>
        /// The callback runs before PropertyChanged, so the owner sees the new state before the UI
        /// is notified. It also runs on every set, even when the value is unchanged.
        /// </summary>
        public bool IsSel
        {
            get { return isSel; }
            set
            {
                isSel = value;
                if (DirIsClickFunc != null)
                {
                    DirIsClickFunc.Invoke(path, isSel);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSel"));
            }
        }
        /// <summary>
        /// ShowStr changes only the displayed name; path keeps its constructed value.
        /// </summary>
        public string ShowStr
        {
            get { return name; }
            set { name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowStr")); }
        }

    }
    /// <summary>
    /// Bound entry with a name, a path and an id shown in the UI. The constructor does not set id,
    /// so IdStr is null until it is assigned.
    /// </summary>
    class IdPackDir : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string name;
        public string path;

        private string id;
        /// <summary>
        /// start and count are plain fields, so changing them raises no notification.
        /// </summary>
        public int start;
        public int count;
        public IdPackDir(string _name, string _path, int _start, int _count) { name = _name; path = _path; start = _start; count = _count; }
        public string NameStr
        {
            get { return name; }
            set
            {
                name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NameStr"));
            }
        }
        public string IdStr
        {
            get { return id; }
            set
            {
                id = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IdStr"));
            }
        }

    }

    /// <summary>
    /// Editable action row. Every backing field starts as an empty string, so bound text boxes show
    /// blank rather than null.
    /// </summary>
    class SplitActInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string dir = "";
        private string frame = "";
        private string output = "";
        private string skip = "";
        private string start = "";
        public SplitActInfo()
        {

        }
        public string Start
        {
            get { return start; }
            set
            {
                start = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Start"));
            }
        }
        public string Frame
        {
            get { return frame; }
            set
            {
                frame = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Frame"));
            }
        }
        public string Skip
        {
            get { return skip; }
            set
            {
                skip = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Skip"));
            }
        }
        public string Output
        {
            get { return output; }
            set
            {
                output = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Output"));
            }
        }
        public string Dir
        {
            get { return dir; }
            set
            {
                dir = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Dir"));
            }
        }

    }
}
