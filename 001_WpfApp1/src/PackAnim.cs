/*
 * Two unrelated jobs around packed textures. RunPackAnim finds a config file in the input folder
 * and hands it, with the paths and count, to Transformers.run, returning that call's dictionary
 * and path list. DisposPng trims a packed PNG to the area its sibling .plist uses: ReadPlistFile
 * returns the largest frame edges, and DisposPng copies that top-left region into a new bitmap
 * saved over the PNG. configName is static, so all instances share it and it keeps its value
 * between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
namespace WpfApp1 {
  class PackAnim {
    public static string offset_dir_name = Util.offsetDicName;
    public static string configName;
    private Dictionary<string, string> newToOldDic;

    public Dictionary<string, string> RunPackAnim(string input_path, string output_path1, int dif_count, out List<string> Path_list) {
      Path_list = new List<string>();
      newToOldDic = new Dictionary<string, string>();
      string newpath = output_path1;
      try {
        string[] files = Directory.GetFiles(input_path);
        foreach (string i in files) {
          // The text after the last dot is searched for inside ".ini", so an "ini" extension
          // matches; if several files match, the last one listed wins.
          if (".ini".IndexOf(i.Substring(i.LastIndexOf(".") + 1)) > -1) {
            configName = new FileInfo(i).FullName;
          }
        }
      } catch (Exception e) {
        Console.WriteLine("line45 === "+e.Message);
      }
      Transformers t = new Transformers();
      // If no file matched, configName keeps the value from an earlier call, or null on the first
      // call.
      newToOldDic = t.run(input_path,newpath, configName, dif_count, out Path_list);
      return newToOldDic;
    }
    public void DisposPng(string plistPath) {
      string pngPath = plistPath.Replace(".plist", ".png");
      if (File.Exists(pngPath)) {
        int outWidth, outHeight;
        ReadPlistFile(plistPath, out outWidth, out outHeight);
        // A zero size means the plist could not be read or held no frames, so the PNG is left
        // unchanged.
        if (outWidth != 0 && outHeight != 0) {
          string newpath = pngPath;
          Util.CheckDir(Path.GetDirectoryName(newpath));
          try {
            System.Drawing.Bitmap newbm = new System.Drawing.Bitmap(outWidth, outHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newbm);
            System.Drawing.Image images = System.Drawing.Image.FromFile(pngPath);
            g.DrawImage(images, new System.Drawing.Rectangle(0, 0, outWidth, outHeight), new System.Drawing.Rectangle(0, 0, outWidth, outHeight),
              System.Drawing.GraphicsUnit.Pixel);
            // The source is disposed before saving because Image.FromFile keeps its file locked,
            // and the bitmap is saved over that same path.
            images.Dispose();
            newbm.Save(newpath);
            newbm.Dispose();
            g.Dispose();
          } catch (Exception) {
          }
        }
      }
    }
    /// <summary>
    /// Gives the largest right and bottom frame edge in the plist's first nested dict, or 0 and 0
    /// on any error.
    /// </summary>
    private void ReadPlistFile(string path, out int outWidth, out int outHeight) {
      outWidth = 0;
      outHeight = 0;
      try {
        XDocument doc = XDocument.Load(path);
        XElement root = doc.Root;
        XElement rootdic = root.Element("dict");
        IEnumerable<XElement> keyValueList = rootdic.Element("dict").Elements();
        int index = 0;
        string key = string.Empty;
        int needWidth = 0;
        int needHeight = 0;
        foreach (XElement element in keyValueList) {
          // Entries alternate key and value, so odd positions hold each frame's own dict.
          if ((index % 2) == 0) {
            key = element.Value;
          } else {
            string currKey = string.Empty;
            int x = 0, y = 0, w = 0, h = 0;
            IEnumerable<XElement> valueKeyList = element.Elements();
            foreach (XElement vElement in valueKeyList) {
              // currKey holds the previous element's text, so this runs on the value after
              // "frame": "{{10,20},{30,40}}" loses its braces and splits into x 10, y 20, w 30, h
              // 40.
              if (currKey == "frame") {
                string[] strs = vElement.Value.Replace("{", "").Replace("}", "").Split(',');
                if (int.TryParse(strs[0], out x) && int.TryParse(strs[1], out y) && int.TryParse(strs[2], out w) && int.TryParse(strs[3], out h)) {
                }
              } else if (currKey == "rotated") {
                int t_width = 0;
                int t_height = 0;
                // A rotated frame swaps w and h, so the example gives edges 50 and 50 instead of
                // 40 and 60; values reset afterwards, so "frame" must precede "rotated" in each
                // dict.
                if (vElement.Name.LocalName == "true") {
                  t_width = x + h;
                  t_height = y + w;
                } else {
                  t_width = x + w;
                  t_height = y + h;
                }
                if (t_width > needWidth) {
                  needWidth = t_width;
                }
                if (t_height > needHeight) {
                  needHeight = t_height;
                }
                x = 0; y = 0; w = 0; h = 0;
              }
              currKey = vElement.Value;
            }
          }
          index++;
        }
        outWidth = needWidth;
        outHeight = needHeight;
      } catch (Exception) {
      }
    }
    private static bool IsTrue() {
      return true;
    }
  }
}
