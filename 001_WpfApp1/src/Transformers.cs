/*
 * Converts a source tree of png frames into renamed frames under a temporary workspace and reports
 * where they went. run recreates <output>/__tmp_for_texture__/__res__, scans the input recursively
 * for folders that hold pngs, and gives each such folder's pngs to a fresh copyFile, which copies
 * them into workspace_res and adds entries to a shared name map and config list. After every
 * folder is handled, runPack rescans workspace_res for the result folders, and SaveConfigs writes
 * the distinct split configs to ModelAtlasSplitConfigs.txt. The static workspace paths are set by
 * make_workspace and shared by all instances, so runPack and cleanup rely on an earlier
 * make_workspace.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;
using System.Security.Cryptography;
using log4net;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WpfApp1
{
    class Transformers
    {
        /// <summary>
        /// Folders holding at least one png; traversal_nodes adds a folder once per png it
        /// contains, so entries repeat until run or runPack applies Distinct.
        /// </summary>
        public List<string> Path_List = new List<string>();
        public List<string> Work_List = new List<string>();
        /// <summary>
        /// Static, so every instance shares the paths from the latest make_workspace call; cleanup
        /// and runPack read them.
        /// </summary>
        public static string workspace;
        public static string workspace_res;
        public static string root;
        public static string input_config;
        public static string __workspace__ = "__tmp_for_texture__";
        public static string __workspace_res__ = "__res__";
        public int file_index = 0;

        private static readonly CancellationTokenSource cts = new CancellationTokenSource();
        private Dictionary<string, string> cCewToOldDic;

        /// <summary>
        /// The returned map goes from each generated frame file name to "atlas#original file name",
        /// and PathtList receives the result folders under workspace_res. A dif_count above 1 makes
        /// copyFile spread one model's frames over that many numbered folders.
        /// </summary>
        public Dictionary<string, string> run(string input_path, string output_path, string input_config1, int dif_count,out List<string> PathtList)
        {
            if (!Directory.Exists(output_path))
            {
                Directory.CreateDirectory(output_path);
            }
            input_config = input_config1;
            root = input_path;
            make_workspace(output_path);
            this.traversal_nodes(input_path);
            cCewToOldDic = new Dictionary<string, string>();
            // Distinct keeps first-seen order. Each folder gets its own copyFile, so id, sex,
            // action and frame state never carry over between folders.
            List<string> subDirList = this.Path_List.Distinct().ToList();
            List<string> outConfigList = new List<string>();
            foreach (string dir in subDirList)
            {
                int pngcount = 0;
                copyFile cp = new copyFile();
                DirectoryInfo folder = new DirectoryInfo(dir);
                // Only this folder's own files are read, not its subfolders. pngcount counts pngs
                // only and becomes the frame key for names that lack the numeric parts.
                foreach (FileInfo __file in folder.GetFiles("*.*"))
                {
                    if (Path.GetExtension(__file.FullName).ToLower() == ".png")
                    {
                        cp.InitFileHolder(root, dir, input_config, __file.FullName, workspace_res, pngcount);
                        pngcount++;
                    }
                }
                cp.transfer(workspace_res, dif_count, outConfigList, cCewToOldDic, root);
            }
            // Must run after every transfer, because it scans the folders those transfers created.
            PathtList = this.runPack(output_path);//入包
            SaveConfigs(output_path, outConfigList);
            return cCewToOldDic;
        }

        private void SaveConfigs(string output_path, List<string> outConfigList)
        {
            var outConfigList2 = outConfigList.Distinct();
            // No file is written when no config lines were collected, which is the case whenever
            // dif_count is 1 or below.
            if(outConfigList2.Count() == 0)
            {
                return;
            }
            FileStream file = new FileStream(Path.Combine(output_path, "ModelAtlasSplitConfigs.txt"), FileMode.Create);
            StreamWriter sw = new StreamWriter(file);
            foreach(var config in outConfigList2)
            {
                sw.WriteLine(config);
                sw.Flush();
            }
            sw.Close();
            file.Close();
        }

        public void cleanup()
        {
            if(Directory.Exists(workspace))
            {
                Directory.Delete(workspace, true);
            }
        }

        /// <summary>
        /// Clears the input scan from Path_List first; otherwise the returned list would mix source
        /// folders with result folders.
        /// </summary>
        public List<string> runPack(string output_path)
        {
            Path_List.Clear();
            this.traversal_nodes(workspace_res);
            return this.Path_List.Distinct().ToList();
        }

        public void make_workspace(string output_path)
        {
            // An existing workspace is deleted, so frames left by an earlier run are never
            // rescanned by runPack.
            workspace = Path.Combine(output_path, Transformers.__workspace__);
            workspace_res = Path.Combine(workspace, Transformers.__workspace_res__);
            if (Directory.Exists(workspace))
            {
                Directory.Delete(workspace, true);
            }
            Directory.CreateDirectory(workspace);
            Directory.CreateDirectory(workspace_res);
        }

        public void traversal_nodes(string path)
        {
            DirectoryInfo folder = new DirectoryInfo(path);
            try
            {
                // Subfolders are visited before the folder's own files. An exception shows a
                // message and ends the scan of this folder only; callers higher in the recursion
                // carry on.
                foreach (DirectoryInfo _folder in folder.GetDirectories())
                {
                    this.traversal_nodes(_folder.FullName);
                }
                foreach (FileInfo _file in folder.GetFiles())
                {
                    if (Path.GetExtension(_file.FullName).ToLower() == ".png")
                    {
                        this.Path_List.Add(path);
                    }
                }
            }
            catch(Exception err)
            {
                MessageBox.Show("错误：" + err.Message);
            }
        }
    }
}
