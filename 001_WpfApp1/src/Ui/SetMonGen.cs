/*
 * Builds Data/cfg_mongen.xls from MonGen.txt and every .txt file under Mon_Def, after renaming the
 * .gen files there to .txt. Two header rows are written first, then one row for each data line
 * that has at least six space- or tab-separated fields. A failure to write the workbook is
 * returned as a message, and otherwise the success text with the file path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetMonGen
    {
        string usePath;
        string xmlPath;

        public string executeXml(string inPath)
        {
            usePath = inPath;
            this.xmlPath = Path.Combine(inPath, "Data");
            var errInfo = SetMapInfo();
            // An empty string from SetMapInfo means the workbook was written.
            if (errInfo != string.Empty)
            {
                return errInfo;
            }
            var baseFilePath = Path.Combine(xmlPath, "cfg_mongen.xls");
            return "导出成功" + "\r\n" + baseFilePath;
        }
        private string SetMapInfo()
        {
            var sourceFilePath = Path.Combine(xmlPath, "cfg_mongen.xls");
            var np = new NPOIHelper(sourceFilePath);
            // Row 0 holds column indices and row 1 holds column labels; data starts at row 2.
            np.CreateXml("Sheet1");
            np.setCellValue(0, 0, "//0");
            np.setCellValue(0, 1, "1");
            np.setCellValue(0, 2, "2");
            np.setCellValue(0, 3, "3");
            np.setCellValue(0, 4, "4");
            np.setCellValue(0, 5, "5");
            np.setCellValue(0, 6, "6");
            np.setCellValue(0, 7, "7");
            np.setCellValue(0, 8, "8");
            np.setCellValue(0, 9, "9");
            np.setCellValue(0, 10, "10");
            np.setCellValue(1, 0, "//地图");
            np.setCellValue(1, 1, "x");
            np.setCellValue(1, 2, "y");
            np.setCellValue(1, 3, "名称");
            np.setCellValue(1, 4, "范围");
            np.setCellValue(1, 5, "数量");
            np.setCellValue(1, 6, "刷新时间(分)");
            np.setCellValue(1, 7, "是否显示刷新时间(0=不显示 1=显示名字和倒计时 2=只显示名字)");
            np.setCellValue(1, 8, "名称颜色(0~255)");
            np.setCellValue(1, 9, "触发QFunction-0.txt");
            np.setCellValue(1, 10, "是否按死亡时间刷新");
            var txtFilePaths = new List<string>();
            var filePath = Path.Combine(usePath, "MonGen.txt");
            if (File.Exists(filePath))
            {
                txtFilePaths.Add(filePath);

            }
            var path = Path.Combine(usePath, "Mon_Def");
            if (Directory.Exists(path))
            {
                foreach (var item in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".gen")))
                {
                    // Replace changes every ".gen" in the full path, directory names included. If
                    // the .txt target already exists, the .gen file is left as is and only the
                    // .txt is read.
                    var newItem = item.Replace(".gen", ".txt");
                    if (File.Exists(item) && !File.Exists(newItem))
                    {
                        File.Move(item,newItem);
                    }
                }
                // The folder is scanned again so renamed files are included; the match on ".txt"
                // is case-sensitive.
                foreach (var item in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".txt")))
                {
                    if (File.Exists(item))
                    {
                        txtFilePaths.Add(item);
                    }
                }
            }
            // i runs across all files, so rows from later files follow earlier ones without gaps.
            int i = 2;
            foreach (var file in txtFilePaths)
            {
                var datas = File.ReadAllText(file, Encoding.Default);
                // Empty lines are dropped by the split, so item[0] always exists.
                var lines = datas.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in lines)
                {
                    if (item[0].ToString() == ";")
                    {
                        continue;
                    }
                    var fArr = item.Split(new[] { " ", "\t" }, System.StringSplitOptions.RemoveEmptyEntries);
                    // Lines with fewer than six fields are skipped, and at most eleven fields are
                    // copied. A line with eight fields fills columns 0–7 and leaves 8–10 empty.
                    if (fArr.Length >= 6 && !string.IsNullOrWhiteSpace(fArr[0]))
                    {
                        for (int j = 0; j < 11; j++)
                        {
                            if (fArr.Length > j)
                            {
                                np.setCellValue(i, j, fArr[j]);
                            }
                        }
                        i++;
                    }
                }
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
            return string.Empty;
        }
    }
}
