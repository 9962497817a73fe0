/*
 * Rewrites column 20 of Data/cfg_equip.xls and then Data/cfg_item.xls through
 * Util.GetNewRemark(text, 1), for each row whose first cell parses as an integer. A missing
 * workbook is skipped and counts as success. An exception while reading or writing a workbook ends
 * the run with a message naming it.
 */
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.IO;
using WpfApp1.tools;
using WpfApp1.Ui;

namespace WpfApp1.Ui
{
    class SetNewRemark
    {
        string usePath;
        string xmlPath;
        public Dictionary<string, string> equipDictionary;

        /// <summary>
        /// cfg_item.xls is left untouched when cfg_equip.xls fails. The success text lists both
        /// paths even if either file was absent.
        /// </summary>
        public string executeXml(string inPath)
        {
            usePath = inPath;
            this.xmlPath = Path.Combine(inPath, "Data");
            var errInfo = SetItemDescList();
            if (errInfo != string.Empty)
            {
                return errInfo;
            }
            var errInfo2 = SetCfgItem();
            if (errInfo2 != string.Empty)
            {
                return errInfo2;
            }
            var baseFilePath = Path.Combine(xmlPath, "cfg_equip.xls");
            var baseFilePath2 = Path.Combine(xmlPath, "cfg_item.xls");
            return "导出成功" + "\r\n" + baseFilePath + "\r\n" + baseFilePath2;
        }

        private string SetItemDescList()
        {
            var sourceFilePath = Path.Combine(xmlPath, "cfg_equip.xls");
            if (!File.Exists(sourceFilePath))
            {
                return string.Empty;
            }
            var soucre = new NPOIHelper(sourceFilePath);

            try
            {
                ISheet sourceSht0 = soucre.ReadXml();
                // LastRowNum is the index of the last row, so the bound is inclusive. GetRow
                // returns null for rows that do not exist.
                for (int i = 0; i <= sourceSht0.LastRowNum; i++)
                {
                    var sourceRow = sourceSht0.GetRow(i);
                    int sourceId;
                    // Header rows fail the integer test on column 0 and are left unchanged.
                    if (sourceRow != null && sourceRow.GetCell(0) != null && int.TryParse(sourceRow.GetCell(0).ToString(), out sourceId))
                    {
                        if (sourceRow.GetCell(20) != null)
                        {
                            string newContent = Util.GetNewRemark(sourceRow.GetCell(20).ToString(), 1);
                            // CreateCell replaces the existing cell at index 20 with one holding
                            // the new string.
                            sourceRow.CreateCell(20).SetCellValue(newContent);
                        }
                    }
                }
                soucre.WriteXml();
            }
            catch (System.Exception)
            {
                return sourceFilePath + " 被占用";
            }
            return string.Empty;
        }

        private string SetCfgItem()
        {
            var sourceFilePath = Path.Combine(xmlPath, "cfg_item.xls");
            if (!File.Exists(sourceFilePath))
            {
                return string.Empty;
            }
            try
            {
                // Unlike SetItemDescList, the helper is constructed inside the try, so a failure
                // there is also turned into the returned message.
                var soucre = new NPOIHelper(sourceFilePath);
                ISheet sourceSht0 = soucre.ReadXml();
                for (int i = 0; i <= sourceSht0.LastRowNum; i++)
                {
                    var sourceRow = sourceSht0.GetRow(i);
                    int sourceId;
                    if (sourceRow != null && sourceRow.GetCell(0) != null && int.TryParse(sourceRow.GetCell(0).ToString(), out sourceId))
                    {
                        if (sourceRow.GetCell(20) != null)
                        {
                            string newContent = Util.GetNewRemark(sourceRow.GetCell(20).ToString(), 1);
                            sourceRow.CreateCell(20).SetCellValue(newContent);
                        }
                    }
                }
                soucre.WriteXml();
            }
            catch (System.Exception)
            {
                return sourceFilePath + " 被占用";
            }
            return string.Empty;
        }

    }
}
