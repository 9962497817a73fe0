/*
 * Reads MerChant.txt into a table keyed by first column and writes Data/cfg_npclist.xls with one
 * numbered row per key. ReadGroupItemList must run first because SetCfgSuitXls only walks the
 * table it fills. Only the first line for each key is kept, and lines with fewer than seven fields
 * are ignored.
 */
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetNpc
    {
        public Dictionary<string, string[]> suitDictionary;

        string usePath;
        string xmlPath;

        public string executeXml(string inPath)
        {
            usePath = inPath;
            this.xmlPath = Path.Combine(inPath, "Data");
            var errInfo = ReadGroupItemList();
            if (errInfo != string.Empty)
            {
                return errInfo;
            }

            // On success SetCfgSuitXls returns the success text with the workbook path, which is
            // not empty, so executeXml returns that text.
            var errInfo2 = SetCfgSuitXls();
            if (errInfo2 != string.Empty)
            {
                return errInfo2;
            }


            return "导出成功！";
        }

        private string ReadGroupItemList()
        {
            // The table is rebuilt on each run.
            suitDictionary = new Dictionary<string, string[]>();
            var filePath = Path.Combine(usePath, "MerChant.txt");
            if (!File.Exists(filePath))
            {
                return "缺少" + filePath;
            }
            var datas = File.ReadAllText(filePath, Encoding.Default);
            // CRLF separates lines, and blank lines are dropped, so item[0] exists.
            var lines = datas.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in lines)
            {
                if (item[0].ToString() == ";")
                {
                    continue;
                }
                // Fields are separated by runs of spaces or tabs; leading whitespace produces an
                // empty first field.
                var tempArr = Regex.Split(item, "[ \\t]+");
                if (tempArr.Length < 7)
                {
                    continue;
                }
                string[] tempDic2;
                // A repeated first field keeps the earlier line and ignores the later one.
                if (suitDictionary.TryGetValue(tempArr[0], out tempDic2))
                {
                    continue;
                }
                suitDictionary.Add(tempArr[0], tempArr);
            }
            return string.Empty;
        }

        private string SetCfgSuitXls()
        {
            var sourceFilePath = Path.Combine(xmlPath, "cfg_npclist.xls");
            var np = new NPOIHelper(sourceFilePath);
            np.CreateXml("Sheet1");
            np.setCellValue(0, 0, "id");
            np.setCellValue(0, 1, "sScript");
            np.setCellValue(0, 2, "sMapName");
            np.setCellValue(0, 3, "sX");
            np.setCellValue(0, 4, "sY");
            np.setCellValue(0, 5, "sName");
            np.setCellValue(0, 6, "sFlag");
            np.setCellValue(0, 7, "sAppr");
            np.setCellValue(0, 8, "sIsCalste");
            np.setCellValue(0, 9, "sCanMove");
            np.setCellValue(0, 10, "sMoveTime");
            np.setCellValue(0, 11, "sChgColor");
            np.setCellValue(0, 12, "sChgColorTime");

            // Row 0 is the header, so the first entry goes to row 1 with id 1, and the id rises by
            // one per entry.
            int i = 1;
            foreach (var suit in suitDictionary)
            {
                int j = i;
                var str = suit.Value[1];
                int temInt;
                // The map name is lowered unless it is a whole number. For example, "MapA" becomes
                // "mapa" while "3" stays "3".
                if (!int.TryParse(str, out temInt))
                {
                    str = str.ToLower();
                }
                // Fields 0–6 go to columns 1–7, field 7 (if present) goes to column 8, and any
                // later fields are dropped. Columns 9–12 get only their header.
                np.setCellValue(j, 0, i);
                np.setCellValue(j, 1, suit.Value[0]);
                np.setCellValue(j, 2, str);
                np.setCellValue(j, 3, suit.Value[2]);
                np.setCellValue(j, 4, suit.Value[3]);
                np.setCellValue(j, 5, suit.Value[4]);
                np.setCellValue(j, 6, suit.Value[5]);
                np.setCellValue(j, 7, suit.Value[6]);
                if (suit.Value.Length > 7)
                {
                    np.setCellValue(j, 8, suit.Value[7]);
                }
                i++;
            }
            // Any exception from WriteXml is reported as a message containing the workbook path.
            try
            {
                np.WriteXml();
            }
            catch (System.Exception)
            {
                return sourceFilePath + " 被占用";
            }
            return "导出成功" + "\r\n" + sourceFilePath;
        }
    }
}
