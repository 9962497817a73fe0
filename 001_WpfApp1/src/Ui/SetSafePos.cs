/*
 * Gathers points from StartPoint.txt and SafeZone.txt in the input folder and writes each as a
 * square region into a newly created Data/cfg_startpoint.xls. Each point carries a map id, a
 * centre and a half-size, from which the four corners are derived. Either text file may be absent,
 * in which case it contributes no rows. The output workbook is built from scratch, so the earlier
 * sheet content is replaced, and the result is a success text with the path or an in-use message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetSafePos
    {
        string xmlPath;
        public string executeXml(string inPath)
        {
            xmlPath = Path.Combine(inPath, "Data");
            // Points keep file order: all start points first, then safe zones.
            List<SavePosMes> saveList = new List<SavePosMes>();
            string saifeSavePoint = Path.Combine(inPath, "StartPoint.txt");
            if (File.Exists(saifeSavePoint))
            {
                string[] txtDir = File.ReadAllText(saifeSavePoint, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var outStr in txtDir)
                {
                    // Lines starting with ';' are comments; empty lines were already removed by
                    // the split, so indexing [0] has a character.
                    if (outStr[0].ToString() != ";")
                    {
                        // Runs of spaces become one tab so space- and tab-separated columns split
                        // the same way.
                        Regex reg = new Regex("( +)");
                        var outStr2 = reg.Replace(outStr, "\t"); // 将空格转换回制表符

                        string[] splitStr = outStr2.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                        // Needs at least five columns: map, x, y, an ignored column, then
                        // half-size. Example: "0 330 330 0 10" gives map "0", centre (330,330),
                        // half-size 10.
                        if (splitStr.Length > 4)
                        {
                            SavePosMes savePosMes = new SavePosMes(splitStr[1], splitStr[2], splitStr[4]);
                            savePosMes.map = splitStr[0];// 还是保持原始地图编号
                            saveList.Add(savePosMes);
                        }
                    }
                }
            }


            string safeZone = Path.Combine(inPath, "SafeZone.txt");
            if (File.Exists(safeZone))
            {
                string[] txtDir = File.ReadAllText(safeZone, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var outStr in txtDir)
                {
                    if (outStr[0].ToString() != ";")
                    {
                        // Quotes are stripped and commas also separate columns in this file.
                        var outStr2 = outStr.Replace("\"", "");

                        Regex reg = new Regex("( +)");
                        outStr2 = reg.Replace(outStr2, "\t"); // 将空格转换回制表符

                        string[] splitStr = outStr2.Split(new string[] { " ", "\t", "," }, StringSplitOptions.RemoveEmptyEntries);
                        // Column 0 is ignored; column 1 is the map, 2–3 the centre, 4 the
                        // half-size, and only lines whose column 5 is exactly "SAFE" are kept.
                        if (splitStr.Length >= 6)
                        {
                            if (splitStr[5] != "SAFE")
                            {
                                continue;
                            }
                            SavePosMes savePosMes = new SavePosMes(splitStr[2], splitStr[3], splitStr[4]);
                            savePosMes.map = splitStr[1];// 还是保持原始地图编号
                            saveList.Add(savePosMes);
                        }
                    }
                }
            }

            string outPathName = Path.Combine(xmlPath, "cfg_startpoint.xls");
            NPOIHelper npoi = new NPOIHelper(outPathName);
            npoi.CreateXml("Sheet1");
            // Rows 0 and 1 are header rows, so point rows start at row 2.
            npoi.setCellValue(0, 0, "//起始点和安全区,填的点的顺序为：左上、左下、右下、右上，道时针方向，填错不会画安全区");
            npoi.setCellValue(1, 0, "//地图编号");
            npoi.setCellValue(1, 1, "X1"); npoi.setCellValue(1, 2, "Y1"); npoi.setCellValue(1, 3, "X2"); npoi.setCellValue(1, 4, "Y2"); npoi.setCellValue(1, 5, "X3"); npoi.setCellValue(1, 6, "Y3"); npoi.setCellValue(1, 7, "X4"); npoi.setCellValue(1, 8, "Y4"); npoi.setCellValue(1, 9, "类型"); npoi.setCellValue(1, 10, "中心点x"); npoi.setCellValue(1, 11, "中心点y");

            int num = 1;
            foreach (var save in saveList)
            {
                int row = num + 1, cha = save.cha, relX = save.relX, relY = save.relY;

                npoi.setCellValue(row, 0, save.map);
                // Region type column is always 3 for every exported point.
                npoi.setCellValue(row, 9, 3);
                npoi.setCellValue(row, 10, relX);
                npoi.setCellValue(row, 11, relY);
                // Corners follow the header's order top-left, bottom-left, bottom-right,
                // top-right: centre (330,330) with half-size 10 gives (320,320), (320,340),
                // (340,340), (340,320).
                npoi.setCellValue(row, 1, relX - cha);
                npoi.setCellValue(row, 2, relY - cha);
                npoi.setCellValue(row, 3, relX - cha);
                npoi.setCellValue(row, 4, relY + cha);
                npoi.setCellValue(row, 5, relX + cha);
                npoi.setCellValue(row, 6, relY + cha);
                npoi.setCellValue(row, 7, relX + cha);
                npoi.setCellValue(row, 8, relY - cha);
                num++;
            }
            try
            {
                npoi.WriteXml();
            }
            catch (Exception ex)
            {
                // Any write failure is reported as the file being in use; NPOIHelper has no backup
                // here since the workbook was created, not read.
                return outPathName + " 被占用";
            }
            return "导出成功\r\n"+ outPathName;
        }
    }
    /// <summary>
    /// One point: constructor parses x, y and half-size from text, with unparsable values left as 0
    /// by int.TryParse; map is set by the caller.
    /// </summary>
    class SavePosMes
    {
        public string map;
        public int cha;
        public int relX;
        public int relY;
        public SavePosMes(string _relX, string _relY, string _cha)
        {
            int.TryParse(_relX, out relX);
            int.TryParse(_relY, out relY);
            int.TryParse(_cha, out cha);
        }
    }
}
