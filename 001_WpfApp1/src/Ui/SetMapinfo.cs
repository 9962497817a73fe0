/*
 * Rewrites the data rows of cfg_mapinfo.xls from the map connection lines in MapInfo.txt; both
 * files sit under Mir200\Envir of the given folder. Execute checks that the folder and both files
 * exist, then calls ExportXls. ExportXls returns nothing, so it reports failure only through the
 * showError field. It clears the sheet's non-comment rows, inserts one row per connection line
 * where the first cleared row was, and saves.
 */
using System;
using System.IO;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetMapinfo
    {
        /// <summary>
        /// Holds the success text until ExportXls replaces it with an error; Execute compares
        /// against that text to tell the two cases apart.
        /// </summary>
        string showError;
        public string Execute(string inPath)
        {
            showError = "导出成功！";
            if (!Directory.Exists(inPath)) {
                return "导入目录不存在";
            }
            var txtPath = Path.Combine(inPath, "Mir200\\Envir\\MapInfo.txt");
            if (!System.IO.File.Exists(txtPath))
            {
                return "未找到" + txtPath;
            }
            var xlsPath = Path.Combine(inPath, "Mir200\\Envir\\Data\\cfg_mapinfo.xls");
            if (!System.IO.File.Exists(xlsPath))
            {
                return "未找到" + xlsPath;
            }
            ExportXls(txtPath, xlsPath);
            if (showError != "导出成功！")
            {
                return showError;
            }

            // Success returns a different message that also names the written file.
            return "导出成功\r\n"+ xlsPath;
        }

        private void ExportXls(string txtPath, string xlsPath)
        {
            NPOIHelper helper = new NPOIHelper(xlsPath);
            try
            {
                //定位
                var rowInt = -1;
                var sheet = helper.ReadXml();
                // Rows are scanned from the top until the first missing row or empty first cell.
                // Rows whose first cell holds "//" are kept as comments. Every other row is handed
                // to RemoveRow, and the first one's index becomes the insert position.
                for (var a = 0; a <= sheet.LastRowNum; a++)
                {
                    var row = sheet.GetRow(a);
                    if (row == null || row.GetCell(0)==null)
                    {
                        break;
                    }
                    if (!row.GetCell(0).ToString().Contains("//"))
                    {
                        if (rowInt == -1)
                        {
                            rowInt = a;
                        }
                        helper.RemoveRow(a);
                    }
                }
                // When no data row was found, new rows go after the last row of the sheet.
                if(rowInt == -1)
                {
                    rowInt = sheet.LastRowNum +1;
                }

                var textFile = File.ReadAllText(txtPath, System.Text.Encoding.Default);
                string[] textFileSplit = textFile.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                for (var a = 0; a < textFileSplit.Length; a++)
                {
                    if (textFileSplit[a][0].ToString() != ";")
                    {
                        if (textFileSplit[a].Contains("->"))
                        {
                            // Commas become spaces, so a line like "0 330,330 -> 1 100,100" splits
                            // into seven tokens: source map, x, y, the arrow, target map, x, y.
                            // Lines without "->" are skipped.
                            var text = textFileSplit[a].Replace(",", " ");
                            var padding = text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                            if (padding.Length == 5)
                            {
                                var first = padding[1].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                var last = padding[4].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                if (first.Length >= 2 && last.Length >= 2)
                                {
                                    helper.InsertRow2(rowInt, 1);
                                    helper.setCellString(rowInt, 0, padding[0].ToLower());
                                    helper.setCellValue(rowInt, 1, first[0]);
                                    helper.setCellValue(rowInt, 2, first[1]);
                                    helper.setCellString(rowInt, 4, padding[3].ToLower());
                                    helper.setCellValue(rowInt, 5, last[0]);
                                    helper.setCellValue(rowInt, 6, last[1]);
                                    rowInt++;
                                }
                            }
                            else if (padding.Length == 7)
                            {
                                // Each connection gets a new row at rowInt, and rowInt then
                                // advances so rows keep the file's order. Map names are
                                // lower-cased and column 3 is left unset.
                                helper.InsertRow2(rowInt, 1);
                                helper.setCellString(rowInt, 0, padding[0].ToLower());
                                helper.setCellValue(rowInt, 1, padding[1]);
                                helper.setCellValue(rowInt, 2, padding[2]);
                                helper.setCellString(rowInt, 4, padding[4].ToLower());
                                helper.setCellValue(rowInt, 5, padding[5]);
                                helper.setCellValue(rowInt, 6, padding[6]);
                                rowInt++;
                            }
                        }
                    }
                }
                helper.WriteXml();
            }
            catch (Exception)
            {
                // Any exception in reading, editing or saving ends up as this message, which
                // Execute returns.
                showError = xlsPath + " 读取失败";
            }
        }
    }
}
