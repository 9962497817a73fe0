/*
 * Splits a folder of numbered PNG frames into subfolders holding a fixed count each, and can pack
 * a folder into a sprite sheet with the external TexturePacker tool. PackerTitle stores the two
 * image options in fields and runs runPacker. runPacker creates batch folders 0, 1, ... inside the
 * input folder and copies each frame n into folder floor(n / count), using up to ten threads.
 * reConstr does each copy, optionally through WipeBlackImage, and may then crop transparent rows
 * from the top. The option fields must be set before runPacker, since reConstr reads them on every
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfApp1
{
    class title_packer
    {
        private bool clearBalck;
        private bool cutAlpha;
        /// <summary>
        /// Static, so every instance shares one source. Its token is handed to Parallel.ForEach,
        /// where cancellation ends the loop with an exception that the catch below shows.
        /// </summary>
        private static CancellationTokenSource cts = new CancellationTokenSource();
        public string PackerTitle(string input_path, string output_path, string name, string num, out double pack_count,bool _clearBalck, bool _cutAlpha)
        {
            clearBalck = _clearBalck;
            cutAlpha = _cutAlpha;

            bool isExists = Directory.Exists(input_path);
            Util.CreateDir(output_path);
           string resultStr =  runPacker(input_path, name, output_path,num ,out pack_count);

            return resultStr;
        }


        public string runPacker(string path,string name ,string output_path,string num, out double pack_count)
        {
            DirectoryInfo d = new DirectoryInfo(path);
            var filecont = 0.0;
            List<string> filelist = new List<string>();
            // Only files directly in the folder are listed, so the batch folders made below are
            // not read back. The largest numeric name sets the count; non-numeric names are listed
            // but skipped in the loop.
            foreach (FileInfo fi in d.GetFiles("*.png"))
            {    double fVal;
                if(  double.TryParse(  Path.GetFileNameWithoutExtension(fi.Name) ,out fVal) && filecont < fVal )
                   filecont =fVal ;
                filelist.Add(fi.Name);
            }
            Console.WriteLine("file_count === " +filecont.ToString());
            // num must parse as an integer, or Int32.Parse throws. Frame n goes to batch n / num,
            // so frames 0 to 99 with num 10 need 100 / 10 = 10 folders and frames 0 to 100 need 11.
            pack_count = Math.Ceiling((filecont + 1) / Int32.Parse(num));
            Console.WriteLine("===="+Math.Ceiling(pack_count).ToString());
            // Existing batch folders are deleted with their contents and made again empty, so a
            // rerun leaves only the new copies.
            for (int idx = 0; idx < pack_count; idx++)
            {
                string temp_out_path = Path.Combine(path, idx.ToString());
                if (Directory.Exists(temp_out_path))
                {
                    Directory.Delete(temp_out_path, true);
                }
                if (!Directory.Exists(temp_out_path))
                {
                    Directory.CreateDirectory(temp_out_path);
                }
            }
            var watch = new Stopwatch();
            watch.Start();


            CancellationToken token =  cts.Token;
            try
            {
                Parallel.ForEach(filelist, new ParallelOptions { 
                    MaxDegreeOfParallelism = 10,
                    CancellationToken = token
                }, 
                filename=>
                {
                    double fileIdx;
                    if (double.TryParse(filename.Split('.')[0],out fileIdx))
                    {
                        // Frame 23 with num 10 goes to folder 2 as name + "23.png"; the folder
                        // name is the floored double, which prints as "2".
                        double packIdx = getPackIdx(fileIdx, Int32.Parse(num));
                        string to_path = Path.Combine(path, packIdx.ToString(), name + filename);
                        string from_path = Path.Combine(path, filename);
                        reConstr(from_path, to_path);
                    }
                   
                });
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }

            watch.Stop();
            Console.WriteLine("Parallel ==============={0} ", watch.ElapsedMilliseconds);
            return "运行成功";
        }

        public static string packMapTitle(string name, string path, string out_path)
        {
            // Packs the pngs in path into out_path\name.png with its cocos2d plist beside it.
            string sheet = Path.Combine(out_path, name);
            // The paths are quoted so that folders with spaces survive the shell.
            string cmd = string.Format("TexturePacker --format cocos2d --sheet \"{0}.png\" --data \"{0}.plist\" \"{1}\"", sheet, path);

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.Start();
            // Standard output is drained in the background, so the packer never blocks on a full
            // pipe while its errors are read below.
            p.BeginOutputReadLine();
            // The command is sent to cmd.exe with "&exit" so the shell ends after TexturePacker,
            // which lets the error read below reach its end.
            p.StandardInput.WriteLine(cmd + "&exit");
            p.StandardInput.AutoFlush = true;
            p.StandardInput.Close();
            // Any text on standard error, with quotes removed, counts as failure; the method then
            // returns without waiting for the process.
            string resultString = p.StandardError.ReadToEnd();
            Console.WriteLine("resultString ===== " + resultString);
            resultString = resultString.Replace("'", "");
            if (resultString.Length > 0)
            {
                MessageBox.Show("erro:" + resultString);
                return "程序运行失败";
            }

            p.WaitForExit();
            p.Close();
            Console.WriteLine("exe Close");
            return "运行成功";
        }
        /// <summary>
        /// Moves each PNG wider and taller than 260 pixels out of pack_path into tmp_bigger_path.
        /// The stream is closed before the move because an open file cannot be moved. A failing
        /// file shows a message and the remaining files are still processed.
        /// </summary>
        private void filter_more_bigger_png(string pack_path, string bigger_alias_png_path, string tmp_bigger_path)
        {
            List<string> filelist = new List<string>();
            DirectoryInfo d = new DirectoryInfo(pack_path);
            foreach (FileInfo fi in d.GetFiles("*.png"))
            {
                filelist.Add(fi.Name);
            }
            foreach (var jpg_img in filelist) //初步筛选
            {
                string png_path = Path.Combine(pack_path, jpg_img);
                try
                {
                    using (FileStream fs = new FileStream(png_path, FileMode.Open, FileAccess.Read))
                    {
                        System.Drawing.Image image = System.Drawing.Image.FromStream(fs);

                        int width = image.Width;
                        int height = image.Height;
                        if (width > 260 && height > 260)
                        {
                            string moveJpg = Path.Combine(pack_path, jpg_img);
                            string bigJpg = Path.Combine(tmp_bigger_path, jpg_img);
                            fs.Close();
                            File.Move(moveJpg, bigJpg);
                        }
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show("文件 " + png_path + " 错误:" + err.Message);
                }
            }
        }

        /// <summary>
        /// Batch of a frame: with size 10, frames 0 to 9 go to batch 0 and frames 10 to 19 go to
        /// batch 1.
        /// </summary>
        private double getPackIdx(double file_idx, int split_size)
        { 
            return Math.Floor(file_idx / split_size);
        }

        /// <summary>
        /// 切割透明: the number of fully transparent rows above the picture, which the cut removes.
        /// </summary>
        public int GetSplitHeight(string png)
        {
            using (Bitmap bm = new Bitmap(png))
            {
                return TransparentTop(bm);
            }
        }

        // A frame with no visible pixel has nothing to cut (GetRectInfo throws for it): 0 rows.
        private static int TransparentTop(Bitmap bm)
        {
            try
            {
                return (int)ImageLibraries.GetRectInfo(bm).Y;
            }
            catch (ArgumentException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Cuts the rows GetSplitHeight counts off the top of a copied frame with a side over 260,
        /// the frames mapTools2d's count recommendation counts that way; the bottom edge, where
        /// the frame stands, stays where it was.
        /// </summary>
        private void CutTransparent(string png)
        {
            // cut is declared outside the using block so that src is disposed first, releasing the
            // file Bitmap keeps open, before cut.Save overwrites that same path.
            Bitmap cut;
            using (Bitmap src = new Bitmap(png))
            {
                if (src.Width <= 260 && src.Height <= 260)
                    return;
                int top = TransparentTop(src);
                // A 300 by 400 frame with 50 clear rows gives a 300 by 350 picture, copied pixel
                // for pixel from row 50 down.
                cut = new Bitmap(src.Width, src.Height - top);
                using (Graphics g = Graphics.FromImage(cut))
                {
                    g.DrawImage(src, new Rectangle(0, 0, cut.Width, cut.Height), new Rectangle(0, top, cut.Width, cut.Height), GraphicsUnit.Pixel);
                }
            }
            cut.Save(png);
            cut.Dispose();
        }

        private void reConstr(string from_path, string to_path)
        {
            try
            {
                Util.CheckDir(Path.GetDirectoryName(to_path));
                // The copy is made first and cropped afterwards, so the source frame is never
                // changed. Errors are shown per file, and the parallel loop goes on with the other
                // files.
                if (this.clearBalck)
                {
                    ImageLibraries.WipeBlackImage(from_path, to_path);
                }
                else
                {
                    File.Copy(from_path, to_path, true);
                }
                if (this.cutAlpha)
                {
                    CutTransparent(to_path);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            
        }
    }
}
