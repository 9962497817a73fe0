/*
 * Wraps one spreadsheet file for NPOI: load its first sheet (ReadXml or ReadOnlydXml) or start a
 * new .xls workbook (CreateXml), edit cells and rows, then WriteXml back to the same path. Loading
 * first copies the file into a UserPath folder under the current directory; if a later write
 * fails, that copy is put back and the exception rethrown. A load or create call must come before
 * any cell or row method, since they all use the sheet field.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.IO;
namespace WpfApp1.tools
{
    /// <summary>
    /// NPOI操作XML
    /// </summary>
    public class NPOIHelper
    {
        private string fileName;
        private IWorkbook workbook = null;
        private ISheet sheet = null;
        /// <summary>
        /// Set only by SaveCacheFile; while it is null or empty, WriteXml has no backup to restore.
        /// </summary>
        private string cacheFile;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fileName">Xml文件路径</param>
        public NPOIHelper(string fileName)
        {
            this.fileName = fileName;
        }
        /// <summary>
        /// 把文件流读取为内存流
        /// </summary>
        /// <param name="fileName">文件物理路径</param>
        /// <returns>内存流</returns>
        private Stream FileToStream(string fileName)
        {
            //打开文件
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                //读取文件的byte[]
                byte[] bytes = new byte[fileStream.Length];
                fileStream.Read(bytes, 0, bytes.Length);
                //把byte[]转换成Stream
                Stream stream = new MemoryStream(bytes);
                fileStream.Close();
                return stream;
            }
        }
        /**
        * `@brief` 读取表格
        */
        public ISheet ReadOnlydXml(bool isSave)
        {
            //保存一份到缓存目录
            SaveCacheFile();
            Stream stream = FileToStream(fileName);
            //使用接口ISheet，可以同时处理xls和xlsx文件
            workbook = WorkbookFactory.Create(stream);
            sheet = workbook.GetSheetAt(0);
            return sheet;
        }
        /**
        * `@brief` 读取表格
        */
        public ISheet ReadXml()
        {
            //保存一份到缓存目录
            SaveCacheFile();
            Stream stream = FileToStream(fileName);
            //使用接口ISheet，可以同时处理xls和xlsx文件
            workbook = WorkbookFactory.Create(stream);
            sheet = workbook.GetSheetAt(0);
            return sheet;
        }

        /// <summary>
        /// 保存一份缓存，万一导出失败，还可以恢复
        /// </summary>
        private void SaveCacheFile()
        {
            cacheFile = "";
            if (File.Exists(fileName))
            {
                string cachePaths = System.IO.Path.Combine(System.Environment.CurrentDirectory, "UserPath");
                Util.CheckDir(cachePaths);
                cacheFile = System.IO.Path.Combine(cachePaths, Path.GetFileName(fileName));
                // The backup is named by file name alone, so same-named files from different
                // folders share one backup slot and the newest copy wins.
                File.Copy(fileName, cacheFile, true);
            }
        }
        /**
        * `@brief` 创建表格
        */
        public ISheet CreateXml(string sheetName)
        {
            // HSSF always produces the legacy .xls format, whatever extension fileName has.
            workbook = new HSSFWorkbook();
            sheet = workbook.CreateSheet(sheetName);
            return sheet;
        }
        /**
        * `@brief` 写入表格
        */
        public void WriteXml()
        {
            // FileMode.Create truncates the target before writing, which is why a failed write
            // needs the backup restored.
            FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
            try
            {
                workbook.Write(fs);
                fs.Close();
            }
            catch (Exception ex)
            {
                fs.Close();
                //写入失败，则恢复缓存
                if (!string.IsNullOrEmpty(cacheFile))
                    System.IO.File.Copy(cacheFile, fileName, true);
                // Rethrows so callers see the failure; they report it as the file being in use.
                throw;
            }
        }

        public void setCellValue(int row, int column, string outMes)
        {
            IRow rows;
            if (sheet.GetRow(row) == null)
            {
                rows = sheet.CreateRow(row);
            }
            else
            {
                rows = sheet.GetRow(row);
            }

            // Text becomes a numeric cell only if it round-trips exactly: "12" is stored as 12,
            // while "012" or "1.50" stay trimmed text.
            if (double.TryParse(outMes, out var outNum) && outNum.ToString() == outMes)
            {
                // CreateCell replaces any cell already at that column, dropping its old value and
                // style.
                rows.CreateCell(column).SetCellValue(outNum);
            }
            else rows.CreateCell(column).SetCellValue(outMes.Trim());
        }
        public void setCellValue(int row, int column, int outMes)
        {
            IRow rows;
            if (sheet.GetRow(row) == null)
            {
                rows = sheet.CreateRow(row);
            }
            else
            {
                rows = sheet.GetRow(row);
            }
            rows.CreateCell(column).SetCellValue(outMes);
        }
        public void setCellValue(int row, int column, double outMes)
        {
            IRow rows;
            if (sheet.GetRow(row) == null)
            {
                rows = sheet.CreateRow(row);
            }
            else
            {
                rows = sheet.GetRow(row);
            }
            rows.CreateCell(column).SetCellValue(outMes);
        }
        public void setCellString(int row, int column, string outMes)
        {
            IRow rows;
            if (sheet.GetRow(row) == null)
            {
                rows = sheet.CreateRow(row);
            }
            else
            {
                rows = sheet.GetRow(row);
            }
            rows.CreateCell(column).SetCellValue(outMes.Trim());
        }
        /// <summary>
        /// 插入行
        /// </summary>
        public void InsertRow(int start, int count)//插入行,插入位置,插入数量
        {
            // Moves rows from start through the last row down by count, leaving a gap of count
            // rows at start.
            sheet.ShiftRows(start, sheet.LastRowNum, count);
        }
        /// <summary>
        /// 插入行
        /// </summary>
        public void InsertRow2(int start, int count)//插入行,插入位置,插入数量
        {
            // Moves every row from start to the last row down by count; a start past the last row
            // moves nothing.
            sheet.ShiftRows(start, Math.Max(start, sheet.LastRowNum), count);
        }
        /// <summary>
        /// 删除行
        /// </summary>
        public void RemoveRow(int row)//删除行
        {
            // A missing row is created just so it can be removed, so removal works whether or not
            // the row existed.
            IRow rows;
            if (sheet.GetRow(row) == null)
            {
                rows = sheet.CreateRow(row);
            }
            else
            {
                rows = sheet.GetRow(row);
            }
            sheet.RemoveRow(rows);
        }
    }
}
