using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace WpfApp1
{
    /// <summary>
    /// Helpers shared by the windows: the settings store, folders, the archive readers' byte
    /// helpers, file checks and the remark text.
    /// </summary>
    public static class Util
    {
        /// <summary>The main window; the other windows show it again when they close.</summary>
        public static Window mainScene { get => (Window)scene; set => scene = value; }
        // Held as object so that Util loads where WPF is missing (the tests under Mono).
        static object scene;
        /// <summary>Set once the apk resource warning has been shown.</summary>
        public static bool isShowApkRes;
        /// <summary>Folder, next to the images, that holds one offset txt per image.</summary>
        public static string offsetDicName = "Placements";
        /// <summary>The compatible display mode ticked in SetPath (no spinner animation).</summary>
        public static bool isSimple => GetFolderPath("SetPath", "showMod") == "1";

        #region settings store
        // All settings live in one UTF-8 file, UserSettings.txt in the working directory, one
        // "folderName<TAB>key<TAB>value" line each (line breaks in a value are dropped). It is kept
        // in memory; a save rewrites the file only when the value changes. The lock makes both
        // safe from worker threads.
        static string settingsFile;
        static readonly object settingsLock = new object();
        static Dictionary<string, string> settings;

        static Dictionary<string, string> Settings()
        {
            // Read again only when the working directory has changed.
            string file = Path.GetFullPath("UserSettings.txt");
            if (file != settingsFile)
            {
                settings = new Dictionary<string, string>();
                settingsFile = file;
                if (File.Exists(settingsFile))
                    foreach (var line in File.ReadAllLines(settingsFile, Encoding.UTF8))
                    {
                        var parts = line.Split(new[] { '\t' }, 3);
                        if (parts.Length == 3) settings[parts[0] + "\t" + parts[1]] = parts[2];
                    }
            }
            return settings;
        }

        /// <summary>
        /// The value saved under folderName and key, "" when none. When none is saved and a
        /// generalKey is given, the SetPath value under generalKey followed by suffix.
        /// </summary>
        public static string GetFolderPath(string folderName, string key, string generalKey = null, string suffix = "")
        {
            lock (settingsLock)
            {
                if (Settings().TryGetValue(folderName + "\t" + key, out string value) && value != "") return value;
                if (generalKey == null) return "";
                Settings().TryGetValue("SetPath\t" + generalKey, out string general);
                return string.IsNullOrEmpty(general) ? "" : general + suffix;
            }
        }

        /// <summary>
        /// Saves value under folderName and key. With a generalKey, a value equal to the SetPath
        /// value under that key is not kept, so the window goes on following the SetPath path.
        /// </summary>
        public static void SaveFolderPath(string folderName, string key, string value, string generalKey = null)
        {
            lock (settingsLock)
            {
                var dic = Settings();
                string id = folderName + "\t" + key;
                if (generalKey != null && dic.TryGetValue("SetPath\t" + generalKey, out string general) && general == value) value = "";
                value = (value ?? "").Replace("\r", "").Replace("\n", "");
                if ((dic.TryGetValue(id, out string old) ? old : "") == value) return;
                if (value == "") dic.Remove(id); else dic[id] = value;
                File.WriteAllLines(settingsFile, dic.Select(p => p.Key + "\t" + p.Value), Encoding.UTF8);
            }
        }

        /// <summary>Resource encryption sign, from the settings (SetPath "sign"); "" when unset.</summary>
        public static string GoGotSign() => GetFolderPath("SetPath", "sign");
        /// <summary>Second resource encryption sign, from the settings (SetPath "sign2").</summary>
        public static string GoGotSign2() => GetFolderPath("SetPath", "sign2");
        /// <summary>Resource encryption key: the key the SetPath window saves as "newKey".</summary>
        public static string GoGotKey() => GetFolderPath("SetPath", "newKey");

        /// <summary>Folders (relative to the project root) left out of packing, from the
        /// settings: SetPath "ignores", entries separated by '|'.</summary>
        public static List<string> GetIgnoresList() =>
            GetFolderPath("SetPath", "ignores").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        /// <summary>Title suffix. The repo holds no text for it, so none is added.</summary>
        public static string GetWebsiteStr() => string.Empty;
        #endregion

        #region folders and files
        public static void CheckDir(string path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        /// <summary>Leaves an empty folder at path: an existing one is deleted first.</summary>
        public static void CreateDir(string path)
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
        }

        /// <summary>Recreates the folder tree under srcRoot below dstRoot (folders only).</summary>
        public static void CreateAllDir(string srcRoot, string dstRoot)
        {
            CheckDir(dstRoot);
            foreach (var dir in Directory.GetDirectories(srcRoot, "*", SearchOption.AllDirectories))
                CheckDir(Path.Combine(dstRoot, dir.Substring(srcRoot.Length).TrimStart('\\', '/')));
        }

        /// <summary>
        /// Moves an image to newName in its folder, and its offset txt in Placements along with
        /// it; an existing file of the new name is replaced.
        /// </summary>
        internal static void MoveImage(string file, string newName)
        {
            string dir = Path.GetDirectoryName(file), newPath = Path.Combine(dir, newName);
            if (!string.Equals(file, newPath, StringComparison.OrdinalIgnoreCase) && File.Exists(newPath)) File.Delete(newPath);
            File.Move(file, newPath);
            string txt = Path.Combine(dir, offsetDicName, Path.GetFileNameWithoutExtension(file) + ".txt");
            string newTxt = Path.Combine(dir, offsetDicName, Path.GetFileNameWithoutExtension(newName) + ".txt");
            if (File.Exists(txt) && txt != newTxt)
            {
                if (!string.Equals(txt, newTxt, StringComparison.OrdinalIgnoreCase) && File.Exists(newTxt)) File.Delete(newTxt);
                File.Move(txt, newTxt);
            }
        }

        /// <summary>
        /// Gives every numbered image in dir a six-digit name with a lower-case extension, e.g.
        /// 12.PNG becomes 000012.png, moving its Placements txt too.
        /// </summary>
        public static void SetDirNameBits(string dir)
        {
            foreach (var file in Directory.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly))
            {
                string ext = Path.GetExtension(file).ToLower();
                if ((ext == ".bmp" || ext == ".png" || ext == ".jpg" || ext == ".jpeg") && int.TryParse(Path.GetFileNameWithoutExtension(file), out int id))
                {
                    string newName = formatImageName(id) + ext;
                    if (Path.GetFileName(file) != newName) MoveImage(file, newName);
                }
            }
        }

        /// <summary>Writes a png beside every bmp in dir and its subfolders.</summary>
        public static void BmpToPng(string dir)
        {
            foreach (var file in Directory.GetFiles(dir, "*.bmp", SearchOption.AllDirectories))
                ImageLibraries.BmpToPng(file, Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file));
        }

        /// <summary>Runs ImageLibraries.SetBlackImage on every png in dir.</summary>
        public static void SetPngBlack(string dir)
        {
            foreach (var file in Directory.GetFiles(dir, "*.png", SearchOption.TopDirectoryOnly))
                ImageLibraries.SetBlackImage(file);
        }

        /// <summary>Opens a file, folder or web address with the shell.</summary>
        public static void OpenSelPath(string path)
        {
            Process.Start(path);
        }

        public static void SetWindowOwner(Window child, Window owner)
        {
            child.Owner = owner;
        }

        /// <summary>Files sorted by name, numbers in names compared by value (2 before 10).</summary>
        public static List<string> GetSortList(IEnumerable<string> files) =>
            files.OrderBy(f => Regex.Replace(Path.GetFileName(f), @"\d+", m => m.Value.PadLeft(10, '0')), StringComparer.OrdinalIgnoreCase).ToList();
        #endregion

        #region command line
        /// <summary>Quotes s when it holds a space, so it passes as one command-line argument.</summary>
        public static void setBlank(ref string s)
        {
            if (s.Contains(" ")) s = "\"" + s + "\"";
        }
        #endregion

        #region archive readers (Wil, Wzl)
        public static int readIntLE(Stream s) => s.ReadByte() | s.ReadByte() << 8 | s.ReadByte() << 16 | s.ReadByte() << 24;
        public static short readShortLE(Stream s) => (short)readUnsignedShortLE(s);
        public static int readUnsignedShortLE(Stream s) => s.ReadByte() | s.ReadByte() << 8;
        public static short getShortByBytes(byte[] b, int index) => (short)(b[index] | b[index + 1] << 8);

        /// <summary>Bits a pixel for a colour count: 256 gives 8, 65536 gives 16.</summary>
        public static int colorCountToBitCount(int colorCount)
        {
            int bits = 0;
            while (bits < 32 && (1L << bits) < colorCount) bits++;
            return bits;
        }

        /// <summary>Bytes in a row of the given bits, padded to a multiple of 4.</summary>
        public static int widthBytes(int bits) => (bits + 31) / 32 * 4;

        /// <summary>Padding bytes of a row of width pixels at bitCount bits.</summary>
        public static int skipBytes(int bitCount, int width) => widthBytes(bitCount * width) - width * bitCount / 8;

        /// <summary>Six-digit image name: 7 gives "000007".</summary>
        public static string formatImageName(int index) => string.Format("{0:D6}", index);

        // The archives' 256-entry palette is not in the repo. In its place stands the 3-3-2 RGB
        // palette, computed by its rule: an id's bits are RRRGGGBB, red and green take 8 levels
        // (n * 255 / 7), blue 4 levels (n * 85), so its 256 colours are all different.
        // getPalletes and GetColortType both serve this one table.
        static int[,] palette;

        /// <summary>[256,4] palette; columns 1, 2, 3 are R, G, B (column 0 is unused).</summary>
        public static int[,] getPalletes()
        {
            if (palette != null) return palette;
            var p = new int[256, 4];
            for (int i = 0; i < 256; i++)
            {
                p[i, 1] = (i >> 5) * 255 / 7; p[i, 2] = (i >> 2 & 7) * 255 / 7; p[i, 3] = (i & 3) * 85;
            }
            return palette = p;
        }
        #endregion

        #region text colours
        /// <summary>Text colour id to "#rrggbb", ids 0 to 255 from the palette above.</summary>
        public static Dictionary<int, string> GetColortType()
        {
            var p = getPalletes();
            var dic = new Dictionary<int, string>();
            for (int i = 0; i < 256; i++) dic[i] = string.Format("#{0:x2}{1:x2}{2:x2}", p[i, 1], p[i, 2], p[i, 3]);
            return dic;
        }

        /// <summary>"#rrggbb" to colour id (as text), the reverse of GetColortType.</summary>
        public static Dictionary<string, string> GetColortToIdDir()
        {
            var dic = new Dictionary<string, string>();
            foreach (var kv in GetColortType())
                if (!dic.ContainsKey(kv.Value)) dic[kv.Value] = kv.Key.ToString();
            return dic;
        }
        #endregion

        #region checks
        static bool HeadIs(string path, byte[] magic)
        {
            var head = new byte[magic.Length];
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return magic.Length > 0 && fs.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(magic);
        }

        public static bool isGzipped(string path) => HeadIs(path, new byte[] { 0x1F, 0x8B });

        /// <summary>An ETC texture as EtcTool writes it (PKM or KTX), or its gzipped form.</summary>
        public static bool isEtcFile(string path) =>
            isGzipped(path) || HeadIs(path, Encoding.ASCII.GetBytes("PKM ")) || HeadIs(path, new byte[] { 0xAB, 0x4B, 0x54, 0x58 });

        /// <summary>True when the file starts with one of the encryption signs (none when unset).</summary>
        public static bool isEncrypt(string path) =>
            HeadIs(path, Encoding.UTF8.GetBytes(GoGotSign())) || HeadIs(path, Encoding.UTF8.GetBytes(GoGotSign2()));

        /// <summary>
        /// Lists the pngs under dir wider or higher than 4096, the largest texture the packer
        /// takes (mapTools2d); "" when there are none or dir does not exist.
        /// </summary>
        public static string CheckBigPng(string dir)
        {
            if (!Directory.Exists(dir)) return "";
            var big = new List<string>();
            var sig = new byte[24];
            foreach (var file in Directory.GetFiles(dir, "*.png", SearchOption.AllDirectories))
            {
                using (var fs = File.OpenRead(file))
                    if (fs.Read(sig, 0, 24) < 24 || sig[1] != 'P' || sig[2] != 'N' || sig[3] != 'G') continue;
                int w = sig[16] << 24 | sig[17] << 16 | sig[18] << 8 | sig[19];
                int h = sig[20] << 24 | sig[21] << 16 | sig[22] << 8 | sig[23];
                if (w > 4096 || h > 4096) big.Add(file + " " + w + "x" + h);
            }
            return big.Count == 0 ? "" : "图片尺寸超过4096:\n" + string.Join("\n", big);
        }

        public static string CalcMD5(string path) => copyFile.CalcMD5(path);

        public static bool IsChina(string s) => new Ui.SetSuit().IsChina(s);

        /// <summary>
        /// Whether the map file carries password (as ANSI text). The map format is not in the
        /// repo; this is read from GenZip, which checks a map for the default password before
        /// re-keying it and for the new key afterwards.
        /// </summary>
        public static bool IsNewMap(string mapPath, string password)
        {
            byte[] data = File.ReadAllBytes(mapPath), pw = Encoding.Default.GetBytes(password);
            for (int i = 0; i + pw.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pw.Length && data[i + j] == pw[j]) j++;
                if (j == pw.Length) return true;
            }
            return false;
        }
        #endregion

        #region images
        public static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(Bitmap bitmap) => PlayerShowEditor.BitmapToBitmapImage(bitmap);

        /// <summary>
        /// The x and y lines of an offset txt. ComShadow.ReadOffset reads its folders through this.
        /// </summary>
        internal static bool ReadOffsetTxt(string txtPath, out int x, out int y)
        {
            x = y = 0;
            // Only CRLF breaks split the lines. A file with other line breaks yields a single
            // entry and is skipped.
            var txts = File.ReadAllText(txtPath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // The first line is X and the second is Y. Files with fewer lines or non-integer
            // values are ignored.
            return txts.Length > 1 && int.TryParse(txts[0], out x) && int.TryParse(txts[1], out y);
        }

        /// <summary>The offset in Placements\&lt;name&gt;.txt beside the image; (0,0) when there is none.</summary>
        public static System.Windows.Point GetOffsetTxtPoint(string pngPath)
        {
            string txt = Path.Combine(Path.GetDirectoryName(pngPath), offsetDicName, Path.GetFileNameWithoutExtension(pngPath) + ".txt");
            return File.Exists(txt) && ReadOffsetTxt(txt, out int x, out int y) ? new System.Windows.Point(x, y) : new System.Windows.Point();
        }
        #endregion

        #region remarks
        /// <summary>
        /// Turns remark fragments "&lt;text/FCOLOR=c#layer&gt;" (a backslash after the one that
        /// ends a line; Ui/SetRemark and ShiftText write them) into the form ShiftText reads:
        /// one "&lt;ID=n&amp;&lt;text/FCOLOR=c&gt;...&amp;layer&gt;" entry per line, n counting
        /// the lines from 1, and "&lt;ID=n|-#c&amp;layer&gt;" for a line of dashes. A fragment
        /// without "#layer" goes to layer mode. Text already in that form is returned as it is.
        /// </summary>
        public static string GetNewRemark(string remark, int mode)
        {
            if (remark.Contains("<ID=")) return remark;
            var sb = new StringBuilder();
            var line = new List<string[]>();
            string layer = null;
            int id = 0;
            void EndLine()
            {
                if (line.Count == 0) return;
                id++;
                if (line.Count == 1 && Regex.IsMatch(line[0][0], "^[-—]+$"))
                    sb.AppendFormat("<ID={0}|-#{1}&{2}>", id, line[0][1], layer);
                else
                    sb.AppendFormat("<ID={0}&{1}&{2}>", id, string.Concat(line.Select(t => "<" + t[0] + "/FCOLOR=" + t[1] + ">")), layer);
                line.Clear();
            }
            foreach (Match m in Regex.Matches(remark, @"<([^<>]*)/FCOLOR=([^<>#]*)(?:#(\d+))?>(\\?)"))
            {
                string l = m.Groups[3].Success ? m.Groups[3].Value : mode.ToString();
                if (l != layer) EndLine();
                layer = l;
                line.Add(new[] { m.Groups[1].Value, m.Groups[2].Value });
                if (m.Groups[4].Value != "") EndLine();
            }
            EndLine();
            return sb.ToString();
        }

        /// <summary>The remark as it is stored: the shown text without its line breaks.</summary>
        public static string GetReadRemarkStr(string text) => text.Replace("\r", "").Replace("\n", "");
        #endregion
    }
}
