/*
 * Converts monster drop lists in MonItems\*.txt into rows of the sheet in Data/cfg_monitems.xls.
 * Execute stores the root in inPath, which InitMonstXls needs to build an item-name-to-ID table
 * from cfg_item.xls and cfg_equip.xls. Execute then either creates the sheet with three header
 * rows, or opens the existing one and finds where its header rows end. It writes one row per drop
 * line from that point, removes rows left past the last one written, and saves. A missing folder
 * or a failed save comes back as a message string.
 */
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    internal class ChangeExplode
    {
        /// <summary>
        /// Execute sets this before calling InitMonstXls, which uses it to find the Data files.
        /// </summary>
        string inPath;
        public string Execute(string _inPath)
        {
            if (!Directory.Exists(_inPath))
            {
                return "导入目录不存在";
            }
            inPath = _inPath;
            var monPath = Path.Combine(inPath, "MonItems");
            if (!Directory.Exists(monPath))
            {
                return monPath + "目录不存在";
            }
            // This must run after inPath is set and before the drop loop, which looks item names
            // up in itemDic.
            InitMonstXls();
            // This is the first data row of a new sheet: rows 0 to 2 hold the version marker, the
            // descriptive headers and the field keys.
            int rowstart = 3;
            string mongePath2 = Path.Combine(inPath, "Data/cfg_monitems.xls");
            NPOIHelper nPOIHelper;
            ISheet sheetInt;
            if (!File.Exists(mongePath2))
            {
                nPOIHelper = new NPOIHelper(mongePath2);
                sheetInt = nPOIHelper.CreateXml("Sheet1");

                nPOIHelper.setCellValue(0, 0, "//ver");
                nPOIHelper.setCellValue(1, 0, "//ID序号");
                nPOIHelper.setCellValue(1, 1, "怪物名称");
                nPOIHelper.setCellValue(1, 2, "角色等级下限");
                nPOIHelper.setCellValue(1, 3, "角色等级上限");
                nPOIHelper.setCellValue(1, 4, "道具ID");
                nPOIHelper.setCellValue(1, 5, "道具名称");
                nPOIHelper.setCellValue(1, 6, "原版配分母爆率格式");
                nPOIHelper.setCellValue(1, 7, "万分比爆率");
                nPOIHelper.setCellValue(1, 8, "数量");
                nPOIHelper.setCellValue(1, 9, "掉落分组");
                nPOIHelper.setCellValue(1, 10, "开始日期");
                nPOIHelper.setCellValue(1, 11, "结束日期");
                nPOIHelper.setCellValue(1, 12, "开始时间");
                nPOIHelper.setCellValue(1, 13, "结束时间");
                nPOIHelper.setCellValue(1, 14, "精准爆率触发");
                nPOIHelper.setCellValue(1, 15, "掉落包ID");
                nPOIHelper.setCellValue(1, 16, "掉落物品是否叠加");
                nPOIHelper.setCellValue(1, 17, "地图备注");
                nPOIHelper.setCellValue(1, 18, "版本");

                nPOIHelper.setCellValue(2, 0, "//IDX");
                nPOIHelper.setCellValue(2, 1, "MON_NAME");
                nPOIHelper.setCellValue(2, 2, "START_LV");
                nPOIHelper.setCellValue(2, 3, "END_LV");
                nPOIHelper.setCellValue(2, 4, "ITEM_ID");
                nPOIHelper.setCellValue(2, 5, "ITEM_NAME");
                nPOIHelper.setCellValue(2, 6, "PERCENT");
                nPOIHelper.setCellValue(2, 7, "PERCENT10000");
                nPOIHelper.setCellValue(2, 8, "AMOUNT");
                nPOIHelper.setCellValue(2, 9, "GROUPING");
                nPOIHelper.setCellValue(2, 10, "START_DATE");
                nPOIHelper.setCellValue(2, 11, "END_DATE");
                nPOIHelper.setCellValue(2, 12, "START_TIME");
                nPOIHelper.setCellValue(2, 13, "END_TIME");
                nPOIHelper.setCellValue(2, 14, "CHUFA");
                nPOIHelper.setCellValue(2, 15, "DROPSET");
                nPOIHelper.setCellValue(2, 16, "ISOVERLAP");
                nPOIHelper.setCellValue(2, 17, "ZONELEVEL");
                nPOIHelper.setCellValue(2, 18, "VER");
            }
            else
            {
                nPOIHelper = new NPOIHelper(mongePath2);
                sheetInt = nPOIHelper.ReadXml();

                // Skips header rows, meaning rows whose first cell contains //, and leaves
                // rowstart on the first row that is not one. The bound LastRowNum + 1 covers a
                // sheet made only of headers: GetRow returns null there, so rowstart lands one
                // past the last row. Example: headers in rows 0 to 2 and old data from row 3 give
                // rowstart 3, so the old data is overwritten.
                for (int i = 0; i <= sheetInt.LastRowNum + 1; i++)
                {
                    rowstart = i;
                    IRow rowInt = sheetInt.GetRow(i);
                    if (rowInt == null)
                    {
                        break;
                    }
                    if (rowInt.GetCell(0) == null)
                    {
                        break;
                    }
                    if (!rowInt.GetCell(0).ToString().Contains("//"))
                    {
                        break;
                    }
                }
            }
            // Value for the index column. It starts at 1, counts only rows actually written, and
            // keeps running across all files.
            int i2 = 1;
            // This extension match is case-sensitive, so files ending in .TXT are skipped.
            foreach (var filepath in Directory.GetFiles(monPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".txt")))
            {
                // The file name without its extension becomes the monster name on every row taken
                // from that file.
                string monstName = Path.GetFileNameWithoutExtension(filepath);
                // The split drops empty lines, so itemstr[0] below always exists.
                var arry = File.ReadAllText(filepath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var itemstr in arry)
                {
                    if (itemstr[0].ToString() == ";")
                    {
                        continue;
                    }
                    // Expected layout is rate, item name, optional amount and optional group,
                    // separated by spaces or tabs. Lines with fewer than two tokens produce no
                    // row.
                    var itemstrs = itemstr.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    if (itemstrs.Length < 2)
                    {
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(itemstrs[0]))
                    {
                        continue;
                    }
                    nPOIHelper.setCellValue(rowstart, 0, i2);
                    nPOIHelper.setCellValue(rowstart, 1, monstName);
                    // The level bounds are the same fixed 1 and 9999 on every row.
                    nPOIHelper.setCellValue(rowstart, 2, "1");
                    nPOIHelper.setCellValue(rowstart, 3, "9999");
                    string itemid = "";
                    // For a name that is not in itemDic, this run writes nothing to the ID column.
                    if (itemDic.TryGetValue(itemstrs[1], out itemid))
                    {
                        nPOIHelper.setCellValue(rowstart, 4, itemid);
                    }
                    nPOIHelper.setCellValue(rowstart, 5, itemstrs[1]);
                    // Only the text after the last slash is kept: 1/100 gives 100, and a rate
                    // without a slash, such as 5, is kept whole.
                    var itemPer = itemstrs[0].Split('/');
                    nPOIHelper.setCellValue(rowstart, 6, itemPer.Last());
                    // When the line leaves them out, amount defaults to 1 and group to 0.
                    string itemValue = "1";
                    if (itemstrs.Length > 2)
                    {
                        itemValue = itemstrs[2];
                    }
                    nPOIHelper.setCellValue(rowstart, 8, itemValue);
                    string itemGroup = "0";
                    if (itemstrs.Length > 3)
                    {
                        itemGroup = itemstrs[3];
                    }
                    nPOIHelper.setCellValue(rowstart, 9, itemGroup);
                    i2++;
                    rowstart++;
                }
            }
            // Rows left from a longer earlier output are removed.
            for (int r = sheetInt.LastRowNum; r >= rowstart; r--)
            {
                nPOIHelper.RemoveRow(r);
            }
            // Any exception from saving is reported as the file being in use, and the exception
            // itself is discarded.
            try
            {
                nPOIHelper.WriteXml();
            }
            catch (Exception)
            {
                return mongePath2 + " 被占用";
            }
            return "导出成功\r\n" + mongePath2;
        }

        Dictionary<string, string> itemDic;
        /// <summary>
        /// Builds itemDic, mapping the item name in column 1 to the ID in column 0. cfg_equip.xls
        /// is read after cfg_item.xls and the indexer overwrites, so the equip entry wins when both
        /// files hold a name. Either file may be missing.
        /// </summary>
        private void InitMonstXls() 
        {
            itemDic = new Dictionary<string, string>();
            string itemPath = Path.Combine(inPath, "Data/cfg_item.xls");
            if (File.Exists(itemPath))
            {
                NPOIHelper nPOIHelper = new NPOIHelper(itemPath);
                nPOIHelper.CreateXml("Sheet1");
                ISheet sheetInt = nPOIHelper.ReadOnlydXml(false);
                // Stops at the first missing row or empty first cell. Rows whose first cell
                // contains ;; or //, such as headers, are skipped, and so are rows without a name
                // cell.
                for (int i = 0; i <= sheetInt.LastRowNum; i++)
                {
                    IRow rowInt = sheetInt.GetRow(i);
                    if (rowInt == null)
                    {
                        break;
                    }
                    if (rowInt.GetCell(0) == null)
                    {
                        break;
                    }
                    var cell0 = rowInt.GetCell(0).ToString();
                    if (cell0.Contains(";;") || cell0.Contains("//"))
                    {
                        continue;
                    }
                    if (rowInt.GetCell(1) == null)
                    {
                        continue;
                    }
                    var cell1 = rowInt.GetCell(1).ToString();
                    itemDic[cell1] = cell0;
                }
            }
            var equiPath = Path.Combine(inPath, "Data/cfg_equip.xls");
            if (File.Exists(equiPath))
            {
                NPOIHelper nPOIHelper = new NPOIHelper(equiPath);
                nPOIHelper.CreateXml("Sheet1");
                ISheet sheetInt = nPOIHelper.ReadOnlydXml(false);
                // This uses the same scan rules as the cfg_item.xls loop above.
                for (int i = 0; i <= sheetInt.LastRowNum; i++)
                {
                    IRow rowInt = sheetInt.GetRow(i);
                    if (rowInt == null)
                    {
                        break;
                    }
                    if (rowInt.GetCell(0) == null)
                    {
                        break;
                    }
                    var cell0 = rowInt.GetCell(0).ToString();
                    if (cell0.Contains(";;") || cell0.Contains("//"))
                    {
                        continue;
                    }
                    if (rowInt.GetCell(1) == null)
                    {
                        continue;
                    }
                    var cell1 = rowInt.GetCell(1).ToString();
                    itemDic[cell1] = cell0;
                }
            }
        }
    }
}
