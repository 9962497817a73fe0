/*
 * Renames map files and rewrites the map-related text files under a root folder so that names for
 * which Util.IsChina returns true become numbered "prcmapN" or "mapheadN" aliases and other names
 * become lower case, then saves the combined old-to-new table as JSON. SaveTxtChangeDic must run
 * first because it fills txtChangeDic, which SetMapInfo applies to MapInfo.txt while building
 * mapHeadChangeDic. ChangeTxtName and ChangeAllTxt then apply both tables to the Market_Def files
 * and a fixed list of script files. SaveAllJson writes both tables to Data/地图小写.txt.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WpfApp1.Ui;

namespace WpfApp1.Ui
{
    class SetMapToLower
    {
        /// <summary>
        /// Original .map base name to its new "prcmapN" name. SaveTxtChangeDic rebuilds it, and
        /// SetMapInfo, ChangeTxt, ChangeTxtName and SaveAllJson read it.
        /// </summary>
        public Dictionary<string, string> txtChangeDic;
        /// <summary>
        /// Map head token from MapInfo.txt to its "mapheadN" alias. SetMapInfo rebuilds it on each
        /// run, and ChangeTxt, ChangeTxtName and SaveAllJson read it.
        /// </summary>
        public Dictionary<string, string> mapHeadChangeDic;
        string usePath;
        string xmlPath;
        string useMapPath;

        /// <summary>
        /// All five steps run even when MapInfo.txt is missing, but mapHeadChangeDic then stays
        /// empty. In that case the returned text is the missing-file message instead of the success
        /// text.
        /// </summary>
        public string executeXml(string inPath, string mapPath)
        {
            usePath = inPath;
            useMapPath = mapPath;
            // Data under the input folder is used only as the JSON output location.
            this.xmlPath = Path.Combine(inPath, "Data");
            SaveTxtChangeDic();
            var mapInfoResult = SetMapInfo();
            ChangeTxtName();
            ChangeAllTxt();
            SaveAllJson();

            if (!string.IsNullOrEmpty(mapInfoResult))
            {
                return mapInfoResult;
            }
            return "修改成功！";
        }

        private void SaveTxtChangeDic()
        {
            // The first pass finds the highest number already used after "prcmap" so new names
            // continue past it. With prcmap3.map and prcmap7.map present it ends at 7, and after
            // the increment the first renamed file becomes prcmap8.
            var lastChineseInt = 0;
            txtChangeDic = new Dictionary<string, string>();
            // With no map folder the table stays empty, so later steps apply only their
            // lower-casing.
            if (!Directory.Exists(useMapPath))
            {
                return;
            }
            // The extension is matched without regard to case because of ToLower. GetFiles runs
            // once, so both loops below walk the same list of original paths.
            var mapFile = Directory.GetFiles(useMapPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".map"));
            foreach (var temStr in mapFile)
            {
                var temName = Path.GetFileNameWithoutExtension(temStr);
                if (temName.Contains("prcmap"))
                {
                    // Splitting "prcmap12" on "prcmap" with empty entries removed leaves "12". A
                    // name such as "aprcmapb" leaves "b", which fails to parse and is ignored.
                    var titem = temName.Split(new[] { "prcmap" }, System.StringSplitOptions.RemoveEmptyEntries);
                    var backInt = 0;
                    if (titem.Length > 0)
                    {
                        var ss = titem.Last();
                        if (int.TryParse(ss, out backInt))
                        {
                            if (backInt > lastChineseInt)
                            {
                                lastChineseInt = backInt;
                            }
                        }
                    }
                }

            }
            // If no prcmap files exist, numbering starts at 1.
            lastChineseInt++;
            foreach (var temStr in mapFile)
            {
                var temName = Path.GetFileNameWithoutExtension(temStr);
                var temName2 = Path.GetFileName(temStr);
                var temPath = Path.GetDirectoryName(temStr);
                if (Util.IsChina(temName))
                {
                    var loadStr = string.Empty;
                    // A base name already seen in another subdirectory gets the same prcmap name,
                    // so every copy is renamed alike and the counter is not advanced.
                    if (txtChangeDic.TryGetValue(temName, out loadStr))
                    {
                        // File.Move throws if the target path already exists, and the exception
                        // leaves executeXml.
                        File.Move(temStr, Path.Combine(temPath, loadStr + ".map"));
                        continue;
                    }
                    var finalStr = "prcmap" + lastChineseInt;
                    var temPath2 = Path.Combine(temPath, finalStr + ".map");
                    txtChangeDic.Add(temName, finalStr);
                    File.Move(temStr, temPath2);
                    lastChineseInt++;
                }
                else
                {
                    // The whole file name, extension included, is lowered; for example "D01.MAP"
                    // becomes "d01.map". The move happens only when the name actually changes.
                    var lowStr = temName2.ToLower();
                    if (temName2 != lowStr)
                    {
                        var temPath2 = Path.Combine(temPath, lowStr);
                        File.Move(temStr, temPath2);
                    }
                }
            }
        }

        private string SetMapInfo()
        {
            mapHeadChangeDic = new Dictionary<string, string>();
            // If the file is missing, the method returns a message naming the path and
            // mapHeadChangeDic stays empty.
            var filePath = Path.Combine(usePath, "MapInfo.txt");
            if (!File.Exists(filePath))
            {
                return "缺少" + filePath;
            }
            var newStr = string.Empty;
            // The file is read and later written with Encoding.Default, so its encoding must match
            // that setting.
            var datas = File.ReadAllText(filePath, Encoding.Default);
            var filechangeData = datas;
            // This is a plain substring replacement over the whole text, so an old map name inside
            // a longer token is replaced too.
            foreach (var temdata in txtChangeDic)
            {
                filechangeData = filechangeData.Replace(temdata.Key, temdata.Value);
            }
            // Only CRLF breaks lines, so a file using bare LF is treated as a single line.
            var lines = filechangeData.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            // j numbers new mapheadN aliases starting from 1 and is shared by all three kinds of
            // replacement below.
            var j = 1;

            foreach (var item in lines)
            {
                // A blank line is written back as a single space followed by CRLF. Lines starting
                // with ';' are copied unchanged apart from the added space.
                if (item == string.Empty)
                {
                    newStr += " \r\n";
                    continue;
                }
                if (item[0].ToString() == ";")
                {
                    newStr += (item + " \r\n");
                    continue;
                }
                var temItem = item;
                // Group 1 is the first run of non-space characters after '['. For example,
                // "[abc|def title]" gives "abc|def".
                var _Regex = new Regex(@"\[([^ \t]*)[ |\t]*[^ \t]+[^]]*\]", RegexOptions.IgnoreCase);
                var first = _Regex.Match(item);
                var str = first.Groups[1].Value;
                // For a '|'-separated token, the first part is matched together with its following
                // '|' and later parts with their leading '|'. "[ABC|DEF x]" becomes "[abc|def x]".
                // Replacements act on the whole line, so identical text elsewhere on it changes
                // too.
                if (str.Contains("|"))
                {
                    var srtList = str.Split(new string[] { "|" }, System.StringSplitOptions.None);
                    var h = 0;
                    foreach (var tem in srtList)
                    {
                        if (Util.IsChina(tem))
                        {
                            var loadStr = string.Empty;
                            if (mapHeadChangeDic.TryGetValue(tem, out loadStr))
                            {
                                if (h == 0)
                                {
                                    temItem = temItem.Replace(tem + "|", loadStr + "|");
                                }
                                else
                                {
                                    temItem = temItem.Replace("|" + tem, "|" + loadStr);
                                }
                            }
                            else
                            {
                                var loadStr2 = string.Empty;
                                if (!mapHeadChangeDic.TryGetValue(tem, out loadStr2))
                                {
                                    // A head not seen before gets the next number: the first new
                                    // head becomes maphead1 and j moves to 2.
                                    var finalStr = "maphead" + j;
                                    mapHeadChangeDic.Add(tem, finalStr);
                                    if (h == 0)
                                    {
                                        temItem = temItem.Replace(tem + "|", finalStr + "|");
                                    }
                                    else
                                    {
                                        temItem = temItem.Replace("|" + tem, "|" + finalStr);
                                    }
                                    j++;
                                }
                            }
                        }
                        else
                        {
                            var lowStr = tem.ToLower();
                            if (tem != lowStr)
                            {
                                if (h == 0)
                                {
                                    temItem = temItem.Replace(tem + "|", lowStr + "|");
                                }
                                else
                                {
                                    temItem = temItem.Replace("|" + tem, "|" + lowStr);
                                }
                            }
                        }
                        h++;
                    }
                }
                else if (Util.IsChina(str))
                {
                    var loadStr = string.Empty;
                    if (mapHeadChangeDic.TryGetValue(str, out loadStr))
                    {
                        temItem = temItem.Replace(str + " ", loadStr + " ");
                        temItem = temItem.Replace(str + "\t", loadStr + "\t");
                    }
                    else
                    {
                        var loadStr2 = string.Empty;
                        if (!mapHeadChangeDic.TryGetValue(str, out loadStr2))
                        {
                            var finalStr = "maphead" + j;
                            mapHeadChangeDic.Add(str, finalStr);
                            temItem = temItem.Replace(str + " ", finalStr + " ");
                            temItem = temItem.Replace(str + "\t", finalStr + "\t");
                            j++;
                        }
                    }
                }
                else
                {
                    var lowStr = str.ToLower();
                    if (str != lowStr)
                    {
                        temItem = temItem.Replace(str + " ", lowStr + " ");
                        temItem = temItem.Replace(str + "\t", lowStr + "\t");
                    }
                }
                // For a "->" line, each side's first whitespace-separated token is mapped. For
                // example, "A 1 1 -> B 2 2" handles A and B. Keys come from the unmodified line,
                // but replacements go into temItem and hit every occurrence of the key.
                if (item.Contains("->"))
                {
                    var replaces = item.Split(new string[] { "->" }, System.StringSplitOptions.None);
                    if (replaces.Length < 2)
                    {
                        continue;
                    }
                    foreach (var tem in replaces)
                    {
                        var key = tem.Split(new[] { " ", "\t" }, System.StringSplitOptions.RemoveEmptyEntries)[0];
                        if (Util.IsChina(key))
                        {
                            var loadStr = string.Empty;
                            if (mapHeadChangeDic.TryGetValue(key, out loadStr))
                            {
                                temItem = temItem.Replace(key, loadStr);
                                continue;
                            }
                            var loadStr2 = string.Empty;
                            if (!mapHeadChangeDic.TryGetValue(key, out loadStr2))
                            {
                                var finalStr = "maphead" + j;
                                mapHeadChangeDic.Add(key, finalStr);
                                temItem = temItem.Replace(key, finalStr);
                                j++;
                            }
                        }
                        else
                        {
                            var lowStr = key.ToLower();
                            if (key != lowStr)
                            {
                                temItem = temItem.Replace(key, lowStr);
                            }
                        }
                    }
                }
                // Every written line ends with a space and CRLF. WriteLine below adds one more
                // CRLF at the end of the file.
                newStr += (temItem + " \r\n");
            }
            // FileMode.Create truncates, so MapInfo.txt is overwritten in place.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                sw.WriteLine(newStr);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
            // An empty string tells executeXml there was no error.
            return string.Empty;
        }

        private void ChangeTxtName()
        {
            // Without a Market_Def folder, no file is renamed or rewritten here.
            var path = Path.Combine(usePath, "Market_Def");
            if (!Directory.Exists(path))
            {
                return;
            }
            // Only ".txt" or ".TXT" endings match, because the comparison is case-sensitive; a
            // name such as ".Txt" is skipped.
            var txtFile = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".txt") || s.EndsWith(".TXT"));
            foreach (var temStr in txtFile)
            {
                // The contents are rewritten before the rename, while the old path still exists.
                ChangeTxt(temStr);
                var fileOldname = Path.GetFileNameWithoutExtension(temStr);
                // Parts after the first '-' are looked up in both tables, and each hit is replaced
                // anywhere in the full file name. If "X" maps to prcmap5, "shop-X.txt" becomes
                // "shop-prcmap5.txt".
                var oldName = fileOldname.Split(new[] { "-" }, System.StringSplitOptions.None);
                if (oldName.Length > 0)
                {
                    var temPath = Path.GetDirectoryName(temStr);
                    var fileOldname2 = Path.GetFileName(temStr);
                    var j = 0;
                    foreach (var tem in oldName)
                    {
                        j++;
                        if (j == 1)
                        {
                            continue;
                        }
                        var loadStr = string.Empty;
                        if (txtChangeDic.TryGetValue(tem, out loadStr))
                        {
                            // txtChangeDic is applied before mapHeadChangeDic, and the second
                            // replacement works on the result of the first.
                            fileOldname2 = fileOldname2.Replace(tem, loadStr);
                        }
                        var loadStr2 = string.Empty;
                        if (mapHeadChangeDic.TryGetValue(tem, out loadStr2))
                        {
                            fileOldname2 = fileOldname2.Replace(tem, loadStr2);
                        }
                    }
                    var temPath2 = Path.Combine(temPath, fileOldname2);
                    // The file is moved only when the name actually changed.
                    if (temStr != temPath2)
                    {
                        File.Move(temStr, temPath2);
                    }
                }
                else
                {
                    var loadStr = string.Empty;
                    if (txtChangeDic.TryGetValue(fileOldname, out loadStr))
                    {
                        var temPath = Path.GetDirectoryName(temStr);
                        var fileOldname2 = Path.GetFileName(temStr);
                        fileOldname2 = fileOldname2.Replace(fileOldname, loadStr);
                        var temPath2 = Path.Combine(temPath, fileOldname2);
                        File.Move(temStr, temPath2);
                    }
                    var loadStr2 = string.Empty;
                    if (mapHeadChangeDic.TryGetValue(fileOldname, out loadStr2))
                    {
                        var temPath = Path.GetDirectoryName(temStr);
                        var fileOldname2 = Path.GetFileName(temStr);
                        fileOldname2 = fileOldname2.Replace(fileOldname, loadStr2);
                        var temPath2 = Path.Combine(temPath, fileOldname2);
                        File.Move(temStr, temPath2);
                    }
                }
            }
        }

        /// <summary>
        /// These are fixed files under the root rewritten by ChangeAllTxt; ChangeTxt skips any that
        /// do not exist.
        /// </summary>
        private List<string> InitTxtName()
        {
            return new List<string>()
            {
                Path.Combine(usePath, "StartPoint.txt"),
                Path.Combine(usePath, "MonGen.txt"),
                Path.Combine(usePath, "MiniMap.txt"),
                Path.Combine(usePath, "MerChant.txt"),
                Path.Combine(usePath, "MapEvent.txt"),
                Path.Combine(usePath, "Robot_def\\RobotManage.txt"),
                Path.Combine(usePath, "MapQuest_def\\QManage.txt"),
            };
        }

        private void ChangeTxt(string filePath)
        {
            // A missing file is a no-op.
            if (!File.Exists(filePath))
            {
                return;
            }
            var datas = File.ReadAllText(filePath, Encoding.Default);
            var newStr = string.Empty;
            var lines = datas.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            foreach (var item in lines)
            {
                if (item == string.Empty)
                {
                    // Blank lines become a space plus CRLF. Comment lines are copied without an
                    // added space, unlike in SetMapInfo.
                    newStr += " \r\n";
                    continue;
                }
                if (item[0].ToString() == ";")
                {
                    newStr += (item + "\r\n");
                    continue;
                }
                var temItem = item;
                // Leading whitespace is skipped; group 1 is the first token and group 2 the token
                // after a space, tab or '|'. For example, "  MapA\t10 20" gives "MapA" and "10".
                var _Regex = new Regex(@"[^\S]*([\S]*)[ |\t]+[^\S]*([\S]*)", RegexOptions.IgnoreCase);
                var first = _Regex.Match(item);

                var groupIndex = 1;
                // In MerChant.txt the map name is the second column; in every other file it is the
                // first.
                if (Path.GetFileName(filePath) == "MerChant.txt")
                {
                    groupIndex = 2;
                }
                var str = first.Groups[groupIndex].Value;

                var loadStr = string.Empty;
                // The three replacements all look up the original token, each only where a space
                // or tab follows it. If the token was already replaced by an alias, the
                // lower-casing step finds nothing left to change.
                if (mapHeadChangeDic.TryGetValue(str, out loadStr))
                {
                    temItem = temItem.Replace(str + " ", loadStr + " ");
                    temItem = temItem.Replace(str + "\t", loadStr + "\t");
                }
                var loadStr2 = string.Empty;
                if (txtChangeDic.TryGetValue(str, out loadStr2))
                {
                    temItem = temItem.Replace(str + " ", loadStr2 + " ");
                    temItem = temItem.Replace(str + "\t", loadStr2 + "\t");
                }
                var lowStr = str.ToLower();
                if (str != lowStr)
                {
                    temItem = temItem.Replace(str + " ", lowStr + " ");
                    temItem = temItem.Replace(str + "\t", lowStr + "\t");
                }

                // Lines are rejoined with CRLF, and WriteLine adds a final CRLF.
                newStr += (temItem + "\r\n");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                sw.WriteLine(newStr);
                sw.Flush();
                sw.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// This runs after ChangeTxtName, so both tables are complete when the fixed files are
        /// rewritten.
        /// </summary>
        private void ChangeAllTxt()
        {
            var paths = InitTxtName();
            foreach (var filePath in paths)
            {
                ChangeTxt(filePath);
            }
        }

        private void SaveAllJson()
        {
            // The two tables are merged. When a key appears in both, the txtChangeDic entry wins
            // because it is added first.
            var temDic = new Dictionary<string, string>();
            foreach (var item in txtChangeDic)
            {
                var loadStr = string.Empty;
                if (temDic.TryGetValue(item.Key, out loadStr))
                {
                    continue;
                }
                temDic.Add(item.Key, item.Value);
            }
            foreach (var item in mapHeadChangeDic)
            {
                var loadStr = string.Empty;
                if (temDic.TryGetValue(item.Key, out loadStr))
                {
                    continue;
                }
                temDic.Add(item.Key, item.Value);
            }
            string filePath = Path.Combine(xmlPath, "地图小写.txt");
            Util.CheckDir(Path.GetDirectoryName(filePath));
            FileStream fs = new FileStream(filePath, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs, Encoding.Default);
            // The file holds an indented JSON object of old names to new names and is overwritten
            // on each run.
            string startJson = JsonConvert.SerializeObject(temDic, Newtonsoft.Json.Formatting.Indented);
            sw.WriteLine(startJson);
            sw.Close();
            fs.Close();
        }

    }
}
