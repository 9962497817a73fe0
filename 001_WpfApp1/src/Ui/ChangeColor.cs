/*
 * Rewrites colour markup in the plain-text scripts under the Mir200\Envir subfolders listed in
 * useDirList. Execute first rebuilds colorDic. It then passes each existing subfolder to
 * ChangeTxt, which rewrites every .txt file in place, one line at a time, through GetOutStr.
 * GetOutStr turns each {FCOLOR/n}text{FCOLOR/12} span into {text/FCOLOR=m}, taking m from
 * colorDic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WpfApp1.Ui
{
    internal class ChangeColor
    {
        /// <summary>
        /// A missing root returns a message instead of throwing. Missing subfolders are skipped
        /// silently, so the success message comes back even when no file changed.
        /// </summary>
        public string Execute(string inPath)
        {
            if (!Directory.Exists(inPath))
            {
                return "导入目录不存在";
            }
            InitColorDic();
            foreach(var dir in useDirList)
            {
                // Example: inPath D:\srv and dir QuestDiary give D:\srv\Mir200\Envir\QuestDiary.
                var dirPath = Path.Combine(inPath, "Mir200\\Envir", dir);
                if(!Directory.Exists(dirPath))
                    continue;
                ChangeTxt(dirPath);
            }
            return "导出成功！";
        }

        private void ChangeTxt(string dirPath)
        {
            // Subfolders are searched too, and the extension match ignores case.
            foreach (var filepath in Directory.GetFiles(dirPath, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".txt")))
            {
                // The whole file is read before FileMode.Create truncates it; swapping these steps
                // would erase the content first. Only CRLF splits lines.
                var txtTxts = File.ReadAllText(filepath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.None);
                using (FileStream fs = new FileStream(filepath, FileMode.Create))
                {
                    StreamWriter wr = new StreamWriter(fs, Encoding.Default);
                    foreach (var line in txtTxts)
                    {
                        string outStr = GetOutStr(line);
                        // Every line, including the last, gets the writer's line terminator, so
                        // the rewritten file ends with a line break.
                        wr.WriteLine(outStr);
                    }
                    wr.Flush();
                    wr.Close();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 解析外层颜色标签
        /// </summary>
        private string GetOutStr(string inStr)
        {
            // The tagged text may not contain braces, so a span that has another tag inside it
            // does not match.
            var m = new Regex("{FCOLOR/(\\d+)}([^{}]+){FCOLOR/12}", RegexOptions.IgnoreCase).Match(inStr);
            var num1 = m.Groups[1].Value;
            var str1 = m.Groups[2].Value;

            // With no match both groups are empty, which ends the recursion and returns the line
            // unchanged.
            if (string.IsNullOrEmpty(num1) || string.IsNullOrEmpty(str1))
            {
                return inStr;
            }
            // A number that is not a key, such as 12, 0 or a padded 03, becomes 255.
            string changenumStr = "255";
            if (colorDic.TryGetValue(num1, out string cnum))
            {
                changenumStr = cnum;
            }
            // Replace swaps every identical copy of the matched span. For example,
            // {FCOLOR/3}Sword{FCOLOR/12} becomes {Sword/FCOLOR=112}. The new form has no {FCOLOR/,
            // so each pass removes matches and the recursion ends.
            string changStr = inStr.Replace(m.Value, "{" + str1 + "/FCOLOR=" + changenumStr + "}");
            return GetOutStr(changStr);
        }
        private List<string> useDirList = new List<string>()
        {
            "Convert_Def","MapQuest_def","Market_Def","ParamControl","QuestDiary","Robot_def"
        };

        Dictionary<string, string> colorDic;
        /// <summary>
        /// Keys are the plain digit strings from the tag. Keys 19 to 22 share one value, and 12 has
        /// no entry.
        /// </summary>
        private void InitColorDic()
        {
            colorDic = new Dictionary<string, string>();
            colorDic.Add("1", "58");
            colorDic.Add("2", "134");
            colorDic.Add("3", "112");
            colorDic.Add("4", "158");
            colorDic.Add("5", "23");
            colorDic.Add("6", "147");
            colorDic.Add("7", "180");
            colorDic.Add("8", "7");
            colorDic.Add("9", "5");
            colorDic.Add("10", "215");
            colorDic.Add("11", "168");


            colorDic.Add("13", "245");
            colorDic.Add("14", "254");
            colorDic.Add("15", "251");
            colorDic.Add("16", "18");
            colorDic.Add("17", "29");
            colorDic.Add("18", "87");

            colorDic.Add("19", "87");
            colorDic.Add("20", "87");
            colorDic.Add("21", "87");
            colorDic.Add("22", "87");
        }
    }
}
