using System.Collections;
using System.IO;
using System.Text;

namespace WpfApp1
{
    /// <summary>
    /// Reads a CSV file as Excel writes it: cells split by commas, a cell in double quotes may hold
    /// commas, line breaks and "" for a quote. The file is read in the system code page unless it
    /// starts with a BOM.
    /// </summary>
    public class CSVHelper
    {
        private readonly string path;

        public CSVHelper(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// One ArrayList of string cells per row ("" for an empty cell). A row whose cells are all
        /// empty is null, which is where UIXlsToLua stops reading, as at an empty sheet row.
        /// </summary>
        public ArrayList GetRowAL()
        {
            string text = File.ReadAllText(path, Encoding.Default);
            ArrayList rows = new ArrayList();
            ArrayList row = new ArrayList();
            StringBuilder cell = new StringBuilder();
            bool quoted = false, blank = true;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (c != '"')
                        cell.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        cell.Append(text[i++]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',' || c == '\r' || c == '\n')
                {
                    // The line break that ends the file adds no row after it.
                    if (i == text.Length && row.Count == 0 && cell.Length == 0)
                        break;
                    blank &= cell.Length == 0;
                    row.Add(cell.ToString());
                    cell.Clear();
                    if (c == ',')
                        continue;
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    rows.Add(blank ? null : row);
                    row = new ArrayList();
                    blank = true;
                }
                else
                    cell.Append(c);
            }
            return rows;
        }
    }
}
