using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.IO;

namespace WpfApp1.tools
{
    /// <summary>
    /// Wraps one workbook and a single sheet; a read or CreateXml call must come before any cell,
    /// row or WriteXml call, otherwise sheet and workbook are null.
    /// </summary>
    public class NPOIHelper
    {
        /// <summary>
        /// 文件名
        /// </summary>
        private string fileName;
        /// <summary>
        /// 工作簿
        /// </summary>
        private IWorkbook workbook;
        /// <summary>
        /// 工作表
        /// </summary>
        private ISheet sheet;
        /// <summary>
        /// 如果使用ISheet.Load(stream) stream流如果在.Close()的情况下会报错
        /// 所以创建个缓存文件
        /// 12-20  添加 在保存的时候，会报错，如果文件被占用，将会保持缓存到正确文件；
        /// </summary>
        private string cacheFile;
        /// <summary>
        /// 构造函数中传入文件名，其他的在下方实现。
        /// </summary>
        /// <param name="fileName">Excel文件</param>
        public NPOIHelper(string fileName)
        {
            this.fileName = fileName;
        }
       //将文件转为流
        private Stream FileToStream(string fileName)
        {
            //打开文件
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                //读取文件的byte[]
                byte[] bytes = new byte[fileStream.Length];
                // The whole file is copied into memory so the workbook does not keep it open;
                // FileShare.ReadWrite allows reading a file another process holds open for
                // writing.
                fileStream.Read(bytes, 0, bytes.Length);
                fileStream.Close();
                //把byte[]转换成Stream
                return new MemoryStream(bytes);

            }
        }

        /// <summary>
        /// 无法写入，只能写在其他文档中 只读取Excel
        /// </summary>
        /// <returns>工作表？ </returns>
        public ISheet ReadOnlydXml(bool isSave)
        {
            // Only the first sheet is loaded.
            if(isSave)
            {
                SaveCacheFile();
            }
            //读取
           Stream stream = FileToStream(fileName);
            workbook = WorkbookFactory.Create(stream);
            sheet = workbook.GetSheetAt(0);
            return sheet;
        }

        /// <summary>
        /// 无法写入，只能写在其他文档中  
        /// </summary>
        /// <returns>工作表？ </returns>
        public ISheet ReadXml()
        {
            SaveCacheFile();
            //读取
            Stream stream = FileToStream(fileName);
            workbook = WorkbookFactory.Create(stream);
            sheet = workbook.GetSheetAt(0);
            return sheet;
        }

        private void SaveCacheFile()
        {
            // Cleared here and set only when the source exists; backups go to UserPath by file
            // name alone, so same-named files from different folders share one backup.
            cacheFile = "";
            //只为保存之前的备份。
            if (File.Exists(fileName))
            {
                string path = Path.Combine(Environment.CurrentDirectory,"UserPath");
                Util.CheckDir(path);
                cacheFile = Path.Combine(path, Path.GetFileName(fileName));
                File.Copy(fileName, cacheFile, true);
            }
        }

        /// <summary>
        /// 创建Excel
        /// </summary>
        /// <param name="sheetName">表格名</param>
        /// <returns>工作表？</returns>
        public ISheet CreateXml(string sheetName)
        {
            workbook = new HSSFWorkbook();
            sheet = workbook.CreateSheet(sheetName);
            return sheet;
        }

        /// <summary>
        /// 不论是Create生成的Excel还是read读取的Excel都可以写，切记。
        /// </summary>
        public void WriteXml()
        {
            // FileMode.Create truncates the target before writing; if Write fails, the backup is
            // copied back, but only when a read of an existing file made one, and the error is
            // passed on.
            FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
            try
            {
                // 写入到excel
                workbook.Write(stream);
                stream.Close();
            }
            catch (Exception)
            {
                stream.Close();
                if (!string.IsNullOrEmpty(cacheFile))
                {
                    File.Copy(cacheFile, fileName, true);
                }
                throw;
            }
        }
        //在制定的单元格赋值字符串。
        public void setCellValue(int row, int column, string outMes)
        {
            IRow temp;
            //当需要赋值的行不存在的情况下，创建该行，反之则直接复制。
            if (sheet.GetRow(row) == null)
            {
                temp = sheet.CreateRow(row);
            }
            else
            {
                temp = sheet.GetRow(row);
            }

            double value;
            // Stored as a number only when it prints back to the same text: "12" becomes 12, while
            // "012" or "1.50" stay text because they print as "12" and "1.5". Printing follows the
            // current culture.
            if (double.TryParse(outMes,out value) && value.ToString() == outMes)
            {
                temp.CreateCell(column).SetCellValue(value);
            }
            else
            {
                temp.CreateCell(column).SetCellValue(outMes.Trim());
            }
        }

        public void setCellValue(int row, int column, int outMes)
        {
            IRow temp;
            //当需要赋值的行不存在的情况下，创建该行，反之则直接复制。
            if (sheet.GetRow(row) == null)
            {
                temp = sheet.CreateRow(row);
            }
            else
            {
                temp = sheet.GetRow(row);
            }
            temp.CreateCell(column).SetCellValue(outMes);
        }

        public void setCellValue(int row, int column, double outMes)
        {
            IRow temp;
            //当需要赋值的行不存在的情况下，创建该行，反之则直接复制。
            if (sheet.GetRow(row) == null)
            {
                temp = sheet.CreateRow(row);
            }
            else
            {
                temp = sheet.GetRow(row);
            }
            temp.CreateCell(column).SetCellValue(outMes);
        }


        public void setCellString(int row, int column, string outMes)
        {
            IRow temp;
            //当需要赋值的行不存在的情况下，创建该行，反之则直接复制。
            if (sheet.GetRow(row) == null)
            {
                temp = sheet.CreateRow(row);
            }
            else
            {
                temp = sheet.GetRow(row);
            }
            temp.CreateCell(column).SetCellValue(outMes.Trim());
        }

        public void InsertRow(int start,int count)
        {
            // Moves every row from start to the last row down by count, leaving count empty rows
            // at start.
            sheet.ShiftRows(start,sheet.LastRowNum, count);
        }

        public void InsertRow2(int start,int count)
        {
            // Moves every row from start to the last row down by count; a start past the last row
            // moves nothing.
            sheet.ShiftRows(start, Math.Max(start, sheet.LastRowNum), count);
        }


        public void RemoveRow(int row)
        {
            IRow temp;
            // A missing row is created only so there is a row object to remove; later rows are not
            // moved up.
            if (sheet.GetRow(row) == null)
            {
                temp = sheet.CreateRow(row);
            }
            else
            {
                temp = sheet.GetRow(row);
            }
            sheet.RemoveRow(temp);
        }
    }
}
