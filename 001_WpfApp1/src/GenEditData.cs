/*
 * Backs a WPF view of the files and folders below a root folder (devPath). EditShowInfo wraps one
 * entry and exposes two checkbox states: whether it is updated, and whether it goes into the first
 * package. GenListInfo and ObjJsonData are simple bindable or data holders. Every EditShowInfo
 * reads and writes four path-keyed dictionaries passed in by the caller, one per kind (folder or
 * file) and per state, so rows built on the same dictionaries share each other's choices. Setting
 * IsUpdate or IsResPak writes the new value for the entry and, for a folder, for its descendants.
 * It then walks up the ancestors, recomputing each as true, false or null (partly checked) from
 * its direct children, and stops below devPath; that walk updates only the dictionaries, not other
 * rows' properties.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp1
{
    /// <summary>
    /// Bindable pair of a display name and a selection flag; each setter raises PropertyChanged
    /// with the property's own name, while the constructor fills the fields directly and raises
    /// nothing.
    /// </summary>
    internal class GenListInfo : INotifyPropertyChanged
    {
        private string cbname;
        private bool isSel;

        public string cbName 
        { 
            get 
            { 
                return cbname; 
            } 
            set 
            { 
                cbname = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("cbName")); 
            } 
        }
        public bool IsSel 
        { 
            get 
            { 
                return isSel; 
            } 
            set 
            { 
                isSel = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSel")); 
            } 
        }

        public GenListInfo(string _cbname, bool _isSel)
        {
            this.cbname = _cbname;
            this.isSel = _isSel;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }


    /// <summary>
    /// One row for a file or folder whose state lives both in its own fields, for binding, and in
    /// the shared dictionaries, which the constructor reads to seed the fields and the setters
    /// write back.
    /// </summary>
    internal class EditShowInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Path-keyed states for the update choice (dirConfig, fileConfig) and the first-package
        /// choice (resDirConfig, resFileConfig): true is checked, false unchecked, null partly
        /// checked. The constructor stores the caller's instances by reference, so every write here
        /// is visible to the caller and to other rows sharing them.
        /// </summary>
        private Dictionary<string, bool?> dirConfig;
        private Dictionary<string, bool?> fileConfig;
        private Dictionary<string, bool?> resDirConfig;
        private Dictionary<string, bool?> resFileConfig;

        /// <summary>
        /// 这仅仅是显示的字符, 不是 path
        /// </summary>
        private string name;
        private string endStr;

        /// <summary>
        /// Full path of the entry; it is the key into all four dictionaries and the root of the
        /// recursive writes.
        /// </summary>
        public string path;

        /// <summary>
        /// Writing this field directly skips CalcUpdata and PropertyChanged; the IsUpdate property
        /// does both.
        /// </summary>
        public bool? isUpdate = false;

        /// <summary>
        /// Likewise, writing this field directly skips the dictionary writes, the ancestor walk and
        /// the change event done by the IsResPak setter.
        /// </summary>
        public bool? isResPak = false;

        public string time;

        public string devPath;

        /// <summary>
        /// Chooses between the folder and file dictionaries, the icon shown, and whether changes
        /// recurse into descendants.
        /// </summary>
        public bool isDir;

        /// <summary>
        /// False only for entries inside the fixed development folders; the constructor sets it
        /// once.
        /// </summary>
        public bool isEnabel;

        /// <summary>
        /// iconHide1 is made visible for folders and iconHide2 for files; the constructor always
        /// sets both.
        /// </summary>
        public Visibility iconHide1;

        public Visibility iconHide2 = Visibility.Hidden;

        /// <summary>
        /// Seeds the row from the file system and the dictionaries. A missing key gives isUpdate
        /// true and isResPak false. An entry under a fixed development folder is forced into the
        /// package and disabled before the resource dictionaries are consulted. For example,
        /// devPath\res\a.png gets isResPak true and isEnabel false whatever resFileConfig holds,
        /// while devPath\other\b.png takes its value from resFileConfig, or false if absent.
        /// </summary>
        public EditShowInfo(Dictionary<string, bool?> _dirConfig, Dictionary<string, bool?> _fileConfig, Dictionary<string, bool?> _resDirConfig, Dictionary<string, bool?> _resFileConfig, string _name, string _endStr, string _path, bool _isDir, string _devPath)
        {
            // The shown text always gets a leading underscore here; the ShowStr setter stores its
            // value without adding one.
            name = "_" + _name;
            endStr = _endStr;
            path = _path;
            isDir = _isDir;
            this.dirConfig = _dirConfig;
            this.fileConfig = _fileConfig;
            this.resDirConfig = _resDirConfig;
            this.resFileConfig = _resFileConfig;
            devPath = _devPath;

            isResPak = false;
            isEnabel = true;

            // Folder names below devPath whose contents always belong to the first package.
            List<string> devlopPath = new List<string>();
            devlopPath.Add("data_config");
            devlopPath.Add("fonts");
            devlopPath.Add("GUIExport");
            devlopPath.Add("GUILayout");
            devlopPath.Add("res");
            devlopPath.Add("scripts");
            devlopPath.Add("shader");

            foreach (string ds in devlopPath)
            {
                // Path.Combine inserts the separator between devPath and the name; the comparison
                // that follows is ordinal and case-sensitive, so it only matches when path and
                // devPath are spelled the same way.
                string _dpath = Path.Combine(devPath, ds);
                // This matches devPath joined with each name and every entry below these folders.
                // Such entries are always in the first package, cannot be toggled, and never read
                // the resource maps.
                if (path == _dpath || path.StartsWith(_dpath + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    isResPak = true;
                    isEnabel = false;
                    break;
                }
            }

            // LastWriteTime.ToString formats with the current culture's default date and time
            // pattern.
            if (isDir)
            {
                iconHide1 = Visibility.Visible;
                iconHide2 = Visibility.Hidden;
                DirectoryInfo d = new DirectoryInfo(path);
                time = d.LastWriteTime.ToString();
            }
            else
            {
                iconHide1 = Visibility.Hidden;
                iconHide2 = Visibility.Visible;
                FileInfo d = new FileInfo(path);
                time = d.LastWriteTime.ToString();
            }

            // The update state is read for every row, but the resource maps are read only for
            // enabled rows, so disabled rows keep isResPak true from the loop above.
            if (isDir)
            {
                if (dirConfig.TryGetValue(path, out bool? _bool1))
                {
                    isUpdate = _bool1;
                }
                else
                {
                    isUpdate = true;
                }

                if (isEnabel)
                {
                    if (resDirConfig.TryGetValue(path, out bool? _bool2))
                    {
                        isResPak = _bool2;
                    }
                    else
                    {
                        isResPak = false;
                    }
                }
            }
            else
            {
                if (fileConfig.TryGetValue(path, out bool? _bool1))
                {
                    isUpdate = _bool1;
                }
                else
                {
                    isUpdate = true;
                }

                if (isEnabel)
                {
                    if (resFileConfig.TryGetValue(path, out bool? _bool2))
                    {
                        isResPak = _bool2;
                    }
                    else
                    {
                        isResPak = false;
                    }
                }
            }
        }

        public string ShowStr
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowStr"));
            }
        }

        public string EndStr
        {
            get
            {
                return endStr;
            }
            set
            {
                endStr = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EndStr"));
            }
        }

        /// <summary>
        /// The shared dictionaries are rewritten before the change event fires, so handlers that
        /// read them see the new state.
        /// </summary>
        public bool? IsUpdate
        {
            get
            {
                return isUpdate;
            }
            set
            {
                isUpdate = value;
                CalcUpdata();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsUpdate"));
            }
        }

        /// <summary>
        /// 选择
        /// </summary>
        /// <param name="cpath"></param>
        /// <param name="useDirConfig"></param>
        private void CheckParent(string cpath, Dictionary<string, bool?> useDirConfig, int selType)
        {
            // Recomputes each ancestor from its direct children and stores the result in
            // useDirConfig, one level per recursive call; selType 1 uses GetIsSel and any other
            // value uses GetIsRes. Those read dirConfig and resDirConfig respectively, whatever
            // map is passed, so callers pass the matching pair. The walk stops at devPath itself,
            // which is never written, at a path with no parent, or at a folder that no longer
            // exists.
            string parendDir = Path.GetDirectoryName(cpath);
            if (!String.IsNullOrWhiteSpace(parendDir))
            {
                if (Directory.Exists(parendDir))
                {

                    if (parendDir == this.devPath)
                    {
                        return;
                    }

                    bool? _bool = false;
                    if (selType == 1)
                    {
                        _bool = GetIsSel(parendDir);
                    }
                    else
                    {
                        _bool = GetIsRes(parendDir);

                    }
                    useDirConfig[parendDir] = _bool;
                    // Recursion comes after the write so the next level up counts this parent's
                    // new state.
                    CheckParent(parendDir, useDirConfig, selType);
                }
            }
        }


        /// <summary>
        /// 改变, 递归子级
        /// </summary>
        private void CalcUpdata()
        {
            // Any value other than false, null included, takes the second branch and records true
            // for the entry and its descendants.
            if (isUpdate == false)
            {
                if (isDir)
                {
                    dirConfig[path] = false;
                    // Every descendant folder and file is overwritten, not just direct children,
                    // so partly checked states below are replaced. Paths containing \.svn, \.git,
                    // \.996 or \.vscode are skipped and keep their old values.
                    string[] strs = Directory.GetDirectories(path, "*.*", SearchOption.AllDirectories).Where(s => !(s.Contains("\\.svn") || s.Contains("\\.git") || s.Contains("\\.996") || s.Contains("\\.vscode"))).ToArray<string>();
                    for (int i = 0; i < strs.Length; i++)
                    {
                        dirConfig[strs[i]] = false;
                    }
                    strs = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Where(s => !(s.Contains("\\.svn") || s.Contains("\\.git") || s.Contains("\\.996") || s.Contains("\\.vscode"))).ToArray<string>();
                    for (int i = 0; i < strs.Length; i++)
                    {
                        fileConfig[strs[i]] = false;
                    }
                }
                else
                {
                    fileConfig[path] = false;
                }
            }
            else
            {
                if (isDir)
                {
                    dirConfig[path] = true;
                    string[] strs = Directory.GetDirectories(path, "*.*", SearchOption.AllDirectories).Where(s => !(s.Contains("\\.svn") || s.Contains("\\.git") || s.Contains("\\.996") || s.Contains("\\.vscode"))).ToArray<string>();
                    for (int i = 0; i < strs.Length; i++)
                    {
                        dirConfig[strs[i]] = true;
                    }
                    strs = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Where(s => !(s.Contains("\\.svn") || s.Contains("\\.git") || s.Contains("\\.996") || s.Contains("\\.vscode"))).ToArray<string>();
                    for (int i = 0; i < strs.Length; i++)
                    {
                        fileConfig[strs[i]] = true;
                    }
                }
                else
                {
                    fileConfig[path] = true;
                }
            }


            // Ancestors are recalculated last, after every descendant is written, so their counts
            // see the final child values.
            CheckParent(path, dirConfig, 1);
        }

        /// <summary>
        /// 计算选
        /// </summary>
        /// <param name="parentDir"></param>
        /// <returns>上级状态</returns>
        public bool? GetIsSel(string parentDir)
        {
            // selCount counts children that are false; isNull records whether any child is null.
            int selCount = 0;
            bool isNull = false;
            // The listing here is unfiltered, so a .git or .svn child, which CalcUpdata never
            // writes, counts as checked through the missing-key default.
            string[] childDir = Directory.GetDirectories(parentDir, "*.*", SearchOption.TopDirectoryOnly);

            foreach (string dir in childDir)
            {
                bool? _bool1 = dirConfig.TryGetValue(dir, out bool? _v1) ? _v1 : true;
                if (_bool1 == false)
                {
                    selCount++;
                }

                if (isNull == false)
                {
                    if (_bool1 == null)
                    {
                        isNull = true;
                    }
                }
            }
            string[] childFile = Directory.GetFiles(parentDir, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string file in childFile)
            {
                bool? _bool = fileConfig.TryGetValue(file, out bool? _v2) ? _v2 : true;
                if (_bool == false)
                {
                    selCount++;
                }

                if (isNull == false)
                {
                    if (_bool == null)
                    {
                        isNull = true;
                    }
                }
            }

            // A folder with no children counts as checked.
            if (childDir.Length == 0 && childFile.Length == 0)
            {
                return true;
            }

            // A child missing from its map counts as checked. When no child is false, one partly
            // checked child makes the folder partly checked: selCount becomes -1, which matches
            // neither 0 nor the child count.
            if (selCount == 0 && isNull == true)
            {
                selCount = -1;
            }

            // Example with three children: true, true, true gives 0, so true; false, false, false
            // gives 3, so false; false, true, null gives 1, so null; true, null, true becomes -1
            // above, so null.
            bool? isSel = true;
            if (selCount == 0)
            {
                isSel = true;
            }
            else if (selCount == childDir.Count() + childFile.Count())
            {
                isSel = false;
            }
            else
            {
                isSel = null;/*半选*/
            }
            return isSel;
        }

        public Visibility IconHide1
        {
            get
            {
                return iconHide1;
            }
            set
            {
                iconHide1 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconHide1"));
            }
        }

        public Visibility IconHide2
        {
            get
            {
                return iconHide2;
            }
            set
            {
                iconHide2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconHide2"));
            }
        }

        public bool IsEnabel
        {
            get
            {
                return isEnabel;
            }
            set
            {
                isEnabel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabel"));
            }
        }

        public bool? IsResPak
        {
            get
            {
                return isResPak;
            }
            set
            {
                // The prompt applies only when checking one of these three folders themselves,
                // compared as exact paths, and only while Util.isShowApkRes is false.
                string scenePath = Path.Combine(devPath, "scene");
                string mp3Path = Path.Combine(devPath, "mp3");
                string animPath = Path.Combine(devPath, "anim");

                if (Util.isShowApkRes == false)
                {
                    if (value == true)
                    {
                        if (path == scenePath || path == mp3Path || path == animPath)
                        {
                            // Both answers set the flag, so the question is asked at most once
                            // while the flag stays true; answering No returns before anything
                            // changes, leaving isResPak and the dictionaries as they were and
                            // raising no event.
                            if (MessageBox.Show("选择大量边玩边下资源放入首包中会使包过大, 是否继续!", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                Util.isShowApkRes = true;
                            }
                            else
                            {
                                Util.isShowApkRes = true;
                                return;
                            }
                        }
                    }
                }

                // isResPak keeps a null value, but as in CalcUpdata, null takes the true branch
                // when the dictionaries are written.
                isResPak = value;
                if (isResPak == false)
                {
                    if (isDir)
                    {
                        resDirConfig[path] = false;
                        foreach (string dstr in Directory.GetDirectories(path, "*.*", SearchOption.AllDirectories).Where(s => !(s.Contains("\\.svn") || s.Contains("\\.git") || s.Contains("\\.996") || s.Contains("\\.vscode"))).ToArray<string>())
                        {
                            resDirConfig[dstr] = false;
                        }
                        foreach (string fstr in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Where(s => !(s.Contains("\\.svn") || s.Contains("\\.git") || s.Contains("\\.996") || s.Contains("\\.vscode"))).ToArray<string>())
                        {
                            resFileConfig[fstr] = false;
                        }
                    }
                    else
                    {
                        resFileConfig[path] = false;
                    }
                }
                else
                {
                    if (isDir)
                    {
                        resDirConfig[path] = true;
                        foreach (string dstr in Directory.GetDirectories(path, "*.*", SearchOption.AllDirectories).Where(s => !(s.Contains("\\.svn") || s.Contains("\\.git") || s.Contains("\\.996") || s.Contains("\\.vscode"))).ToArray<string>())
                        {
                            resDirConfig[dstr] = true;
                        }
                        foreach (string fstr in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Where(s => !(s.Contains("\\.svn") || s.Contains("\\.git") || s.Contains("\\.996") || s.Contains("\\.vscode"))).ToArray<string>())
                        {
                            resFileConfig[fstr] = true;
                        }
                    }
                    else
                    {
                        resFileConfig[path] = true;
                    }
                }

                // Ancestors are recomputed through GetIsRes into resDirConfig, mirroring the
                // update walk.
                CheckParent(path, resDirConfig, 2);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsResPak"));
            }
        }

        /// <summary>
        /// Read-only view of path for binding; it raises no change event.
        /// </summary>
        public string PathStr => path;

        public string Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Time"));
            }
        }

        /// <summary>
        /// Same rules as GetIsSel against the resource maps, except that an empty folder gives
        /// false and a child missing from its map counts as false.
        /// </summary>
        public bool? GetIsRes(string parentDir)
        {
            int selCount = 0;
            bool isNull = false;
            string[] childDir = Directory.GetDirectories(parentDir, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string dir in childDir)
            {
                // A child missing from its map counts as false, so a file not yet in resFileConfig
                // pulls its folder toward unchecked.
                bool? _bool1 = resDirConfig.TryGetValue(dir, out bool? _v1) ? _v1 : false;
                if (_bool1 == false)
                {
                    selCount++;
                }

                if (isNull == false)
                {
                    if (_bool1 == null)
                    {
                        isNull = true;
                    }
                }
            }
            string[] childFile = Directory.GetFiles(parentDir, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string file in childFile)
            {
                bool? _bool = resFileConfig.TryGetValue(file, out bool? _v2) ? _v2 : false;
                if (_bool == false)
                {
                    selCount++;
                }

                if (isNull == false)
                {
                    if (_bool == null)
                    {
                        isNull = true;
                    }
                }
            }
            if (childDir.Length == 0 && childFile.Length == 0)
            {
                // An empty folder counts as not in the package, the opposite of GetIsSel.
                return false;
            }
            // Example with two children: both missing from the maps gives selCount 2, equal to the
            // count, so false; one true and one missing gives 1, so null; one true and one null
            // becomes -1, so null.
            if (selCount == 0 && isNull == true)
            {
                selCount = -1;
            }

            bool? isSel = true;
            if (selCount == 0)
            {
                isSel = true;
            }
            else if (selCount == childDir.Count() + childFile.Count())
            {
                isSel = false;
            }
            else
            {
                isSel = null;/*半选*/
            }
            return isSel;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Plain holder with public get and set properties; the only constructor shown takes all four
    /// values.
    /// </summary>
    public class ObjJsonData
    {
        public int maxObj { get; set; }
        public string pngName { get; set; }
        public int x { get; set; }
        public int y { get; set; }

        public ObjJsonData(int _maxObj, string _pngName, int _x, int _y)
        {
            maxObj = _maxObj;
            pngName = _pngName;
            x = _x;
            y = _y;
        }
    }
}
