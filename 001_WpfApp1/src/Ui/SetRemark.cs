/*
 * Builds a map from item key to a tagged remark string by parsing three remark text files in the
 * input folder, then writes each matched entry into column 20 of the first sheet of
 * Data/cfg_equip.xls and Data/cfg_item.xls. executeXml sets both paths and creates a new
 * dictionary before any parsing, so the readers must run after it. A file read later adds its
 * remarks after those already stored for the same key. The first failing sheet write stops the run
 * and its message is returned; otherwise a success text is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetRemark
    {
        /// <summary>
        /// Key is the text before the first '=' of a remark line; value is the joined
        /// "&lt;text...#type&gt;" fragments built from every line with that key.
        /// </summary>
        public Dictionary<string, string> equipDictionary;
        string usePath;
        string xmlPath;
        public string executeXml(string inPath)
        {
            usePath = inPath;
            xmlPath = Path.Combine(inPath, "Data");
            equipDictionary = new Dictionary<string, string>();
            // The second argument is stamped into each fragment as "#0" or "#1": the first file
            // gets 0, the other two get 1. The returned text is not checked here, so a missing
            // file only leaves its entries out.
            ReadTxtDir("ItemDescList.txt", 0);
            ReadTxtDir("ItemDescTopList.txt", 1);
            ReadTxtDir("DzitemDescList.txt", 1);
            string outMes = SetItemDescList();
            // Stops at the first failure, so cfg_item.xls is not touched when cfg_equip.xls could
            // not be written.
            if (outMes != string.Empty) return outMes;
            outMes = SetCfgItem();
            if (outMes != string.Empty) return outMes;
            return "导出成功！";
        }
        
        /// <summary>
        /// Parses "key=remark" lines; splitting into at most two parts keeps any later '=' (such as
        /// in FCOLOR=) inside the remark, and lines without a non-empty key and remark are skipped.
        /// </summary>
        string ReadTxtDir(string txtName,int remarkType)
        {
            string txtPath = Path.Combine(usePath, txtName);
            if (!File.Exists(txtPath)) return "缺少" + txtPath;
            string[] txtDir = File.ReadAllText(txtPath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var outStr in txtDir)
            {
                string saveStr = string.Empty;
                string[] splitStr = outStr.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (splitStr.Length >= 2)
                {
                    string remarkStr = splitStr[1].Trim();
                    // The appended backslash gives the last "color/text" segment an end mark, so
                    // the second regex alternative can match it. Example: "250/Hello/251/World"
                    // yields "<Hello/FCOLOR=250#0><World/FCOLOR=251#0>\" for type 0.
                    remarkStr += "\\";
                    // A remark that already has FCOLOR= is treated as brace blocks:
                    // "{A/FCOLOR=250}" becomes "<A/FCOLOR=250#1>\" for type 1.
                    if (remarkStr.Contains("FCOLOR="))
                    {
                        string regexVal = "{([^{}]*)}";// {}
                        MatchCollection col = Regex.Matches(remarkStr, regexVal);
                        foreach (Match mch in col)
                        {
                            if (mch.Groups.Count > 1)
                            {
                                saveStr += $"<{mch.Groups[1].Value}#{remarkType}>\\";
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
                                // Each match fills either groups 1–2 or groups 3–4; segments whose
                                // text is blank or a lone "-" produce nothing.
                                if (!string.IsNullOrWhiteSpace(mch.Groups[2].Value) && mch.Groups[2].Value != "-")
                                    saveStr += $"<{mch.Groups[2].Value}/FCOLOR={mch.Groups[1].Value}#{remarkType}>";
                                else if (!string.IsNullOrWhiteSpace(mch.Groups[4].Value) && mch.Groups[4].Value != "-")
                                    saveStr += $"<{mch.Groups[4].Value}/FCOLOR={mch.Groups[3].Value}#{remarkType}>\\";
                            }
                        }
                    }
                    string outStr2;

                    // Repeated keys, in one file or across files, accumulate by appending the new
                    // fragments to the stored value.
                    if (equipDictionary.TryGetValue(splitStr[0], out outStr2))
                    {
                        equipDictionary[splitStr[0]] = outStr2 + saveStr;
                    }
                    else
                    {
                        equipDictionary.Add(splitStr[0], saveStr);
                    }

                }
            }
            return string.Empty;
        }
        /// <summary>
        /// A missing cfg_equip.xls is not an error: the step is skipped and an empty message
        /// returned.
        /// </summary>
        string SetItemDescList()
        {
            string outPath = Path.Combine(xmlPath, "cfg_equip.xls");
            if (!File.Exists(outPath)) return string.Empty;

            try
            {
                NPOIHelper npoi = new NPOIHelper(outPath);
                var sheet = npoi.ReadXml();
                // LastRowNum is the zero-based index of the last row, hence the inclusive bound;
                // absent rows and rows without a column-1 cell are skipped.
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    var row = sheet.GetRow(i);
                    if(row != null && row.GetCell(1) != null)
                    {
                        string numb = row.GetCell(1).ToString();
                        string outStr;
                        if (equipDictionary.TryGetValue(numb, out outStr))
                        {
                            // The stored fragments pass through Util.GetNewRemark with argument 1;
                            // CreateCell(20) replaces whatever cell column 20 already held.
                            string outNew = Util.GetNewRemark(outStr, 1);
                            var cell = row.CreateCell(20);
                            cell.SetCellValue(outNew);
                        }
                    }
                }
                // Writes back to the same file; NPOIHelper restores its backup copy if this write
                // fails.
                npoi.WriteXml();
            }
            catch (Exception ex)
            {
                // Any exception from reading, editing or writing is reported as the file being in
                // use ("被占用").
                return outPath + " 被占用";
            }
            return string.Empty;
        }
        /// <summary>
        /// Same lookup and column-20 write as SetItemDescList, applied to Data/cfg_item.xls.
        /// </summary>
        string SetCfgItem()
        {
            string outPath = Path.Combine(xmlPath, "cfg_item.xls");
            if (!File.Exists(outPath)) return string.Empty;

            try
            {
                NPOIHelper npoi = new NPOIHelper(outPath);
                var sheet = npoi.ReadXml();
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    var row = sheet.GetRow(i);
                    if (row != null && row.GetCell(1) != null)
                    {
                        string numb = row.GetCell(1).ToString();
                        string outStr;
                        if (equipDictionary.TryGetValue(numb, out outStr))
                        {
                            string outNew = Util.GetNewRemark(outStr, 1);
                            var cell = row.CreateCell(20);
                            cell.SetCellValue(outNew);
                        }
                    }
                }
                npoi.WriteXml();
            }
            catch (Exception ex)
            {
                return outPath + " 被占用";
            }
            return string.Empty;
        }

    }
}
