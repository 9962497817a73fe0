/*
 * Builds a newly created Data/cfg_suit.xls from GroupItemList.txt and TzItemDescList.txt in the
 * input folder. Suit lines are read first into suitDictionary, keyed by their item-list column and
 * holding nine slots, the last reserved for a remark. Remark lines are then converted to tagged
 * text and stored into slot 8 of each suit whose key matches a name taken from the remark line.
 * When writing, the attribute columns are re-encoded through groupDictionary, so
 * SetGroupDictionary and ReadGroupItemList must both run before SetCfgSuitXls, and
 * ReadGroupItemList before ReadTxtDir because it creates the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WpfApp1.tools;

namespace WpfApp1.Ui
{


    class SetSuit
    {
        string usePath;
        string xmlPath;
        /// <summary>
        /// Maps a 1-based position in a "|"-separated attribute list to an output attribute id;
        /// position 3 maps to "10".
        /// </summary>
        public Dictionary<int, string> groupDictionary;
        /// <summary>
        /// Key is column 3 of a GroupItemList line; the array holds columns 0–7 plus the remark in
        /// slot 8.
        /// </summary>
        public Dictionary<string, string[]> suitDictionary;
        public string executeXml(string inPath)
        {
            usePath = inPath;
            xmlPath = Path.Combine(inPath, "Data");
            SetGroupDictionary();
            string outMes = ReadGroupItemList();// 读出套装集合
            if (outMes != string.Empty) return outMes;
            // The returned text is not checked, so a missing remark file only leaves the Notes
            // column empty.
            ReadTxtDir("TzItemDescList.txt");// 读出备注
            outMes = SetCfgSuitXls();
            if (outMes != string.Empty) return outMes;
            return "导出成功！";
        }

        /// <summary>
        /// Parses "names:remark" lines, splitting at the first ':'. The colour conversion mirrors
        /// SetRemark but without a type suffix and with a backslash after every fragment, and the
        /// result is prefixed with the names part and ':'.
        /// </summary>
        string ReadTxtDir(string txtName)
        {
            string txtPath = Path.Combine(usePath, txtName);
            if (!File.Exists(txtPath)) return "缺少" + txtPath;
            string[] txtDir = File.ReadAllText(txtPath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var outStr in txtDir)
            {
                string saveStr = string.Empty;
                string[] splitStr = outStr.Split(new string[] { ":" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (splitStr.Length >= 2)
                {
                    string remarkStr = splitStr[1].Trim();
                    remarkStr += "\\";
                    if (remarkStr.Contains("FCOLOR="))
                    {
                        string regexVal = "{([^{}]*)}";// {}
                        MatchCollection col = Regex.Matches(remarkStr, regexVal);
                        foreach (Match mch in col)
                        {
                            if (mch.Groups.Count > 1)
                            {
                                saveStr += "<" + mch.Groups[1].Value + ">" + "\\";
                            }
                        }
                    }
                    else
                    {
                        string regexVal = @"([\d]+)/([^/\\]*)/|([\d]+)/([^/\\]*)\\";
                        MatchCollection col = Regex.Matches(remarkStr, regexVal);
                        foreach (Match mch in col)
                        {
                            if (mch.Groups.Count > 3)
                            {
                                if (!string.IsNullOrWhiteSpace(mch.Groups[2].Value) && mch.Groups[2].Value != "-")
                                    saveStr += "<" + mch.Groups[2].Value + "/FCOLOR=" + mch.Groups[1].Value + ">" + "\\";
                                else if (!string.IsNullOrWhiteSpace(mch.Groups[4].Value) && mch.Groups[4].Value != "-")
                                    saveStr += "<" + mch.Groups[4].Value + "/FCOLOR=" + mch.Groups[3].Value + ">" + "\\";
                            }
                        }
                    }
                    saveStr = splitStr[0] + ":" + saveStr;
                    string outNameStr = string.Empty;
                    // Each '|' piece that holds a CJK character and not "套装" is a key candidate;
                    // pieces with '/' contribute their part after the first '/', which is also
                    // joined into outNameStr. Example: "A|x/甲|x/乙" tries "甲", "乙", then "甲|乙".
                    string[] nameCol = splitStr[0].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var col in nameCol)
                    {
                        if (IsChina(col) && !col.Contains("套装"))
                        {
                            if (col.Contains("/"))
                            {
                                string[] outCol = col.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                                if (outCol.Length > 1)
                                {
                                    SaveSuitDictionary(outCol[1], saveStr);
                                    if (string.IsNullOrEmpty(outNameStr)) { outNameStr += outCol[1]; }
                                    else { outNameStr += "|" + outCol[1]; }
                                }
                            }
                            else
                            {
                                SaveSuitDictionary(col, saveStr);
                            }
                        }
                    }

                    // The joined name lets a remark match a suit whose key lists several names.
                    SaveSuitDictionary(outNameStr, saveStr);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// The first argument is the lookup key and the second the text stored in slot 8. Only
        /// suits already read are updated, and a later matching remark replaces an earlier one.
        /// </summary>
        void SaveSuitDictionary(string saveStr, string outStr)
        {
            string[] editStr;
            if (suitDictionary.TryGetValue(saveStr, out editStr))
            {
                if (editStr.Length > 8)
                {
                    editStr[8] = outStr;
                }
            }
        }
        string ReadGroupItemList()
        {
            suitDictionary = new Dictionary<string, string[]>();
            string path = Path.Combine(usePath, "GroupItemList.txt");
            if (!File.Exists(path)) return "缺少" + path;
            string[] txtDir = File.ReadAllText(path, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var outStr in txtDir)
            {
                // Columns are split on runs of spaces or runs of tabs; lines with fewer than eight
                // fields are skipped.
                string[] splitStr = Regex.Split(outStr, "[ ]+|[\\t]+");

                if (splitStr.Length >= 8)
                {
                    string[] tmpVal;
                    // When two lines share a key, the first one is kept.
                    if (suitDictionary.TryGetValue(splitStr[3], out tmpVal) == false)
                    {
                        suitDictionary.Add(splitStr[3], new string[] { splitStr[0], splitStr[1], splitStr[2], splitStr[3], splitStr[4], splitStr[5], splitStr[6], splitStr[7], "" });
                    }
                }
            }
            return string.Empty;
        }

        string SetCfgSuitXls()
        {
            string outPathName = Path.Combine(xmlPath, "cfg_suit.xls");
            NPOIHelper npoi = new NPOIHelper(outPathName);
            var sheet = npoi.CreateXml("Sheet1");

            // Widths are in 1/256 of a character, so 5120 is 20 characters and 25600 is 100.
            sheet.SetColumnWidth(1, 5120);
            sheet.SetColumnWidth(3, 5120);
            sheet.SetColumnWidth(4, 6400);
            sheet.SetColumnWidth(5, 6400);
            sheet.SetColumnWidth(6, 6400);
            sheet.SetColumnWidth(7, 7680);
            sheet.SetColumnWidth(8, 25600);

            npoi.setCellValue(0, 0, "//;套装编号");
            npoi.setCellValue(0, 1, "套装说明");
            npoi.setCellValue(0, 2, "套装数量");
            npoi.setCellValue(0, 3, "套装物品/物品名称|物品名称|");
            npoi.setCellValue(0, 4, "增加属性点/对应属性表属性");
            npoi.setCellValue(0, 5, "增加百分比/对应属性表属性");
            npoi.setCellValue(0, 6, "特殊属性/特殊属性查看说明书介绍");
            npoi.setCellValue(0, 7, "套装提示 250/253|前背景色/后背景色");
            npoi.setCellValue(0, 8, "套装备注/具体设置查看说明书介绍");

            npoi.setCellValue(1, 0, "Idx");
            npoi.setCellValue(1, 1, "Package");
            npoi.setCellValue(1, 2, "Number");
            npoi.setCellValue(1, 3, "Kititems");
            npoi.setCellValue(1, 4, "attribute");
            npoi.setCellValue(1, 5, "percent");
            npoi.setCellValue(1, 6, "Special");
            npoi.setCellValue(1, 7, "prompt");
            npoi.setCellValue(1, 8, "Notes");

            // Rows 0 and 1 are headers, so suits start at row 2.
            int row = 1;
            foreach (KeyValuePair<string, string[]> kv in suitDictionary)
            {
                int outRow = row + 1;
                // Slot 4 feeds Special, slot 5 percent and slot 6 attribute; slots 1 and 2 are
                // written swapped into Number and Package.
                string specialStr = GetSpecial1(kv.Value[4]);
                string percentStr = GetSpecial2(kv.Value[5]);
                string attributeStr = GetSpecial2(kv.Value[6]);
                // A non-empty prompt gets the "250/235|" colour prefix; an empty one stays empty.
                string promptStr = string.IsNullOrEmpty(kv.Value[7]) ? string.Empty : "250/235|" + kv.Value[7];

                npoi.setCellValue(outRow, 0, kv.Value[0]);
                npoi.setCellValue(outRow, 1, kv.Value[2]);
                npoi.setCellValue(outRow, 2, kv.Value[1]);
                npoi.setCellValue(outRow, 3, kv.Value[3]);
                npoi.setCellValue(outRow, 4, attributeStr);
                npoi.setCellValue(outRow, 5, percentStr);
                npoi.setCellValue(outRow, 6, specialStr);
                npoi.setCellValue(outRow, 7, promptStr);
                npoi.setCellValue(outRow, 8, kv.Value[8]);

                row++;
            }
            try
            {
                npoi.WriteXml();
            }
            catch (Exception ex)
            {
                return outPathName + " 被占用";
            }
            return string.Empty;
        }

        /// <summary>
        /// Emits a running 1-based counter for each non-zero entry, skipping 0-based positions 7
        /// and 13, so the output counts entries rather than naming positions: "0|5|3" gives "1|2".
        /// </summary>
        string GetSpecial1(string inStr)
        {
            string outStr = string.Empty;
            string[] xx = inStr.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            int num = 1;
            for (int i = 0; i < xx.Length; i++)
            {
                if (xx[i] != "0" && i != 7 && i != 13) // 金币袋和锁定属性跳过
                {
                    if (outStr != string.Empty) outStr += "|" + num.ToString();
                    else outStr += num.ToString();
                    num++;
                }
            }
            return outStr;
        }
        void SetGroupDictionary()
        {
            groupDictionary = new Dictionary<int, string>();
            groupDictionary.Add(1, "1");
            groupDictionary.Add(2, "2");
            groupDictionary.Add(3, "10");
            groupDictionary.Add(4, "12");
            groupDictionary.Add(5, "4");
            groupDictionary.Add(6, "6");
            groupDictionary.Add(7, "8");
            groupDictionary.Add(8, "13");
            groupDictionary.Add(9, "14");
            groupDictionary.Add(10, "15");
            groupDictionary.Add(11, "16");
            groupDictionary.Add(12, "17");
            groupDictionary.Add(13, "18");
            groupDictionary.Add(14, "19");
            groupDictionary.Add(15, "9");
            groupDictionary.Add(16, "11");
            groupDictionary.Add(17, "3");
            groupDictionary.Add(18, "5");
            groupDictionary.Add(19, "7");
        }
        /// <summary>
        /// For each non-zero entry at 1-based position p emits "id#value" with id from
        /// groupDictionary; positions past 19 are dropped. Example: "0|7|0|2" gives "2#7|12#2".
        /// </summary>
        string GetSpecial2(string inStr)
        {
            string outStr = string.Empty;
            string[] xx = inStr.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < xx.Length; i++)
            {
                if (xx[i] != "0")
                {
                    if (groupDictionary.TryGetValue(i + 1, out string outValue))
                    {
                        if (outStr != string.Empty) outStr += "|" + outValue + "#" + xx[i];
                        else outStr += outValue + "#" + xx[i];
                    }
                }
            }
            return outStr;
        }
        /// <summary>
        /// Returns true as soon as one character falls in U+4E00–U+9FA5; an empty string gives
        /// false.
        /// </summary>
        public bool IsChina(string CString)
        {
            string str = CString;
            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                //判断是否为汉字
                System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(@"^[\u4e00-\u9fa5]$");
                if (regex1.IsMatch(ch.ToString()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
