/*
 * Builds cfg_level.xls under Envir\Data from the level files in the given folder. executeXml first
 * fills a fixed 50-entry weight table and reads per-level experience from the [Exp] section of
 * Exps.ini into levelDic. It then merges attribute lines from LevelAbilitys0.ini,
 * LevelAbilitys1.ini and LevelAbilitys2.ini into abilitysDic, keyed by level. SetEquipXls creates
 * a fresh sheet with five description rows and writes one row per levelDic entry: level,
 * experience, merged attribute string and three weight strings. Only a missing Exps.ini or a
 * failed save stops the run with a message; an absent attribute file just adds nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetLevel
    {
        /// <summary>
        /// Maps a level number to the experience value read for it.
        /// </summary>
        public Dictionary<int, double> levelDic;
        /// <summary>
        /// Maps row position to {bag weight, wear weight, hand strength}, each as
        /// "warrior#mage#taoist" per the sheet's header text; InitWeight must run before
        /// SetEquipXls.
        /// </summary>
        public List<List<string>> weightList; //负重参数
        /// <summary>
        /// Maps a level number to a '|'-joined list of "class#attributeId#value" entries; all three
        /// attribute files append to the same keys.
        /// </summary>
        public Dictionary<int, string> abilitysDic; //属性参数
        private string usePath;
        private string xmlPath;

        public string executeXml(string inPath)
        {
            usePath = inPath;
            xmlPath = System.IO.Path.Combine(inPath, "Envir\\Data");
            InitWeight();
            var text = ReadTxtMes1();
            if (text != string.Empty)
            {
                return text;
            }
            // Created here rather than inside ReadTxtMes2 because the three calls must add into
            // one shared dictionary. The argument 0, 1 or 2 picks the file and becomes the first
            // part of every entry that file adds.
            abilitysDic = new Dictionary<int, string>();
            ReadTxtMes2(0);
            ReadTxtMes2(1);
            ReadTxtMes2(2);
            text = SetEquipXls();
            if (text != string.Empty)
            {
                return text;
            }
            return "导出成功！";
        }
        private string ReadTxtMes1()
        {
            levelDic = new Dictionary<int, double>();
            var path = System.IO.Path.Combine(usePath, "Exps.ini");
            if (!System.IO.File.Exists(path))
            {
                return "缺少" + path;
            }
            string readText = System.IO.File.ReadAllText(path, System.Text.Encoding.Default);
            // Split on CRLF with empty lines removed, so text[0] below always exists.
            string[] array = readText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var a = 1;
            bool typeSign = false;
            foreach (string text in array)
            {
                if (text[0].ToString() != ";")
                {
                    // A header line switches parsing on at [Exp] and ends the loop at the first
                    // other header after it; lines before [Exp] are ignored. The [Exp] line itself
                    // falls through to the next block but holds no '=', so it adds nothing.
                    if (text.Contains("[") && text.Contains("]"))
                    {
                        if (text.Contains("[Exp]"))
                        {
                            typeSign = true;
                        }
                        else
                        {
                            if (typeSign)
                            {
                                typeSign = false;
                                break;
                            }
                        }
                    }
                    if (typeSign)
                    {
                        var padding = text.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (padding.Length >= 2)
                        {
                            if (padding[0].Contains("Level"))
                            {
                                // Splitting "Level12" on "Level" leaves ["12"]. A key with text
                                // before Level, such as "MaxLevel12", gives two parts and is
                                // skipped, as are values that do not parse as numbers.
                                var levelInt = padding[0].Split(new string[] { "Level" }, StringSplitOptions.RemoveEmptyEntries);
                                if (levelInt.Length == 1)
                                {
                                    if (int.TryParse(levelInt[0], out int t) && double.TryParse(padding[1], out double t2))
                                    {
                                        // A level that appears twice makes Add throw, and nothing
                                        // in this class catches it.
                                        levelDic.Add(t, t2);
                                        a++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Reads LevelAbilitys{levelType}.ini, where a line holding a bracketed number such as [12]
        /// starts the block for that level and the lines under it give attributes. Entries for the
        /// current block collect in putString. They are flushed into abilitysDic when the next
        /// header or the end of the file is reached. A missing file returns before abilitysDic is
        /// touched.
        /// </summary>
        private string ReadTxtMes2(int levelType)
        {
            var path = System.IO.Path.Combine(usePath, string.Format("LevelAbilitys{0}.ini", levelType));
            if (!System.IO.File.Exists(path))
            {
                return "缺少" + path;
            }
            string readText = System.IO.File.ReadAllText(path, System.Text.Encoding.Default);
            string[] array = readText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var b = 0;
            string putString = string.Empty;
            foreach (string text in array)
            {
                if (text[0].ToString() != ";")
                {
                    // Any bracketed digits in the line make it a header, even if other text
                    // surrounds them.
                    var str = new Regex(@"\[([\d]+)\]", RegexOptions.IgnoreCase).Match(text);
                    if (str.Groups.Count > 1)
                    {
                        if (int.TryParse(str.Groups[1].Value, out int t))
                        {
                            //添加最后
                            if (!string.IsNullOrEmpty(putString))
                            {
                                // When the level already has entries from an earlier file, the new
                                // ones are appended after a '|', so all three classes end up in
                                // one string.
                                if (abilitysDic.TryGetValue(b, out string t2))
                                {
                                    abilitysDic[b] = t2 + "|" + putString;
                                }
                                else
                                {
                                    abilitysDic.Add(b, putString);
                                }
                                putString = string.Empty;
                            }
                            //记录
                            b = t;
                        }
                    }
                    else
                    {
                        // Attribute lines before the first header, or under a [0] header, are
                        // ignored because b is still 0.
                        if (b != 0)
                        {
                            // Keys must match exactly, with no spaces around '='; a line with
                            // nothing after '=' is skipped.
                            var padding = text.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                            if (padding.Length >= 2)
                            {
                                if (padding[0] == "AC")
                                {
                                    // Range values such as "AC=2-5" give two entries, min and max,
                                    // with consecutive ids: AC 9/10, MAC 11/12, DC 3/4, MC 5/6, SC
                                    // 7/8. A range without both ends adds nothing.
                                    var padding2 = padding[1].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (padding2.Length >= 2)
                                    {
                                        GetTypeString(ref putString, levelType, 9, padding2[0]);
                                        GetTypeString(ref putString, levelType, 10, padding2[1]);
                                    }
                                }
                                else if (padding[0] == "MAC")
                                {
                                    var padding2 = padding[1].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (padding2.Length >= 2)
                                    {
                                        GetTypeString(ref putString, levelType, 11, padding2[0]);
                                        GetTypeString(ref putString, levelType, 12, padding2[1]);
                                    }
                                }
                                else if (padding[0] == "DC")
                                {
                                    var padding2 = padding[1].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (padding2.Length >= 2)
                                    {
                                        // In LevelAbilitys1.ini under [3], "DC=2-5" followed by
                                        // "MaxHP=40" builds "1#3#2|1#4#5|1#1#40".
                                        GetTypeString(ref putString, levelType, 3, padding2[0]);
                                        GetTypeString(ref putString, levelType, 4, padding2[1]);
                                    }
                                }//魔法
                                else if (padding[0] == "MC")
                                {
                                    var padding2 = padding[1].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (padding2.Length >= 2)
                                    {
                                        GetTypeString(ref putString, levelType, 5, padding2[0]);
                                        GetTypeString(ref putString, levelType, 6, padding2[1]);
                                    }
                                }
                                else if (padding[0] == "SC")
                                {
                                    var padding2 = padding[1].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                                    if (padding2.Length >= 2)
                                    {
                                        GetTypeString(ref putString, levelType, 7, padding2[0]);
                                        GetTypeString(ref putString, levelType, 8, padding2[1]);
                                    }
                                }//生命
                                else if (padding[0] == "MaxHP")
                                {
                                    // MaxHP and MaxMP are single values with ids 1 and 2.
                                    GetTypeString(ref putString, levelType, 1, padding[1]);
                                }//魔法
                                else if (padding[0] == "MaxMP")
                                {
                                    GetTypeString(ref putString, levelType, 2, padding[1]);
                                }

                            }
                        }
                    }
                }
            }
            //添加最后
            if (!string.IsNullOrEmpty(putString))
            {
                // The last block has no following header, so it is flushed here with the same
                // append rule.
                if (abilitysDic.TryGetValue(b, out string t2))
                {
                    abilitysDic[b] = t2 + "|" + putString;
                }
                else
                {
                    abilitysDic.Add(b, putString);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// The level sheet is built from scratch through CreateXml, so rows from any existing
        /// cfg_level.xls are not read. Only WriteXml sits inside the try, so only a save failure is
        /// reported as the file being in use.
        /// </summary>
        private string SetEquipXls()
        {
            var xmlFile = System.IO.Path.Combine(xmlPath, "cfg_level.xls");
            NPOIHelper helper = new NPOIHelper(xmlFile);

            //添加样式
            NPOI.SS.UserModel.ISheet sheet = helper.CreateXml("Sheet1");
            // NPOI column widths are in 1/256 of a character: 3840 is 15 characters, 38400 is 150
            // and 7680 is 30.
            sheet.SetColumnWidth(1, 3840);
            sheet.SetColumnWidth(2, 38400);
            sheet.SetColumnWidth(3, 7680);
            sheet.SetColumnWidth(4, 7680);
            sheet.SetColumnWidth(5, 7680);
            //添加描述
            helper.setCellValue(0, 0, "//ver");

            helper.setCellValue(1, 0, "//日志");
            helper.setCellValue(1, 1, "等级");

            helper.setCellValue(2, 0, "///key");
            helper.setCellValue(2, 1, "idx");

            helper.setCellValue(3, 0, "//;物品序号");
            helper.setCellValue(3, 1, "升至下级的经验 最后一级不填经验");
            helper.setCellValue(3, 2, "角色属性 如果字段无配置则该级属性为老传奇公式计算");
            helper.setCellValue(3, 3, "背包负重 战士#法师#道士");
            helper.setCellValue(3, 4, "穿戴负重 战士#法师#道士");
            helper.setCellValue(3, 5, "腕力 战士#法师#道士");

            helper.setCellValue(4, 0, "//;level");
            helper.setCellValue(4, 1, "exp");
            helper.setCellValue(4, 2, "attribute");
            helper.setCellValue(4, 3, "weight");
            helper.setCellValue(4, 4, "wearWeight");
            helper.setCellValue(4, 5, "handWeight");
            var a = 0;
            foreach (KeyValuePair<int, double> c in levelDic)
            {
                // a counts written rows from 0, so the first entry goes to row 5 and uses
                // weightList[0].
                var row = a + 5;
                helper.setCellValue(row, 0, c.Key);
                helper.setCellValue(row, 1, c.Value);
                // Past the 50 table entries, every further row repeats the values of the last
                // entry.
                if (a < weightList.Count)
                {
                    var d = weightList[a];
                    helper.setCellValue(row, 3, d[0]);
                    helper.setCellValue(row, 4, d[1]);
                    helper.setCellValue(row, 5, d[2]);
                }
                else
                {
                    helper.setCellValue(row, 3, "883#550#675");
                    helper.setCellValue(row, 4, "140#40#65");
                    helper.setCellValue(row, 5, "204#40#72");
                }
                // Attributes are looked up by position a + 1, not by c.Key; the two agree when the
                // levels were read as 1, 2, 3 in order.
                if (abilitysDic.TryGetValue(a + 1, out string abilities))
                {
                    helper.setCellValue(row, 2, abilities);
                }
                a++;
            }
            try
            {
                helper.WriteXml();
            }
            catch (Exception)
            {
                return xmlFile + " 被占用";
            }
            return string.Empty;
        }
        /// <summary>
        /// Appends one "levelType#mes1#mes2" entry to oldStr, with a leading '|' unless oldStr is
        /// still empty. For example, "" then (1, 3, "2") then (1, 4, "5") gives "1#3#2|1#4#5".
        /// </summary>
        private void GetTypeString(ref string oldStr, int levelType, int mes1, string mes2)
        {
            if (!string.IsNullOrEmpty(oldStr))
            {
                oldStr += string.Format("|{0}#{1}#{2}", levelType, mes1, mes2);
            }
            else
            {
                oldStr += string.Format("{0}#{1}#{2}", levelType, mes1, mes2);
            }
        }
        /// <summary>
        /// Fills 50 entries of fixed weight data. Entry i is used for row position i, and the last
        /// entry's values are repeated for any later rows.
        /// </summary>
        private void InitWeight()
        {
            weightList = new List<List<string>>();
            //战士#法师#道士
            weightList.Add(new List<string>() { "50#50#50", "15#15#15", "12#12#12" });
            weightList.Add(new List<string>() { "51#51#51", "15#15#15", "12#12#12" });
            weightList.Add(new List<string>() { "53#52#52", "15#15#15", "13#12#12" });
            weightList.Add(new List<string>() { "55#53#54", "16#15#15", "13#12#12" });
            weightList.Add(new List<string>() { "58#58#56", "16#15#16", "14#12#13" });
            weightList.Add(new List<string>() { "62#57#59", "17#15#16", "15#12#13" });
            weightList.Add(new List<string>() { "66#60#62", "17#15#16", "16#13#13" });
            weightList.Add(new List<string>() { "71#63#66", "18#16#16", "17#13#14" });
            weightList.Add(new List<string>() { "77#66#70", "19#16#17", "18#13#14" });
            weightList.Add(new List<string>() { "83#70#75", "20#16#17", "20#13#14" });
            weightList.Add(new List<string>() { "90#74#80", "21#16#17", "21#13#15" });
            weightList.Add(new List<string>() { "98#79#86", "22#16#18", "23#14#15" });
            weightList.Add(new List<string>() { "106#84#92", "23#17#18", "25#14#16" });
            weightList.Add(new List<string>() { "115#89#99", "25#17#19", "27#14#17" });
            weightList.Add(new List<string>() { "125#95#106", "26#17#20", "29#15#17" });
            weightList.Add(new List<string>() { "135#101#114", "28#18#20", "32#15#18" });
            weightList.Add(new List<string>() { "146#108#122", "29#18#21", "34#15#19" });
            weightList.Add(new List<string>() { "158#115#131", "31#18#21", "37#16#20" });
            weightList.Add(new List<string>() { "170#122#140", "33#19#22", "40#16#21" });
            weightList.Add(new List<string>() { "183#130#150", "35#19#23", "43#16#22" });
            weightList.Add(new List<string>() { "197#138#160", "37#19#24", "46#17#23" });
            weightList.Add(new List<string>() { "211#147#171", "39#20#25", "49#17#24" });
            weightList.Add(new List<string>() { "226#156#182", "41#20#26", "53#18#25" });
            weightList.Add(new List<string>() { "242#165#194", "44#21#27", "56#18#26" });
            weightList.Add(new List<string>() { "258#175#206", "46#21#28", "60#19#27" });
            weightList.Add(new List<string>() { "275#185#219", "49#22#29", "64#20#28" });
            weightList.Add(new List<string>() { "293#196#232", "51#22#30", "68#20#29" });
            weightList.Add(new List<string>() { "311#207#246", "54#23#31", "72#21#31" });
            weightList.Add(new List<string>() { "330#218#260", "57#23#32", "77#21#32" });
            weightList.Add(new List<string>() { "350#230#275", "60#24#33", "81#22#33" });
            weightList.Add(new List<string>() { "370#242#290", "63#25#34", "86#23#35" });
            weightList.Add(new List<string>() { "391#255#306", "66#25#35", "91#23#36" });
            weightList.Add(new List<string>() { "413#268#322", "69#26#37", "96#24#38" });
            weightList.Add(new List<string>() { "435#281#339", "73#27#38", "101#25#40" });
            weightList.Add(new List<string>() { "458#295#356", "76#27#40", "106#26#41" });
            weightList.Add(new List<string>() { "482#309#374", "80#28#41", "112#26#43" });
            weightList.Add(new List<string>() { "506#324#392", "83#29#42", "117#27#45" });
            weightList.Add(new List<string>() { "531#339#411", "87#29#44", "123#28#46" });
            weightList.Add(new List<string>() { "557#354#430", "91#30#45", "129#29#48" });
            weightList.Add(new List<string>() { "583#370#450", "95#31#47", "135#30#50" });
            weightList.Add(new List<string>() { "610#386#470", "99#32#49", "141#31#52" });
            weightList.Add(new List<string>() { "638#403#491", "103#33#50", "148#32#54" });
            weightList.Add(new List<string>() { "666#420#512", "107#33#52", "154#33#56" });
            weightList.Add(new List<string>() { "695#437#534", "112#34#54", "161#34#58" });
            weightList.Add(new List<string>() { "725#455#556", "116#35#56", "168#35#60" });
            weightList.Add(new List<string>() { "755#473#579", "121#36#57", "175#36#62" });
            weightList.Add(new List<string>() { "786#492#602", "125#37#59", "182#37#65" });
            weightList.Add(new List<string>() { "818#511#626", "130#38#61", "189#38#67" });
            weightList.Add(new List<string>() { "850#530#650", "135#39#63", "197#39#69" });
            weightList.Add(new List<string>() { "883#550#675", "140#40#65", "204#40#72" });
        }
    }
}
