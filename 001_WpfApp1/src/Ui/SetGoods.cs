/*
 * Reads two text lists from the given folder and stamps their data into two Excel sheets under its
 * Data subfolder. executeXml runs four steps in a fixed order. First ItemRuleList.txt fills
 * suitDictionary and GameLogItemNameList.txt fills gameLogDic. Then cfg_equip.xls and cfg_item.xls
 * are each matched row by row against both dictionaries by the name in column 1, and saved. Each
 * step returns an empty string on success or a message; the first message ends the run and is
 * returned, so later files stay untouched while a sheet already saved stays saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetGoods
    {
        /// <summary>
        /// Maps an item name (first field) to all whitespace-separated fields of its
        /// ItemRuleList.txt line, with the name kept at index 0; GetGoodMes reads from index 1.
        /// </summary>
        public Dictionary<string, string[]> suitDictionary; //套装
        /// <summary>
        /// Used as a set of names from GameLogItemNameList.txt; only the keys matter, and every
        /// value is true.
        /// </summary>
        public Dictionary<string, bool> gameLogDic; //聊天栏显示 //GameLogItemNameList.txt
        private string usePath;
        private string xmlPath;

        /// <summary>
        /// Both readers must run before the sheet steps, because SetEquipXls and SetItemXls look
        /// names up in the dictionaries the readers build.
        /// </summary>
        public string executeXml(string inPath)
        {
            usePath = inPath;
            xmlPath = System.IO.Path.Combine(inPath, "Data");

            var text = ReadTxtMes1();
            if (text != string.Empty)
            {
                return text;
            }
            text = ReadTxtMes2();
            if (text != string.Empty)
            {
                return text;
            }
            text = SetEquipXls();
            if (text != string.Empty)
            {
                return text;
            }
            text = SetItemXls();
            if (text != string.Empty)
            {
                return text;
            }
            return "导出成功！";
        }

        private string ReadTxtMes1()
        {
            // Rebuilt on every call, so a second run does not keep names from an earlier folder.
            suitDictionary = new Dictionary<string, string[]>();
            var path = System.IO.Path.Combine(usePath, "ItemRuleList.txt");
            if (!System.IO.File.Exists(path))
            {
                return "缺少" + path;
            }
            string readText = System.IO.File.ReadAllText(path, System.Text.Encoding.Default);
            // Lines are split on CRLF only, and empty lines are dropped, so text[0] below always
            // exists; a file with bare LF line ends reads as a single line.
            string[] array = readText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string text in array)
            {
                if (text[0].ToString() != ";")
                {
                    // Fields may be separated by any run of spaces or tabs. Lines with fewer than
                    // eight fields are ignored, and when a name repeats only its first line is
                    // kept.
                    var padding = System.Text.RegularExpressions.Regex.Split(text, "[ \\t]+");
                    if (padding.Length >= 8)
                    {
                        if (!suitDictionary.TryGetValue(padding[0], out string[] t))
                        {
                            suitDictionary.Add(padding[0], padding);
                        }
                    }
                }
            }
            return string.Empty;
        }
        private string ReadTxtMes2()
        {
            gameLogDic = new Dictionary<string, bool>();
            var path = System.IO.Path.Combine(usePath, "GameLogItemNameList.txt");
            if (!System.IO.File.Exists(path))
            {
                return "缺少" + path;
            }
            string readText = System.IO.File.ReadAllText(path, System.Text.Encoding.Default);
            string[] array = readText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string text in array)
            {
                if (text[0].ToString() != ";")
                {
                    // Lines starting with ';' or '=' are skipped; any other line is taken whole as
                    // a name, trailing spaces included, and duplicates are ignored.
                    if (text[0].ToString() != "=")
                    {
                        if (!gameLogDic.TryGetValue(text, out bool t))
                        {
                            gameLogDic.Add(text, true);
                        }
                    }
                }
            }
            return string.Empty;
        }
        private string SetEquipXls()
        {
            var xmlFile = System.IO.Path.Combine(xmlPath, "cfg_equip.xls");
            // Reading, editing and saving all sit inside the try, so any exception, including a
            // missing file, is reported as the file being in use.
            NPOIHelper helper = new NPOIHelper(xmlFile);
            try
            {
                var sheet = helper.ReadXml();
                // Every row up to LastRowNum is checked, header rows included; a row only changes
                // when its column 1 text equals a key exactly.
                for (var a = 0; a <= sheet.LastRowNum; a++)
                {
                    var row = sheet.GetRow(a);
                    if (row != null && row.GetCell(1) != null)
                    {
                        var val = row.GetCell(1).ToString();
                        //是否在套装
                        if (suitDictionary.TryGetValue(val, out string[] t))
                        {
                            var goodMes = GetGoodMes(t);
                            // Column 17 receives the flag list and column 27 receives 1; rows
                            // matching neither dictionary are left as they were.
                            helper.setCellValue(a, 17, goodMes);
                        }
                        //是否在聊天栏显示
                        if (gameLogDic.TryGetValue(val, out bool t2))
                        {
                            helper.setCellValue(a, 27, 1);
                        }
                    }
                }
                // Saved once, after all rows are processed.
                helper.WriteXml();
            }
            catch (Exception)
            {
                return xmlFile + " 被占用";
            }
            return string.Empty;
        }
        private string SetItemXls()
        {
            var xmlFile = System.IO.Path.Combine(xmlPath, "cfg_item.xls");
            NPOIHelper helper = new NPOIHelper(xmlFile);
            try
            {
                // Same pass as SetEquipXls, applied to cfg_item.xls with the same columns 17 and
                // 27.
                var sheet = helper.ReadXml();
                for (var a = 0; a <= sheet.LastRowNum; a++)
                {
                    var row = sheet.GetRow(a);
                    if (row != null && row.GetCell(1) != null)
                    {
                        var val = row.GetCell(1).ToString();
                        //是否在套装
                        if (suitDictionary.TryGetValue(val, out string[] t))
                        {
                            var goodMes = GetGoodMes(t);
                            helper.setCellValue(a, 17, goodMes);
                        }
                        //是否在聊天栏显示
                        if (gameLogDic.TryGetValue(val, out bool t2))
                        {
                            helper.setCellValue(a, 27, 1);
                        }
                    }
                }
                helper.WriteXml();
            }
            catch (Exception)
            {
                return xmlFile + " 被占用";
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a '|'-joined list of the field positions, counting from 1, whose text is not "0".
        /// For fields ["Ring","0","1","0","3","0","0","1"] it yields "2|4|7". If every field after
        /// the name is "0", the result is an empty string, and that is what gets written.
        /// </summary>
        private string GetGoodMes(string[] strList)
        {
            string putString = string.Empty;
            for (var b = 1; b < strList.Length; b++)
            {
                if (strList[b] != "0")
                {
                    if (putString != string.Empty)
                    {
                        putString += "|" + b.ToString();
                    }
                    else
                    {
                        putString += b.ToString();
                    }
                }
            }
            return putString;
        }
    }
}
