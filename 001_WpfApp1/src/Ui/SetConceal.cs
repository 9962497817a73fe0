/*
 * Comments out script lines that use a command from a fixed table and collects the commands it
 * found. executeXml needs its three steps in this order. InitOrderName fills useUrderName.
 * ChangeAllTxt passes every .txt script under four Envir subfolders to ReadTxtMes, which prefixes
 * matching lines with ; and records command plus note in writeOrder. WriteOrderTxt then saves
 * those entries to 脚本注释.txt in Envir\Data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WpfApp1.Ui
{
    internal class SetConceal
    {
        /// <summary>
        /// key 小写
        /// </summary>
        public Dictionary<string, string> useUrderName;
        /// <summary>
        /// Holds unique entries of the form text, four spaces, note. Only the keys are read.
        /// </summary>
        public Dictionary<string, bool> writeOrder;
        private string usePath;
        private string envirPath;
        private string xmlPath;
        public string executeXml(string inPath)
        {
            usePath = inPath;
            envirPath = Path.Combine(inPath, @"Envir");
            xmlPath = Path.Combine(inPath, @"Envir\Data");
            InitOrderName();
            ChangeAllTxt();
            WriteOrderTxt();
            return "导出成功！";
        }

        private void ChangeAllTxt()
        {
            // Reset here so entries from an earlier call do not carry into this run's list.
            writeOrder = new Dictionary<string, bool>();
            List<string> lookDirPath = new List<string>()
            {
                "MapQuest_Def", "Market_Def", "QuestDiary", "Robot_def"
            };
            foreach (var dir in lookDirPath)
            {
                var txtPath = Path.Combine(envirPath, dir);
                // All four folders must exist. Subfolders are searched, and the .txt match is
                // case-sensitive.
                foreach (var filepath in Directory.GetFiles(txtPath, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".txt")))
                {
                    ReadTxtMes(filepath);
                }
            }
        }

        /// <summary>
        /// Rebuilds the file line by line and writes it back. A line that already starts with ; is
        /// copied unchanged, so running twice does not comment a line twice.
        /// </summary>
        private void ReadTxtMes(string txtPath)
        {
            if (!File.Exists(txtPath))
            {
                return;
            }
            string result = string.Empty;
            // Splits only on CRLF and keeps empty lines, so the rewritten file has the same line
            // count.
            var arry = File.ReadAllText(txtPath, Encoding.Default).Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (var itemstr in arry)
            {
                if (string.IsNullOrEmpty(itemstr))
                {
                    // Blank lines become a single space, and every other output line also gets a
                    // trailing space before its CRLF.
                    result += " \r\n";
                    continue;
                }
                if (itemstr[0].ToString() == ";")
                {
                    result += itemstr + " \r\n";
                    continue;
                }
                string changeStr = string.Empty;
                // Trimming lets an indented line match the table and the ^-anchored patterns
                // below.
                string contentStr = itemstr.Trim();
                // First check: the whole line is a command from the table, for example UpdateItem.
                // The recorded entry keeps the untrimmed line.
                if (useUrderName.TryGetValue(contentStr.ToLower(), out string str))
                {
                    changeStr = itemstr + "    " + str;
                }
                if (string.IsNullOrEmpty(changeStr))
                {
                    // Second check: the first run of word characters after any dot in the line.
                    // For example, x.SetCustomItemText 1 is checked as SetCustomItemText.
                    var itemstrs = new Regex(@"\.([\w]+)", RegexOptions.IgnoreCase).Match(contentStr).Groups[1].Value;
                    if (!string.IsNullOrEmpty(itemstrs) && useUrderName.TryGetValue(itemstrs.ToLower(), out str))
                    {
                        changeStr = itemstrs + "    " + str;
                    }
                }
                if (string.IsNullOrEmpty(changeStr))
                {
                    // Third check: the word at the start of the line. If that word is not, the
                    // word after the single following space is used instead, so not CHECKFENGHAO 1
                    // records CHECKFENGHAO. If that word is not in the table, the check falls back
                    // to not, which never matches.
                    var itemstrs = new Regex(@"^([\w]+)", RegexOptions.IgnoreCase).Match(contentStr).Groups[1].Value;
                    if (!string.IsNullOrEmpty(itemstrs))
                    {
                        if (itemstrs.ToLower() == "not")
                        {
                            var itemstrsNot = new Regex(@"^not ([\w]+)", RegexOptions.IgnoreCase).Match(contentStr).Groups[1].Value;
                            if (!string.IsNullOrEmpty(itemstrsNot) && useUrderName.TryGetValue(itemstrsNot.ToLower(), out _))
                            {
                                itemstrs = itemstrsNot;
                            }
                        }
                        if (!string.IsNullOrEmpty(itemstrs) && useUrderName.TryGetValue(itemstrs.ToLower(), out str))
                        {
                            changeStr = itemstrs + "    " + str;
                        }
                    }
                }
                // A matched line is kept in the file but disabled by a leading ;, and its entry
                // goes to writeOrder.
                if (!string.IsNullOrEmpty(changeStr))
                {
                    result += ";" + itemstr + " \r\n";
                    AddWriteOrder(changeStr);
                }
                else
                {
                    result += itemstr + " \r\n";
                }
            }
            using (FileStream fs = new FileStream(txtPath, FileMode.OpenOrCreate))
            {
                StreamWriter wr = new StreamWriter(fs, Encoding.Default);
                // The buffered text already ends with CRLF, and WriteLine adds one more line
                // break.
                wr.WriteLine(result);
                wr.Flush();
                wr.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Duplicates are ignored, so each distinct command-and-note pair appears only once in the
        /// output list.
        /// </summary>
        private void AddWriteOrder(string changeStr)
        {
            if (!writeOrder.TryGetValue(changeStr, out _))
            {
                writeOrder.Add(changeStr, true);
            }
        }

        /// <summary>
        /// Writes one entry per line and replaces any existing file. Envir\Data must exist, because
        /// FileMode.Create does not create folders.
        /// </summary>
        private void WriteOrderTxt()
        {
            string txtResult = string.Empty;
            foreach (var item in writeOrder)
            {
                txtResult += item.Key + " \r\n";
            }
            FileStream fss = new FileStream(Path.Combine(xmlPath, "脚本注释.txt"), FileMode.Create);
            StreamWriter wrs = new StreamWriter(fss, Encoding.Default);
            wrs.WriteLine(txtResult);
            wrs.Close();
            fss.Close();
        }

        /// <summary>
        /// Keys are written in mixed case here but stored lowercase, and lookups lowercase their
        /// input, so matching ignores case. Two keys that differ only in case would make Add throw
        /// ArgumentException. Each value is copied as it stands after the command in the output
        /// list; most start with // and some do not.
        /// </summary>
        private void InitOrderName()
        {
            Dictionary<string, string> useDic1 = new Dictionary<string, string>();
            useDic1.Add("MoveMonsters", "//未知插件命令");
            useDic1.Add("startELF", "//未知插件命令");
            useDic1.Add("DelMonHpEx", "//未知插件命令");
            useDic1.Add("DELMONHP", "//未知插件命令");
            useDic1.Add("CHECKMYSHOP", "//无效命令");
            useDic1.Add("CHECKSHOPNAME", "//无效命令");
            useDic1.Add("ESPStartSee", "//未知插件命令");
            useDic1.Add("SETSHOWITEMMSG", "//无效命令");
            useDic1.Add("PLAYMAGICBALLEFFECT", "//参数不匹配");
            useDic1.Add("STARTPICKUP", "//未知插件命令");
            useDic1.Add("ThroughHum", "//参数不匹配");
            useDic1.Add("CHECKMAPDUMMYCOUNT", "//替换命令CHECKMAPDUMMYPLAYCOUNT");
            useDic1.Add("SETDUMMYCONFIGFILENAME", "//无效命令");
            useDic1.Add("CLOSECLIENTBUFF", "//建议替换为BUFF系统");
            useDic1.Add("CheckFluteCount", "//替换命令CHECKDRILLHOLECOUNT");
            useDic1.Add("GetItemStoneInfo", "//无效命令");
            useDic1.Add("getCustomItemText", "//无效命令");
            useDic1.Add("ADDNAMEDATETIMELIST", "//无效命令");
            useDic1.Add("CHANGESTATE", "//替换命令MAKEPOSION");
            useDic1.Add("SetBlastHitRate", "//替换命令Return");
            useDic1.Add("OpenGodBless", "//替换为自定义装备");
            useDic1.Add("clearLinkItem", "//无效命令");
            useDic1.Add("LOCKUPDATEABIL", "//替换命令ADDATTLIST");
            useDic1.Add("UpdateItem", "//替换命令SENDUPGRADEITEM");
            useDic1.Add("SetCustomItemValue", "//替换命令CHANGECUSTOMITEMVALUE");
            useDic1.Add("SetCustomItemAbil", "//替换命令CHANGECUSTOMITEMABIL");
            useDic1.Add("GetItemFieldValue", "//无效命令");
            useDic1.Add("SetCustomItemProgressbarValue", "//替换命令CHANGECUSTOMITEMPROGRESSBARVALUE");
            useDic1.Add("SETCUSTOMITEMPROGRESSBAR", "//替换命令CHANGECUSTOMITEMPROGRESSBAR");
            useDic1.Add("SetCustomItemText", "//替换为CHANGECUSTOMITEMTEXT");
            useDic1.Add("SETFLUTECOUNT", "//替换命令DRILLHOLE");
            useDic1.Add("EXTRACTSTRING", "//替换命令GETVALIDSTRSUPER");
            useDic1.Add("OpenStoratge", "//替换命令CHANGESTORAGE");
            useDic1.Add("GIVEFENGHAO", "//替换命令CONFERTITLE");
            useDic1.Add("ScatterMonItems", "//替换命令MonItemsex");
            useDic1.Add("CheckStorageOpen", "//无效命令");
            useDic1.Add("RangeHarm", "//参数不匹配");
            useDic1.Add("SetNextDamage", "//无效命令");
            useDic1.Add("SortVarToList", "//替换命令SortVarToList");
            useDic1.Add("GetCustomItemProgressbarValue", "//无效命令");
            useDic1.Add("SuperMoveMsg", "替换命令SendCenterMsg");
            useDic1.Add("GetCustomItemProgressbar", "//无效命令");
            useDic1.Add("ClearVarp", "//无效命令");
            useDic1.Add("SCREENEFFECT", "替换命令Deleffects");
            useDic1.Add("SETSTORAGEOPEN", "//未知插件命令");
            useDic1.Add("SHOPSTALL", "//替换命令ForbidMyShop");
            useDic1.Add("RELIVE", "//未知插件命令");
            useDic1.Add("RepairWall", "//未知插件命令");
            useDic1.Add("CHANGEHUMNAMEFILE", "//替换命令AddTextList");
            useDic1.Add("CheckUpgradeCount", "//替换命令CheckItemUpgradeCount");
            useDic1.Add("CHECKFENGHAO", "//替换命令CHECKTITLE");
            useDic1.Add("AddHumNewValue", "//替换命令ChangeHumNewValue");
            useDic1.Add("RECYCFENGHAO", "//替换命令DEPRIVETITLE");
            useDic1.Add("activationcasket", "//替换命令SetSndaItemBox");
            useDic1.Add("CHECKTITLE", "//未知插件命令");
            useDic1.Add("ExtBagPageCount", "//替换命令EXTBAGOPENITEMCOUNT");
            useDic1.Add("SetSndacasket", "//替换命令SetSndaItemBox");
            useDic1.Add("ShowGodBless", "//替换为自定义装备系统");
            useDic1.Add("GOLDCOUNT", "//替换命令MONEY");
            useDic1.Add("GetSkillDecCD", "//替换命令GetSkillCSCD");
            useDic1.Add("OpenAutoPickItem", "//替换命令PICKUPITEMS");
            useDic1.Add("StopCollect", "//无效命令");
            useDic1.Add("OpenUrl", "//替换命令OpenWebSite");
            useDic1.Add("RefreshMissPage", "//替换为新任务系统");
            useDic1.Add("OpenMissionDlg", "//替换为新任务系统");
            useDic1.Add("ResetAllMonItems", "//无效命令");
            useDic1.Add("LoadMonItems", "//无效命令");
            useDic1.Add("SetItemFrom", "//替换命令SetThrowItemLy");
            useDic1.Add("SetSlaveAttackHumPowerRate", "//替换命令ChangeSlaveAttackHumPowerRate");
            useDic1.Add("CheckScriptParam", "替换为NPC标签触发回调");
            useDic1.Add("offline", "//替换命令OFFLINEPLAY");
            useDic1.Add("openstorageview", "//替换命令OPENSTORAGE");
            useDic1.Add("CloseBigDialogBox", "//替换命令close");
            useDic1.Add("createmyshop", "//替换为拍卖行系统");
            useDic1.Add("SetClientBuff", "//替换为BUFF系统");
            useDic1.Add("Setreborn", "//替换命令ChangeModeEx");
            useDic1.Add("GetCustomItemValue", "//替换命令GETHUMCUSTOMITEMVALUE");
            useDic1.Add("SendNewLineMsg", "//替换命令SendCenterMsg");
            useDic1.Add("CheckCustomItemBindType", "//替换命令CHECKCUSTOMITEMVALUETYPE");
            useDic1.Add("ChangeGuildMemberMaxlimitCount", "//替换命令ADDGUILDMEMBERCOUNT");
            useDic1.Add("OPENGAMESHOP", "//替换命令OPENHYPERLINK");
            useDic1.Add("SetShopItemPriceRate", "//无效命令");
            useDic1.Add("EndLoop", "//替换命令EndWhile");
            useDic1.Add("Loopgoto", "//替换命令While");
            useDic1.Add("GiveBoxItem", "//替换命令BAGITEMINTOBOX");
            useDic1.Add("RectMapEffect", "//无效命令");
            useDic1.Add("GetAllCustomItemValue", "//替换命令GETHUMCUSTOMITEMVALUE");
            useDic1.Add("GetItemFrom", "//无效命令");
            useDic1.Add("OpenHumDlg", "//替换命令OPENHYPERLINK");
            useDic1.Add("CheckDummyCount", "//替换命令CHECKDUMMYPLAYCOUNT");
            useDic1.Add("sceneshake", "//替换命令SCENEVIBRATION");
            useDic1.Add("getupgradecount", "替换命令<$Starcountall>");
            useDic1.Add("CHECKREADSKILLNG", "//无效命令");
            useDic1.Add("UpdateAbil", "//替换命令ADDATTLIST");
            useDic1.Add("itemaddstone", "//替换命令SOCKETABLEITEM");
            useDic1.Add("linkgiveitem", "替换命令LINKITEMBYMAKEINDEX");
            useDic1.Add("stopplayeffect", "//替换命令PLAYEFFECT");
            useDic1.Add("LOADDUMMYCONFIGFILE", "//无效命令");
            useDic1.Add("CheckActiveFengHao", "//替换命令CHECKTITLE");
            useDic1.Add("getmagicinfo", "//替换命令GetMagicLevel");
            useDic1.Add("getnewitemvalue", "//替换命令GETITEMADDVALUE");
            useDic1.Add("changeslaveability", "//替换命令CHANGEMOBABILITY");
            useDic1.Add("recalcslaveability", "//替换命令ChangeBmz");
            useDic1.Add("checkclientwidth", "//替换命令<$SCREENWIDTH>");
            useDic1.Add("CheckClientHeight", "//替换命令<$SCREENHEIGHT>");
            useDic1.Add("ReCallMobEx", "//替换命令RECALLMOB");
            useDic1.Add("SENDMOVEHINTMSG", "//替换命令SendCustomMsg");
            useDic1.Add("CloseAutoPickItem", "//替换命令PICKUPITEMS");
            useDic1.Add("delnumberbutton", "//替换命令TextAtlas");
            useDic1.Add("StopTeleport", "//无效命令");
            useDic1.Add("setnpcimage", "//无效命令");
            useDic1.Add("itemflutestone", "//替换命令SOCKETABLEITEM");
            useDic1.Add("checkitemstonecount", "//替换命令CHECKSOCKETABLEITEMCOUNT");
            useDic1.Add("setcustomitemtextcolor", "//替换命令CHANGECUSTOMITEMTEXT");
            useDic1.Add("lockupdateitem", "//无效命令");
            useDic1.Add("CheckItemFluteIndexHasStone", "//替换命令CHECKDRILLHOLE");
            useDic1.Add("ishigh", "//替换为<$HIGHLEVELINFO>");
            useDic1.Add("setskillpower", "//替换命令SetMagicPower");
            useDic1.Add("CalcPercent", "//替换命令PERCENT");
            useDic1.Add("showclientbuff", "//替换为BUFF系统");
            useDic1.Add("checkitemhasstone", "//替换命令CHECKSOCKETABLEITEM");
            useDic1.Add("GetDBMonsterFieldValue", "//替换命令ReadExcel");
            useDic1.Add("DELArrButton", "//替换命令DELBUTTON");
            useDic1.Add("AddArrButton", "//替换命令ADDBUTTON");
            useDic1.Add("OpenAuctionView", "//替换命令OPENHYPERLINK");
            useDic1.Add("addnumberbutton", "//替换命令ADDBUTTON");
            useDic1.Add("tagmapinfo", "//无效命令");
            useDic1.Add("CheckOpenGodBless", "//无效命令");
            useDic1.Add("recallself", "//替换命令ReleaseMagic");
            useDic1.Add("setgamepetenablepick", "//未知插件命令");
            useDic1.Add("playsoundext", "//替换命令PLAYSOUND");
            useDic1.Add("tagmapmove", "//无效命令");
            useDic1.Add("setslaveattackhumpowerrateex", "//替换命令ChangeSlaveAttackHumPowerRate");
            useDic1.Add("GAMEGOLDEX", "//替换命令MONEY");
            useDic1.Add("setnpcimagetime", "//无效命令");
            useDic1.Add("itemdelstone", "//无效命令");

            // Rebuilt on every call, so the lookup table always matches the entries above.
            useUrderName = new Dictionary<string, string>();
            foreach (var item in useDic1)
            {
                useUrderName.Add(item.Key.ToLower(), item.Value);
            }
        }
    }
}
