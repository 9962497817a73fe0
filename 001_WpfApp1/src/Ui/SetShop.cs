/*
 * Converts ShopItemList.txt into a newly created Data/cfg_store.xls. Each tab-separated line
 * yields a tab source number, an item name, a price and a cost type. SetIndexMes then builds a
 * name-to-id map from Data/cfg_equip.xls and Data/cfg_item.xls, both of which must exist, and the
 * store sheet is written with header rows followed by one row per line, with item ids looked up by
 * name. Problems come back as message text and success returns a message with the output path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WpfApp1.tools;

namespace WpfApp1.Ui
{
    class SetShop
    {
        string xmlPath;
        /// <summary>
        /// Filled by SetIndexMes, which must run before the row loop reads it.
        /// </summary>
        public Dictionary<string, double> nameDictionary;
        public string executeXml(string inPath)
        {
            xmlPath = Path.Combine(inPath, "Data");
            List<List<string>> shopItemList = new List<List<string>>();
            string path = Path.Combine(inPath, "ShopItemList.txt");
            if (!File.Exists(path)) return "缺少" + path;
            string[] txtDir = File.ReadAllText(path, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var str in txtDir)
            {
                // Used columns: 0 is the tab source, 1 the item name, 3 "price|cost"; column 2 is
                // not read.
                string[] sp1Str = str.Split(new string[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);
                // Each line needs at least four tab columns and a fourth column with two '|'
                // parts, otherwise the indexing fails. Example: "100|0" gives price "100" and cost
                // "2".
                string[] sp2Str = sp1Str[3].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);// 1代表黄金0代表元宝,0改为2元宝，3改为10元宝其他的保留原值
                string defValue = GetCostType(sp2Str[1]);
                // Layout: [0] tab source, [1] name, [2] price, [3] mapped cost type.
                List<string> list = new List<string>() { sp1Str[0], sp1Str[1], sp2Str[0], defValue };
                shopItemList.Add(list);
            }
            string outMes = SetIndexMes();
            if (outMes != string.Empty) return outMes;

            string outPathName = Path.Combine(xmlPath, "cfg_store.xls");
            NPOIHelper npoi = new NPOIHelper(outPathName);
            npoi.CreateXml("out");
            npoi.setCellValue(0, 0, "//ver");
            npoi.setCellValue(1, 0, "//日志");
            npoi.setCellValue(2, 0, "//key");
            // Row 0 gets the key numbers 1 to 13 over columns 1 to 13.
            for (int i = 1; i <= 13; i++) npoi.setCellValue(0, i, i);
            npoi.setCellValue(3, 0, "//id");
            npoi.setCellValue(3, 1, "itemid");
            npoi.setCellValue(3, 3, "costtype");
            npoi.setCellValue(3, 4, "price");
            npoi.setCellValue(3, 5, "nowprice");
            npoi.setCellValue(3, 6, "btLeafType");
            npoi.setCellValue(3, 7, "index");
            npoi.setCellValue(3, 8, "showlaber");
            npoi.setCellValue(3, 9, "isautouse");
            npoi.setCellValue(3, 10, "condisId");
            npoi.setCellValue(3, 11, "limitbuy");
            npoi.setCellValue(3, 12, "requestID");
            npoi.setCellValue(3, 13, "OnceCount");
            npoi.setCellValue(4, 0, "序号，唯一id，不要删");
            npoi.setCellValue(4, 1, "道具ID");
            npoi.setCellValue(4, 2, "备注");
            npoi.setCellValue(4, 3, "货币类型");
            npoi.setCellValue(4, 4, "原价");
            npoi.setCellValue(4, 5, "现在价格");
            npoi.setCellValue(4, 6, "商品所在的页签(目前同页签的道具需要相邻排列)\n1：装饰 2：补给 3：强化  4：好友");
            npoi.setCellValue(4, 7, "排序");
            npoi.setCellValue(4, 8, "商品标签 \n1：热销 2：限购 3：限时 4：新品 5：折扣 6：特购");
            npoi.setCellValue(4, 9, "购买后是否自动使用 0=否 1=是");
            npoi.setCellValue(4, 10, "满足显示道具,触发脚本ID，[@CanShowShopItemXX]");
            npoi.setCellValue(4, 11, "1=每日限购2=每周限购3=永久限购\n格式: 1#99 2#99 3#99");
            npoi.setCellValue(4, 12, "可购买条件（配置条件表id)，[@CanBuyShopItemXX]");
            npoi.setCellValue(4, 13, "每次最少买多少个#每次最多买多少个\n如: 1#1     每次最多买1个\n如: 10#20 每次最少买10个 最多20个");
            int num = 1;
            foreach (var save in shopItemList)
            {
                // Rows 0–4 are headers, so the first item (num 1) lands on row 5.
                int row = num + 4;
                double btLeafType = GetBtLeafType(save[0]);
                int costtype, price; double outKey;
                int.TryParse(save[3], out costtype);
                int.TryParse(save[2], out price);
                // A name found in neither sheet leaves outKey at 0, so the item id column shows 0.
                nameDictionary.TryGetValue(save[1], out outKey);
                npoi.setCellValue(row, 0, num);
                npoi.setCellValue(row, 1, outKey);
                npoi.setCellValue(row, 2, save[1]);
                npoi.setCellValue(row, 3, costtype);
                // The price goes only to the "nowprice" column; the "price" column 4 stays empty.
                npoi.setCellValue(row, 5, price);
                npoi.setCellValue(row, 6, btLeafType);
                npoi.setCellValue(row, 7, num);
                // The same computed value fills both the tab column and the label column.
                npoi.setCellValue(row, 8, btLeafType);
                // The running number num also serves as id, sort index, condisId and requestID.
                npoi.setCellValue(row, 10, num);
                npoi.setCellValue(row, 12, num);
                npoi.setCellValue(row, 13, "1#1");
                num++;
            }
            try
            {
                npoi.WriteXml();
            }
            catch (Exception ex)
            {
                return outPathName + " 被占用";
            }

            return "导出成功\r\n" + outPathName;
        }
        /// <summary>
        /// Reads column 0 as id and column 1 as name from the first sheet of cfg_equip.xls, then
        /// cfg_item.xls. A later row with the same name overwrites the earlier id, so cfg_item.xls
        /// wins on duplicates; an unparsable id is stored as 0.
        /// </summary>
        string SetIndexMes() // 设置列表的名称id
        {
            nameDictionary = new Dictionary<string, double>();
            int numb = 0;


            string outPathName = Path.Combine(xmlPath, "cfg_equip.xls");
            if (!File.Exists(outPathName)) return "缺少cfg_equip.xls";
            try
            {
                NPOIHelper npoi = new NPOIHelper(outPathName);
                // Like ReadXml, this also copies the file to the backup folder before loading.
                var sheet = npoi.ReadOnlydXml(false);
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    // numb and i advance together, so the row read is always row i.
                    var row = sheet.GetRow(numb);
                    if (row != null && row.GetCell(0) != null && row.GetCell(1) != null)
                    {
                        string id = row.GetCell(0).ToString();
                        string name = row.GetCell(1).ToString();
                        double num;
                        double.TryParse(id, out num);
                        double oldNum;
                        if (nameDictionary.TryGetValue(name, out oldNum))
                        {
                            nameDictionary[name] = num;
                        }
                        else
                        {
                            nameDictionary.Add(name, num);
                        }
                    }
                    numb++;
                }
            }
            catch (Exception ex)
            {
                return outPathName + " 被占用";
            }


            outPathName = Path.Combine(xmlPath, "cfg_item.xls");
            if (!File.Exists(outPathName)) return "缺少cfg_item.xls";
            try
            {
                NPOIHelper npoi = new NPOIHelper(outPathName);
                var sheet = npoi.ReadOnlydXml(false);
                numb = 0;
                for (int i = 0; i <= sheet.LastRowNum; i++)
                {
                    var row = sheet.GetRow(numb);
                    if (row != null && row.GetCell(0) != null && row.GetCell(1) != null)
                    {
                        string id = row.GetCell(0).ToString();
                        string name = row.GetCell(1).ToString();
                        double num;
                        double.TryParse(id, out num);
                        double oldNum;
                        if (nameDictionary.TryGetValue(name, out oldNum))
                        {
                            nameDictionary[name] = num;
                        }
                        else
                        {
                            nameDictionary.Add(name, num);
                        }
                    }
                    numb++;
                }
            }
            catch (Exception ex)
            {
                return outPathName + " 被占用";
            }

            return string.Empty;
        }
        /// <summary>
        /// Computes floor(n/2)+1: 0 and 1 give 1, 2 and 3 give 2, 5 gives 3; text that is not a
        /// number gives 0.
        /// </summary>
        double GetBtLeafType(string typeNum)
        {
            if (double.TryParse(typeNum, out double outTypeNum))
            {
                double outValue = Math.Floor(outTypeNum / 2) + 1;
                return outValue;
            }
            return 0;
        }
        /// <summary>
        /// Maps "0" to "2" and "3" to "10"; any other value passes through unchanged.
        /// </summary>
        string GetCostType(string cost)
        {
            if (cost == "0") return "2";
            if (cost == "3") return "10"; // 3:天空卷轴 改为 10:积分
            return cost;
        }
    }



}
