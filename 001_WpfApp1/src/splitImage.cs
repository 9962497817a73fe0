/*
 * Splits a folder of numbered sprite frames into per-action, per-direction output folders,
 * following a config.json in that folder. RunSplit resets the per-run state and loads the json
 * settings into static fields. It then finds the highest frame number and picks splitByNormal,
 * which repeats the action layout in numbered blocks, or splitBySpecial, which makes a single
 * pass. Both go through splitActions, which works out each source frame index, copies or converts
 * the image with safe_copyfile and records its offset through handle_offset. RunSplit finally
 * writes the collected offsets to offsets.txt. The static fields are shared by all instances and
 * overwritten on every run, so RunSplit has to run before the split methods see valid settings.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WpfApp1
{
    class splitImage
    {
        public static IConfiguration Configuration { get; set; }
        /// <summary>
        /// The action list from config.json, replaced by each RunSplit call.
        /// </summary>
        public static List<Action> actions;
        public string result;
        /// <summary>
        /// Recreated at the start of each run; RunSplit joins its entries into noTxtStr, one per
        /// line.
        /// </summary>
        public static List<string> NoTxtList;
        /// <summary>
        /// Shape of config.json. gender_support and Special_tag arrive as strings and are later
        /// parsed with int.Parse, and only the digits of image_format are used.
        /// </summary>
        public class Data
        {
            public string gender_support { get; set; }
            public string Special_tag { get; set; }
            public string image_format { get; set; }
            public int start_img { get; set; }
            public List<Action> actions { get; set; }
        }
        /// <summary>
        /// One animation entry; every field is kept as a string and parsed with int.Parse in
        /// splitActions. dir, no_act_name and ignore_offset may be missing from the json, and
        /// ReadJsonAction fills in defaults for them.
        /// </summary>
        public class Action
        {
            public string start { get; set; }
            public string frame { get; set; }
            public string skip { get; set; }
            public string output { get; set; }
            public string dir { get; set; }
            public string no_act_name { get; set; }
            public string ignore_offset { get; set; }
        }

        /// <summary>
        /// These defaults only hold until RunSplit overwrites them from config.json.
        /// </summary>
        public static int gender_support = 0;
        public static bool Special_tag = false;
        /// <summary>
        /// Composite format for source frame names; with "{0:D6}", frame 42 becomes "000042".
        /// </summary>
        public static string img_name_format = "{0:D6}";
        public static int start_img_id = 0;

        public static string[] action_keys = new string[] { "start", "frame", "skip", "output" };
        public static string offset_dir_name = Util.offsetDicName;

        /// <summary>
        /// Stored by RunSplit and read by safe_copyfile to choose how each frame is written; null
        /// counts as not checked.
        /// </summary>
        private bool? isChecked2;
        private bool? isChecked3;

        public static object JsonMapper { get; private set; }

        public void Main(string[] args)
        {

        }

        /// <summary>
        /// Maps an output image key to its [x, y] offset, filled by handle_offset and serialized by
        /// SaveOffsets; a new dictionary is made for each run.
        /// </summary>
        private Dictionary<string, List<int>> newOffsetTxtDic;

        /// <summary>
        /// Extension used for both the source frame names and the output names; RunSplit replaces
        /// it with the caller's value.
        /// </summary>
        private string endName = ".bmp";
        /// <summary>
        /// Output goes into a subfolder named after the input folder: input "D:\res\hum" gives
        /// output_dir "&lt;output_path1&gt;\hum". The return value is a status message rather than
        /// an exception.
        /// </summary>
        public string RunSplit(string input_path, string output_path1,out string output_dir,out string noTxtStr,bool? _isChecked2,bool? _isChecked3,string _endName)
        {
            string input_dir = Path.GetFileNameWithoutExtension(input_path);
            string output_path = Path.Combine(output_path1, input_dir);
            output_dir = output_path;
            isChecked2 = _isChecked2;
            isChecked3 = _isChecked3;
            noTxtStr = string.Empty;
            // These are static or instance state left from a previous run, so they are reset here
            // before anything reads them.
            NoTxtList = new List<string>();
            endName = _endName;
            newOffsetTxtDic = new Dictionary<string, List<int>>();
            // The output folder is created before config.json is checked, so it exists even when
            // the run stops early.
            Util.CreateDir(output_path);
            offset_dir_name = Util.offsetDicName;
            //确认是导入目录还是import
            string json_path = Path.Combine(input_path, "config.json");
            if (!File.Exists(json_path))
            {
                result = "执行失败，导入目录中没有config.json文件！";
                return result;
            }
            // Each reader opens and deserializes config.json again, so the file is parsed five
            // times.
            actions = ReadJsonAction(json_path);
            gender_support = ReadJsonSupport(json_path);
            img_name_format = ReadJsonFormat(json_path);
            start_img_id = ReadJsonStart_img(json_path);
            Special_tag = ReadJsonSpecial(json_path);
            // Offsets are handled only when the offset subfolder exists inside the input folder.
            bool offset_support = false;
            string offset_dir_path = Path.Combine(input_path, offset_dir_name);
            if (Directory.Exists(offset_dir_path))
            {
                offset_support = true;
            }
            //获取input_path下有多少图片
            int png_count = checkInputPathRes(input_path);
            if (png_count <= 0)
            {
                result = "执行失败，文件夹中没有图片！";
                return result;
            }
            if (!Special_tag)
            {
                splitByNormal(actions, input_path, output_path, offset_support, png_count);
            }
            else {
                splitBySpecial(actions, input_path, output_path, offset_support);
            }
            // offsets.txt is written only when the offset folder existed; SaveOffsets also skips
            // it when nothing was recorded.
            if (offset_support)
            {
                string parm_data_path = Path.Combine(output_path, "offsets.txt");
                SaveOffsets(parm_data_path);
            }
            if (NoTxtList.Count > 0) {
                noTxtStr = NoTxtList.Aggregate("", (current, txtStr) => current + txtStr + "\n");
            }
            result = "执行成功";
            return result;
        }
        /// <summary>
        /// 保存偏移到单独的文件中
        /// </summary>
        /// <param name="file_path"></param>
        private void SaveOffsets(string file_path)
        {
            // With no recorded offsets no file is created, and any old offsets.txt is left
            // untouched.
            if (newOffsetTxtDic.Count == 0) return;
            //序列化dic为json
            using (FileStream fs = new FileStream(file_path, FileMode.Create, FileAccess.ReadWrite))
            {
                StreamWriter sw = new StreamWriter(fs);
                // Produces a JSON object whose keys are image keys and whose values are [x, y]
                // arrays.
                string jsonStr = JsonConvert.SerializeObject(newOffsetTxtDic, Formatting.Indented);
                sw.WriteLine(jsonStr);
                sw.Close();
                fs.Dispose();
                fs.Close();
            }
        }
        /// <summary>
        /// Writes one frame to its output path. A missing source only sets result to a failure
        /// message and returns, and the caller carries on with the next frame.
        /// </summary>
        public void safe_copyfile(string file_input_path, string file_output_path)
        {
            if (!File.Exists(file_input_path))
            {
                result = "执行失败，导入目录错误";
                return;
            }
            // isChecked2 wins when both options are set; the == true test treats null as
            // unchecked.
            if (isChecked2 == true)
            {
                string filename = Path.GetFileNameWithoutExtension(file_output_path);
                string dir = Path.GetDirectoryName(file_output_path);
                ImageLibraries.WipeBlackImage(file_input_path, dir, filename);
            }
            else if (isChecked3 == true)
            {
                string filename = Path.GetFileNameWithoutExtension(file_output_path);
                string dir = Path.GetDirectoryName(file_output_path);
                ImageLibraries.WipeBlackImage3(file_input_path, dir, filename);
            }
            else
            {
                // For bmp sources BmpToPng is given the target folder and the name without its
                // extension. Other files are copied to the exact output path, overwriting any
                // existing file.
                if (file_input_path.ToLower().EndsWith("bmp"))
                {
                    string filename = Path.GetFileNameWithoutExtension(file_output_path);
                    string dir = Path.GetDirectoryName(file_output_path);
                    ImageLibraries.BmpToPng(file_input_path, dir, filename);
                }
                else
                {
                    File.Copy(file_input_path, file_output_path, true);
                }

            }
        }

        /// <summary>
        /// 把正常的大图切割为小图
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="input_path"></param>
        /// <param name="pack_output_path"></param>
        /// <param name="offset_support"></param>
        /// <param name="begin_frame"></param>
        /// <param name="u_pack_idx"></param>
        public void splitActions(List<Action> actions, string input_path, string pack_output_path, bool offset_support, int begin_frame, string u_pack_idx)
        {
            // Reorders output direction numbers when an action has 16 directions: even i maps to
            // i/2 and odd i maps to 8+(i-1)/2, so i=3 gives 9 and i=4 gives 2.
            Dictionary<int, int> file_img = new Dictionary<int, int>()
            {
                { 0,0},
                { 1,8},
                { 2,1},
                { 3,9},
                { 4,2},
                { 5,10},
                { 6,3},
                { 7,11},
                { 8,4},
                { 9,12},
                { 10,5},
                { 11,13},
                { 12,6},
                { 13,14},
                { 14,7},
                { 15,15}
            };
            foreach (Action action in actions)
            {
                int start = int.Parse(action.start);
                int frame = int.Parse(action.frame);
                int skip = int.Parse(action.skip);
                // Surrounding quote marks in the json value are stripped before the name is used
                // as a folder.
                string folder = action.output.Trim('\"');
                string folder_path = Path.Combine(pack_output_path, folder);
                // In special mode each action is nested under a folder named after its start
                // index.
                if (Special_tag == true)
                {
                    folder_path = Path.Combine(Path.Combine(pack_output_path, start.ToString()), folder);
                }
                safe_mkdir(folder_path);
                // Eight directions unless the action gives dir; ReadJsonAction turns a missing dir
                // into "", which keeps the default.
                int dir = 8;
                if (action.dir.Length > 0)
                {
                    dir = int.Parse(action.dir);
                }
                // With folder "walk", direction 2, frame 5 and endName ".png" this yields
                // "walk_2_0005.png"; with no_act_name 1 the folder is dropped and the name is
                // "20005.png".
                string einName_name = "{0}_{1:G}_{2:D4}" + endName;
                bool bo = false;
                if (int.Parse(action.no_act_name) == 1)
                {
                    einName_name = "{0:G}{1:D4}" + endName;
                    bo = true;
                }
                bool ignore_offset = false;
                if (int.Parse(action.ignore_offset) == 1)
                {
                    ignore_offset = true;
                }
                for (int i = 0; i < dir; i++)
                {
                    int img_num = i;
                    //16方向时需要重排输出的方向序号
                    if (dir == 16 && file_img != null)
                    {
                        // Every key from 0 to 15 is present, so the lookup always replaces
                        // img_num.
                        file_img.TryGetValue(i, out img_num);
                    }

                    for (int j = 0; j < frame; j++)
                    {
                        // Each direction takes frame+skip source images, of which only the first
                        // frame are used. For example begin_frame 0, start 10, frame 4, skip 2,
                        // i=1 and j=3 give 0+10+1*6+3 = 19.
                        int png_id = begin_frame + start + i * (frame + skip) + j;
                        // With "{0:D6}" and endName ".bmp", frame 19 is read from "000019.bmp".
                        string img_file_name = string.Format(img_name_format + endName, png_id);
                        string output_name = "";
                        if (bo == true)
                        {
                            output_name = string.Format(einName_name, img_num, j);
                        }
                        else
                        {
                            output_name = string.Format(einName_name, folder, img_num, j);
                        }
                        string output_file_path = Path.Combine(folder_path, output_name);
                        string input_file_path = Path.Combine(input_path, img_file_name);
                        string offset_file_path = "";
                        safe_copyfile(input_file_path, output_file_path);
                        if (offset_support == true && ignore_offset == false)
                        {
                            string offset_file_name = string.Format(img_name_format + ".txt", png_id);
                            offset_file_path = Path.Combine(input_path, offset_dir_name, offset_file_name);
                            // splitByNormal passes its block number here, while splitBySpecial
                            // passes "" so the action's start is used instead.
                            string pid = u_pack_idx;
                            if (String.IsNullOrEmpty(u_pack_idx))
                            {
                                pid = start.ToString();
                            }
                            handle_offset(output_file_path, offset_file_path, pid);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 处理偏移文件（读取偏移、保存偏移）
        /// </summary>
        /// <param name="png_path"></param>
        /// <param name="offset_file_path"></param>
        /// <param name="u_pack_idx"></param>
        private void handle_offset(string png_path, string offset_file_path, string u_pack_idx)
        {
            // Frames without an offset file are skipped silently.
            if (!File.Exists(offset_file_path)) return;
            //读取偏移文件
            string file_str = File.ReadAllText(offset_file_path, Encoding.Default);
            // Lines are split on CRLF only, so a file with bare LF endings comes out as one entry
            // and is ignored by the length check.
            string[] offsets = file_str.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (offsets.Length >= 2)
            {
                string png_name = Path.GetFileNameWithoutExtension(png_path);
                // Output "walk_2_0005" in block "0" gives key "0#walk_2_0005.png", or
                // "1#0#walk_2_0005.png" with gender support on. The key always ends in .png
                // whatever endName is.
                string newPngStr = u_pack_idx + "#" + png_name + ".png";
                if (gender_support == 1)
                {
                    newPngStr = "1#" + newPngStr;
                }
                // The first value stored for a key is kept. The pair is stored only when both of
                // the first two lines parse as integers.
                if (!newOffsetTxtDic.TryGetValue(newPngStr, out var val))
                {
                    if (int.TryParse(offsets[0], out var x) && int.TryParse(offsets[1], out var y))
                    {
                        newOffsetTxtDic.Add(newPngStr, new List<int> { x, y });
                    }
                }
            }
        }
        /// <summary>
        /// 正常的切割
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="input_path"></param>
        /// <param name="output_path"></param>
        /// <param name="offset_support"></param>
        /// <param name="png_count"></param>
        public void splitByNormal(List<Action> actions, string input_path, string output_path, bool offset_support, int png_count)
        {
            //获取配置偏移
            int action_len = actions.Count;
            // The block length comes from the last action only, so the other actions fit inside a
            // block only if they end before it does.
            Action _action = actions[action_len - 1];
            int dir = 8;
            if (_action.dir.Length > 0)
            {
                dir = int.Parse(_action.dir);
            }
            // For example, start 200, frame 8, skip 2 and 8 directions give 200 + 10*8 = 280.
            int end_img_id = int.Parse(_action.start) + (int.Parse(_action.frame) + int.Parse(_action.skip)) * dir;
            // A block length of zero would make the division below meaningless, so nothing is
            // split.
            if (end_img_id - start_img_id == 0)
            {
                return;
            }
            // The leading frames before start_img_id are taken off the total only when there are
            // more frames than that.
            if (png_count > start_img_id)
            {
                png_count = png_count - start_img_id;
            }
            // Number of blocks, rounded up: 561 frames, start_img_id 0 and a block length of 280
            // give ceil(2.0036) = 3 blocks, numbered 0 to 2.
            double count = Math.Ceiling((double)png_count / (end_img_id - start_img_id));
            //遍历img
            for (int i = 0; i < count; i++)
            {
                // Block 1 of a 280-frame layout starts reading at frame 280; start_img_id is not
                // added to this base.
                int begin_frame = i * (end_img_id - start_img_id);
                // With gender support each block's actions go under "<block>\女". That subfolder is
                // created later by safe_mkdir inside splitActions, because CreateDirectory also
                // makes missing parent folders.
                if (gender_support == 1)
                {
                    //创建性别目录
                    string sexText = i.ToString();
                    string _output_path = Path.Combine(output_path, sexText);
                    string parent_path = Path.Combine(_output_path, "女");
                    safe_mkdir(_output_path);
                    splitActions(actions, input_path, parent_path, offset_support, begin_frame, i.ToString());
                }
                else
                {
                    string _output_path = Path.Combine(output_path, i.ToString());
                    safe_mkdir(_output_path);
                    splitActions(actions, input_path, _output_path, offset_support, begin_frame, i.ToString());
                }
            }
        }
        /// <summary>
        /// 特殊的处理
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="input_path"></param>
        /// <param name="output_path"></param>
        /// <param name="offset_support"></param>
        public void splitBySpecial(List<Action> actions, string input_path, string output_path, bool offset_support)
        {
            // A single pass from frame 0 with an empty block id, so offset keys use each action's
            // start instead.
            int begin_frame = 0;
            splitActions(actions, input_path, output_path, offset_support, begin_frame, "");
        }
        /// <summary>
        /// Creates the folder and any missing parents; an existing folder is left as it is.
        /// </summary>
        public void safe_mkdir(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
        /// <summary>
        /// Fills in missing optional fields so that the later Length and int.Parse calls in
        /// splitActions do not meet null: dir becomes "" (8 directions), and no_act_name and
        /// ignore_offset become "0".
        /// </summary>
        public static List<Action> ReadJsonAction(string path)
        {
            StreamReader sr = File.OpenText(path);
            string r = sr.ReadToEnd();
            sr.Close();
            Data json = JsonConvert.DeserializeObject<Data>(r);
            for (int i = 0; i < json.actions.Count; i++)
            {
                if (json.actions[i].dir == null)
                {
                    json.actions[i].dir = "";
                }
                if (json.actions[i].no_act_name == null)
                {
                    json.actions[i].no_act_name = "0";
                }
                if (json.actions[i].ignore_offset == null)
                {
                    json.actions[i].ignore_offset = "0";
                }
            }
            return json.actions;
        }
        /// <summary>
        /// Turns the digits of image_format into a zero-padded width: "%06d" gives "{0:D6}". A
        /// value with no digits gives "{0:G}", and null or empty is returned unchanged.
        /// </summary>
        public static string ReadJsonFormat(string path)
        {
            StreamReader sr = File.OpenText(path);
            string r = sr.ReadToEnd();
            sr.Close();
            Data json = JsonConvert.DeserializeObject<Data>(r);
            if (json.image_format != null)
            {
                if (json.image_format.ToString().Length > 0)
                {
                    string str = Regex.Replace(json.image_format.ToString(), @"[^0-9]+", "");
                    if (str.Length == 0)
                    {
                        return "{0:G}";
                    }
                    else
                    {
                        int num = int.Parse(str);
                        return "{0:D" + num.ToString() + "}";
                    }
                }
                else
                {
                    return json.image_format;
                }

            }
            else
            {
                return json.image_format;
            }
        }
        /// <summary>
        /// start_img is already an int, so the regex only strips a minus sign: -5 becomes 5. A
        /// missing or zero value returns 0.
        /// </summary>
        public static int ReadJsonStart_img(string path)
        {
            StreamReader sr = File.OpenText(path);
            string r = sr.ReadToEnd();
            sr.Close();
            Data json = JsonConvert.DeserializeObject<Data>(r);
            if (json.start_img != 0)
            {
                if (json.start_img.ToString().Length > 0)
                {
                    string str = Regex.Replace(json.start_img.ToString(), @"[^0-9]+", "");
                    if (str.Length == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return int.Parse(str);
                    }
                }
                else
                {
                    return json.start_img;
                }
            }
            else
            {
                return json.start_img;
            }
        }
        /// <summary>
        /// Returns 1 only when gender_support parses to 1, and 0 for any other number or a missing
        /// value. A non-numeric string makes int.Parse throw a FormatException.
        /// </summary>
        public static int ReadJsonSupport(string path)
        {
            StreamReader sr = File.OpenText(path);
            string r = sr.ReadToEnd();
            sr.Close();
            Data json = JsonConvert.DeserializeObject<Data>(r);
            if (json.gender_support != null)
            {
                if (int.Parse(json.gender_support.ToString()) == 1)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// Same rule as ReadJsonSupport: true only when Special_tag parses to 1. A non-numeric
        /// string throws.
        /// </summary>
        public static bool ReadJsonSpecial(string path)
        {
            StreamReader sr = File.OpenText(path);
            string r = sr.ReadToEnd();
            sr.Close();
            Data json = JsonConvert.DeserializeObject<Data>(r);
            if (json.Special_tag != null)
            {
                if (int.Parse(json.Special_tag.ToString()) == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// Searches all subfolders for png and bmp files with purely numeric names and returns the
        /// largest number plus one. For example, 000000.bmp to 000559.bmp give 560, and gaps in the
        /// numbering are not noticed.
        /// </summary>
        public int checkInputPathRes(string input_path)
        {
            int png_count = 0;
            var fileList = Directory.GetFiles(input_path, "*.*", SearchOption.AllDirectories)
                           .Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".bmp"));
            foreach (string file_path in fileList)
            {
                string filename = Path.GetFileNameWithoutExtension(file_path);
                int f_id = -1;
                if (int.TryParse(filename, out f_id))
                {
                    if (f_id > png_count)
                    {
                        png_count = f_id;
                    }
                }
            }
            return png_count + 1;
        }
    }
}
