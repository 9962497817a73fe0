/*
 * Works out, from a png's folder path below the input root and an INI config, the id, sex and
 * action the frame belongs to, groups frames by direction and frame key, then copies them under
 * generated names into one or several output folders. InitFileHolder runs once per png of a folder
 * and fills file_list through split_path, dump_path, dump_file and append. transfer then copies
 * everything, records new-name-to-source entries in the caller's dictionary and, when dif_count is
 * above 1, adds split config lines. The instance fields carry this state between the two phases,
 * so one instance serves one source folder.
 */
using Ini;
using log4net;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;

namespace WpfApp1
{
    class copyFile
    {

        public string category = "monster";
        /// <summary>
        /// Maps a category to the number written as the first field of each split config line; a
        /// category missing here makes GetTypeNum throw KeyNotFoundException.
        /// </summary>
        public Dictionary<string, int> TypeDirectory = new Dictionary<string, int> { 
            { "player", 1 },
            { "monster", 2 },//monster
            { "npc", 3 },//npc
            { "sfx",4 },//sfx
            { "weapon", 6 },
            { "shield", 7 },
            { "wings",8 },
            { "hair",9 }
        };

        public int default_sex;
        /// <summary>
        /// Folder names between root and the png's folder, outermost first; InitFileHolder strips
        /// the id folder off the front.
        /// </summary>
        public List<string> self_node;
        public string self_root;
        public string action_name = "";
        public string self_key = string.Empty;
        public string self_action = "";
        public int self_id = -1;
        /// <summary>
        /// File name to MD5 hex of the copied file, filled by on_copyfile; Add throws if the same
        /// name comes twice.
        /// </summary>
        public Dictionary<string, string> framename_map_copyfile = new Dictionary<string, string>();
        /// <summary>
        /// Direction, then frame key, then source png path. append keeps the first path seen for a
        /// key, and transfer walks this to copy files.
        /// </summary>
        public Dictionary<int, Dictionary<int, string>> file_list = new Dictionary<int, Dictionary<int, string>>();

        public void GetType(string type)
        {
            this.category = type;
        }

        /// <summary>
        /// Rereads the INI and recomputes everything on each call, resetting self_action first, so
        /// the last png of the folder decides the state transfer uses. Because every png in one
        /// folder shares the same path, the results match.
        /// </summary>
        public void InitFileHolder(string root, string path, string config, string file, string workspace, int pngcount)
        {
            IniFile ini = new IniFile(config);
            this.category = ini.IniReadValue("category", "type", "");//获取当前类型
            this.self_action = "";
            this.self_root = root;
            // For root "D:\in" and path "D:\in\101\男\run" this gives ["101", "男", "run"].
            this.self_node = this.split_path(path, root);
            List<string> copylist = new List<string>();
            self_node.ForEach(i =>
            {
                copylist.Add(i);
            });
            // dump_path removes entries as it goes, so it works on a copy and self_node keeps the
            // id folder for the step below.
            this.dump_path(copylist, config);//计算当前携带的动作数据
            // The first segment is the key into INI section "id". When the lookup does not parse
            // as an int, self_id and self_key keep their earlier values; with no segments at all,
            // self_id becomes -1 and no names are generated later.
            if (self_node.Count == 0 || self_node[0].Length > 0)
            {
                if (self_node.Count > 0)
                {
                    string _folder_id = self_node[0];
                    self_node.RemoveAt(0);
                    int folder_id;
                    if (int.TryParse(ini.IniReadValue("id", _folder_id, ""), out folder_id))
                    {
                        self_id = folder_id;//获取当前动作id
                        self_key = _folder_id;
                    }
                }
                else
                {
                    self_id = -1;
                }
            }
            // After the id is removed, a segment containing 男 or 女 selects the INI "sex" value.
            // int.Parse throws on an empty or non-numeric value, and this method does not catch
            // it, so the exception reaches run.
            if (self_node.Count > 0)
            {
                if (self_node[0].Contains("男"))
                {
                    string default_sexstr = "男";
                    default_sex = int.Parse(ini.IniReadValue("sex", default_sexstr, ""));
                }
                if (self_node[0].Contains("女"))
                {
                    string default_sexstr = "女";
                    default_sex = int.Parse(ini.IniReadValue("sex", default_sexstr, ""));
                }
            }
            this.append(file, pngcount);
        }

        /// <summary>
        /// True only when int.Parse accepts the text; any exception counts as false.
        /// </summary>
        private bool IsNumeric(string number)
        {
            try
            {
                int t = int.Parse(number);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies every grouped frame under generated names. Any exception, such as a missing split
        /// folder or a repeated name, shows a message and ends the whole transfer for this folder,
        /// leaving earlier copies in place.
        /// </summary>
        public void transfer(string workspace, int dif_count, List<string> outConfigList,
            Dictionary<string, string> cCewToOldDic, string inPath)
        {
            try
            {
                // An empty action means no png was grouped, since append skips files in that case.
                if (this.self_action.Length == 0)
                {
                    return;
                }
                double currentCount = 0;
                //依据方向划分
                foreach (int direction in this.file_list.Keys)
                {
                    int framecount = 0;
                    Dictionary<int, string> file_list = this.file_list[direction];
                    string folder_name = this.generate_folder_name(direction);

                    // One pass runs per direction, so these lines are added again for each
                    // direction; SaveConfigs removes the repeats. For monster, id 12, sex 0,
                    // action 2 and dif_count 3 the line is "2,12,0,2,3".
                    if (this.self_id != -1 && dif_count > 1)//cce出现模型分包问题
                    {
                        int ani = GetTypeNum(this.category);
                        // Inside this branch dif_count is above 1, so flag is always "," followed
                        // by the count.
                        string flag = dif_count != 1 ? "," + dif_count.ToString() : "";
                        if (this.category == "sfx")
                        {
                            // For sfx, each line carries a direction position from 0 to the number
                            // of directions minus 1 instead of the action.
                            for (int i = 0; i < this.file_list.Keys.Count; i++)
                            {
                                outConfigList.Add(string.Format("{0},{1},{2},{3}{4}", ani, this.self_id, this.default_sex, i, flag));
                            }
                        }
                        else
                        {
                            outConfigList.Add(string.Format("{0},{1},{2},{3}{4}", ani, this.self_id, this.default_sex, this.self_action, flag));
                        }
                    }
                    var folder_list = new List<string>();
                    // Split folders are the base name plus "_0" up to "_{dif_count-1}", e.g.
                    // monster_0012_0_2_0, monster_0012_0_2_1.
                    if (dif_count > 1)
                    {
                        for (int i = 0; i < dif_count; i++)
                        {
                            string folder_name_dif = this.GetDifFileName(folder_name, i);
                            folder_list.Add(folder_name_dif);
                        }
                    }

                    // A null name means no id was resolved; the frames of this direction are then
                    // not copied.
                    if (folder_name != null)
                    {

                        string folder_path = Path.Combine(workspace, folder_name);
                        var dif_path_list = new List<string>();

                        if (dif_count > 1)
                        {
                            for (int i = 0; i < dif_count; i++)
                            {
                                var path_t = Path.Combine(workspace, folder_list[i]);
                                dif_path_list.Add(path_t);
                                if (!Directory.Exists(path_t))
                                {
                                    Directory.CreateDirectory(path_t);
                                }
                            }
                        }
                        else
                        {
                            if (!Directory.Exists(folder_path))
                            {
                                Directory.CreateDirectory(folder_path);
                            }
                        }
                        // file_list here is the current direction's frames, and this.file_list is
                        // all directions. cutValue is the share of frames per split, assuming
                        // every direction has as many frames as this one: 8 directions × 10 frames
                        // with dif_count 4 gives 20. currentCount is not reset between directions,
                        // so floor(currentCount / 20) runs 0..3 over all 80 frames.
                        double cutValue = (file_list.Keys.Count * this.file_list.Keys.Count) / (double)dif_count;
                        var cutV = Math.Ceiling(cutValue);
                        int dif_flag_temp = 0;
                        int stepmp_h = 0;
                        int stepmp_v = 0;
                        // framecount numbers the copied frames from 0 within a direction,
                        // independent of the frame keys taken from the source names.
                        foreach (int frame in file_list.Keys)
                        {
                            string file_name = this.generate_filename(direction, framecount);
                            if (file_name != null)
                            {
                                string targetPath;
                                if (dif_count > 1)
                                {
                                    // The split index starts at floor(currentCount / cutValue).
                                    // Width and height are summed while consecutive frames share a
                                    // split index. When the index changes and the sums for the
                                    // previous split are both below 1024, this frame goes back one
                                    // folder. dif_flag_temp still takes the higher index, so only
                                    // the first frame after the change can move back; frames that
                                    // close a chunk, or whose count matches this direction's frame
                                    // total, skip the measurement and use the computed index.
                                    if (this.category == "sfx")//sfx动效根据宽度划分
                                    {
                                        int dif_cutV = (int)Math.Floor(currentCount / cutValue);
                                        if ((currentCount + 1) % cutV != 0 && file_list.Keys.Count != currentCount + 1)
                                        {
                                            Image img2 = Image.FromFile(file_list[frame]);
                                            if (dif_flag_temp == dif_cutV)
                                            {
                                                stepmp_h += img2.Width;
                                                stepmp_v += img2.Height;
                                            }
                                            else
                                            {
                                                dif_flag_temp = dif_cutV;
                                                if (stepmp_h < 1024 && stepmp_v < 1024 && dif_cutV > 0)
                                                {
                                                    dif_cutV--;
                                                }
                                                stepmp_h = img2.Width;
                                                stepmp_v = img2.Height;
                                            }
                                            img2.Dispose();
                                        }

                                        targetPath = dif_path_list[dif_cutV];
                                    }
                                    else //其他模型和npc根据平面计算尺寸
                                    {
                                        // Plain sequential fill: with cutValue 20, overall frames
                                        // 0..19 go to folder _0, 20..39 to _1, and so on.
                                        int dif_cutV = (int)Math.Floor(currentCount / cutValue);
                                        targetPath = dif_path_list[dif_cutV];

                                    }
                                }
                                else
                                {
                                    targetPath = folder_path;
                                }
                                // An existing file of the same name in the target folder is
                                // overwritten.
                                File.Copy(file_list[frame], Path.Combine(targetPath, file_name), true);
                                var atlasName = this.self_key;
                                var filePath = file_list[frame];
                                // Splitting on the root keeps only the path below it. For root
                                // "D:\in" and "D:\in\101\男\run\run_3_07.png" the piece contains 男,
                                // so atlasName becomes "0#101" and the entry value is
                                // "0#101#run_3_07.png"; a path with neither mark keeps the bare
                                // key.
                                var checkSex = filePath.Split(new string[] { inPath }, StringSplitOptions.RemoveEmptyEntries);
                                if (checkSex[0].Contains("男"))
                                {
                                    atlasName = "0#" + this.self_key;
                                }
                                else if (checkSex[0].Contains("女"))
                                {
                                    atlasName = "1#" + this.self_key;
                                }
                                // The dictionary is shared by every folder in the run, so a
                                // generated name produced twice makes Add throw, and the catch
                                // below ends this transfer.
                                cCewToOldDic.Add(file_name, $"{atlasName}#{Path.GetFileName(filePath)}");
                                framecount++;
                                currentCount++;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("打包失败！" + err.Message);
            }

        }

        /// <summary>
        /// Hashes the file's bytes and returns the MD5 as hex digits without dashes; any failure,
        /// such as a missing file, returns null.
        /// </summary>
        internal static string CalcMD5(string png_path)
        {
            try
            {
                FileStream fileStream = new FileStream(png_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                var md5 = new MD5CryptoServiceProvider();
                string md5Str = BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", "");
                fileStream.Close();
                return md5Str;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only records anything when offset_support is set, and it hashes the destination, so the
        /// copy must already exist.
        /// </summary>
        private void on_copyfile(string from_path, string to_path, string filename, bool offset_support)
        {
            if (offset_support)
            {
                string png_md5 = CalcMD5(to_path);
                this.framename_map_copyfile.Add(filename, png_md5);//自图层文件md5
            }
        }

        /// <summary>
        /// Files are grouped only after dump_path has found an action. Errors are written to the
        /// console and the file is skipped.
        /// </summary>
        public void append(string file, int png_count)
        {
            try
            {
                if (this.self_action.Length > 0)
                {
                    int path_index = 0;
                    int direction = this.dump_file(file, png_count, out path_index);
                    if (!this.file_list.ContainsKey(direction))
                    {
                        this.file_list.Add(direction, new Dictionary<int, string>());
                    }
                    if (!this.file_list[direction].ContainsKey(path_index))
                    {
                        this.file_list[direction].Add(path_index, file);
                    }
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// The returned number is the second underscore-separated part of the name, and path_index
        /// gets the third. For "run_3_07.png" it returns 3 with path_index 7, so append stores the
        /// file under file_list[3][7]. Fewer than three parts, or a part that is not an integer,
        /// gives 0 with png_count as the key.
        /// </summary>
        public int dump_file(string file, int png_count, out int path_index)
        {
            string[] file_part = Path.GetFileNameWithoutExtension(file).Split('_');
            if (file_part.Length < 3)
            {
                path_index = png_count;
                return 0;
            }
            int direction;
            int _path_index;
            if (int.TryParse(file_part[1], out _path_index))
            {
                if (int.TryParse(file_part[2], out direction))
                {
                    path_index = direction;
                    return _path_index;
                }
                path_index = png_count;
                return 0;
            }
            else
            {
                path_index = png_count;
                return 0;
            }
        }

        /// <summary>
        /// Drops the first segment, which is the id folder, then looks up each following segment in
        /// INI section "action" until one yields a non-empty value. With ["101", "男", "run"], "男"
        /// is tried and then "run". When the list runs out first, the action becomes "0"; an empty
        /// starting list leaves it empty.
        /// </summary>
        public void dump_path(List<string> path, string config)
        {
            IniFile ini = new IniFile(config);
            while (this.self_action.Length == 0 && path.Count > 0)
            {
                path.RemoveAt(0);
                if (path.Count > 0)
                {
                    string _self_action = path[0];
                    this.self_action = ini.IniReadValue("action", _self_action, "");
                }
                else
                {
                    this.self_action = "0";
                }
            }
        }

        /// <summary>
        /// Peels folder names off the end until the path is no longer than root, so it relies on
        /// path starting with root; path equal to root gives an empty list.
        /// </summary>
        public List<string> split_path(string path, string root)
        {
            List<string> node = new List<string>();
            while (path.Length > root.Length)
            {
                string folder_name = Path.GetFileName(path);
                path = Path.GetDirectoryName(path);
                node.Insert(0, folder_name);
            }
            return node;
        }

        /// <summary>
        /// Base output folder for the resolved id: sfx folders carry the direction, mount_head and
        /// aaa only the id, mount_body the action, and any other category sex plus action, e.g.
        /// "monster_0012_0_2". Returns null without an id.
        /// </summary>
        public string generate_folder_name(int direction)
        {
            if (this.self_id != -1)
            {
                switch (this.category)
                {
                    case "aaa":
                        return string.Format(this.category + "_{0:D4}", this.self_id);
                    case "mount_head":
                        return string.Format(this.category + "_{0:D4}", this.self_id);
                    case "mount_body":
                        return string.Format(this.category + "_{0:D4}_{1}", this.self_id, this.self_action);
                    case "sfx":
                        return string.Format(this.category + "_{0:D4}_{1:G}", this.self_id, direction);
                    default:
                        return string.Format(this.category + "_{0:D4}_{1}_{2}", this.self_id, this.default_sex, this.self_action);
                }
            }
            return null;
        }

        /// <summary>
        /// Appends the split index, e.g. "sfx_0007_3" and 1 give "sfx_0007_3_1".
        /// </summary>
        public string GetDifFileName(string folder, int _dif)
        {
            return string.Format(folder + "_{0}", _dif);
        }

        /// <summary>
        /// frame is the running framecount, zero-padded to four digits: monster, id 12, sex 0,
        /// action 2, direction 3, frame 5 gives "monster_0012_0_2_3_0005.png". The name has no
        /// split index, so different split folders never hold the same name from one direction.
        /// </summary>
        public string generate_filename(int direction, int frame)
        {
            if (this.self_id != -1)
            {
                switch (this.category)
                {
                    case "aaa":
                        return string.Format(this.category + "_{0:D4}_{1:D4}.png", this.self_id, frame);
                    case "mount_head":
                        return string.Format(this.category + "_{0:D4}_{1}_{2:G}_{3:D4}.png", this.self_id, this.self_action, direction, frame);
                    case "mount_body":
                        return string.Format(this.category + "_{0:D4}_{1}_{2:G}_{3:D4}.png", this.self_id, this.self_action, direction, frame);
                    case "sfx":
                        return string.Format(this.category + "_{0:D4}_{1:G}_{2:D4}.png", this.self_id, direction, frame);
                    default:
                        return string.Format(this.category + "_{0:D4}_{1}_{2}_{3:G}_{4:D4}.png", this.self_id, this.default_sex, this.self_action, direction, frame);
                }
            }
            return null;
        }
        public int GetTypeNum(string typeStr){
            return TypeDirectory[typeStr];
        }
    }
}
