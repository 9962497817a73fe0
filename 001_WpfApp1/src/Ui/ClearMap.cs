/*
 * Deletes each .map file under the Map folder whose name MapInfo.txt does not mention. executeXml
 * sets the paths, and SetMapInfo collects the referenced names into mapNameDic. Only if that
 * succeeds does RemoveMap delete the other files and record each deleted path in showMes, which
 * executeXml returns. Names are lowercased on both sides, so matching ignores case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WpfApp1.Ui
{
    internal class ClearMap
    {
        public Dictionary<string, bool> orderName;
        public Dictionary<string, bool> writeOrder;
        private string usePath;
        private string mapFilePath;
        private string mapInfoPath;
        private Dictionary<string, bool> mapNameDic;
        private string showMes;

        public string executeXml(string inPath)
        {
            usePath = inPath;
            mapFilePath = Path.Combine(inPath, "Map");
            mapInfoPath = Path.Combine(inPath, @"Envir\MapInfo.txt");
            // A non-empty message means MapInfo.txt is missing, and in that case nothing is
            // deleted.
            string infoMes = SetMapInfo();
            if (!string.IsNullOrEmpty(infoMes))
            {
                return infoMes;
            }
            RemoveMap();
            return "导出成功！\n" + showMes;
        }

        /// <summary>
        /// Returns an error message, or an empty string on success. Lines beginning with ; are not
        /// parsed for names.
        /// </summary>
        private string SetMapInfo()
        {
            mapNameDic = new Dictionary<string, bool>();
            if (!File.Exists(mapInfoPath))
            {
                return "缺少" + mapInfoPath;
            }
            string result = string.Empty;
            var arry = File.ReadAllText(mapInfoPath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var itemstr in arry)
            {
                if (itemstr[0].ToString() == ";")
                {
                    result += itemstr + "\r\n";
                    continue;
                }
                string moveString = itemstr;
                // Takes the first token after "[" as the map name; one more token may follow
                // before "]". For example, "[0 Town]" registers "0".
                var m0 = new Regex(@"\[([^ \t\]]*)[ |\t]*[^ \t]*\]", RegexOptions.IgnoreCase).Match(itemstr);
                var mapName = m0.Groups[1].Value.ToLower();
                // Each pipe-separated name is registered on its own, and empty pieces are skipped.
                if (mapName.Contains("|"))
                {
                    //"[halfmoon|halfmoon1|FermainDun]"
                    var mapNames = mapName.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var map in mapNames)
                    {
                        string mapnaem = map.ToLower();
                        if (string.IsNullOrWhiteSpace(mapnaem))
                            continue;
                        // Names already present are skipped, so a map mentioned on several lines
                        // is added once.
                        if (!mapNameDic.TryGetValue(mapnaem, out _))
                        {
                            mapNameDic.Add(mapnaem, true);
                        }
                    }
                }
                else 
                {
                    if (!string.IsNullOrWhiteSpace(mapName) && !mapNameDic.TryGetValue(mapName, out _))
                    {
                        mapNameDic.Add(mapName, true);
                    }
                }

                // A link line adds the first token on each side of ->. For example, a 10 10 -> b 5
                // 5 registers a and b.
                if (itemstr.Contains("->"))
                {
                    var itemstrs = itemstr.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                    if (itemstrs.Length < 2)
                    {
                        continue;
                    }
                    foreach (var item in itemstrs)
                    {
                        var map0 = item.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries)[0].ToLower();
                        if (string.IsNullOrWhiteSpace(map0))
                            continue;
                        if (!mapNameDic.TryGetValue(map0, out _))
                        {
                            mapNameDic.Add(map0, true);
                        }
                    }
                }
                result += moveString + "\r\n";
            }
            return string.Empty;
        }

        private void RemoveMap()
        {
            showMes = string.Empty;
            // The Map folder must exist, because Directory.GetFiles throws
            // DirectoryNotFoundException otherwise. Subfolders are searched, and deletion is
            // permanent.
            foreach (var filepath in Directory.GetFiles(mapFilePath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".map")))
            {
                // Lowercased so it can match the lowercase keys in mapNameDic.
                var mapname = Path.GetFileNameWithoutExtension(filepath).ToLower();
                if (mapNameDic.TryGetValue(mapname, out _))
                {
                    continue;
                }
                if (File.Exists(filepath))
                {
                    showMes += "删除 " + filepath + "\n";
                    File.Delete(filepath);
                }
            }
        }
    }
}
