using System;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using WpfApp1.Ui;
using Xunit;

namespace WpfApp1.Tests
{
    /// <summary>
    /// The CreateVersions converters (Ui/), each called as the window calls it on a small server
    /// folder. Paths are built with the same strings the code uses, so backslash names work both
    /// on Windows (nested folders) and under Mono (one folder with a backslash in its name).
    /// </summary>
    public class CreateVersionsTests : IDisposable
    {
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cv" + Guid.NewGuid().ToString("N"))).FullName;
        string Env => Path.Combine(root, @"Mir200\Envir");   // the window's _txtPath
        string Mir => Path.Combine(root, "Mir200");           // the window's _mirPath

        public void Dispose() { try { Directory.Delete(root, true); } catch (IOException) { } }

        static void Txt(string path, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Join("\r\n", lines), Encoding.Default);
        }

        static void Xls(string path, params object[][] rows)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var wb = new HSSFWorkbook();
            var sheet = wb.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] is string s) row.CreateCell(c).SetCellValue(s);
                    else if (rows[r][c] != null) row.CreateCell(c).SetCellValue(Convert.ToDouble(rows[r][c]));
                }
            }
            using (var fs = File.Create(path)) wb.Write(fs);
        }

        static object[] Row(params object[] cells) => cells;

        static ISheet Sheet(string path)
        {
            using (var fs = File.OpenRead(path)) return new HSSFWorkbook(fs).GetSheetAt(0);
        }

        static string Cell(ISheet sheet, int r, int c) => sheet.GetRow(r)?.GetCell(c)?.ToString();

        static string Cells(ISheet sheet, int r, int from, int to) =>
            string.Join(",", Enumerable.Range(from, to - from + 1).Select(c => Cell(sheet, r, c)));

        // Item sheets whose matching row is the last one (the bound SetShop/SetRemark had wrong).
        void ItemSheets()
        {
            Xls(Path.Combine(Env, "Data", "cfg_equip.xls"), Row("//id", "name"), Row(2001, "Sword"));
            Xls(Path.Combine(Env, "Data", "cfg_item.xls"), Row("//id", "name"), Row(3001, "Potion"));
        }

        [Fact]
        public void SafePos_WritesStartPointsAndSafeZonesAsSquares()
        {
            Txt(Path.Combine(Env, "StartPoint.txt"), ";map x y", "3 100 200 0 5");
            Txt(Path.Combine(Env, "SafeZone.txt"), "1 \"0\" 50 60 2 SAFE", "2 \"0\" 9 9 9 FIGHT");
            Directory.CreateDirectory(Path.Combine(Env, "Data"));

            Assert.StartsWith("导出成功", new SetSafePos().executeXml(Env));
            var sheet = Sheet(Path.Combine(Env, "Data", "cfg_startpoint.xls"));
            Assert.Equal("3,95,195,95,205,105,205,105,195,3,100,200", Cells(sheet, 2, 0, 11));
            Assert.Equal("0,48,58", Cells(sheet, 3, 0, 2));
            Assert.Equal(3, sheet.LastRowNum);
        }

        [Fact]
        public void Npc_WritesFirstLineOfEachScriptWithLowerCaseMap()
        {
            Txt(Path.Combine(Env, "MerChant.txt"), ";c", "npc1 Town 100 200 Guard 0 15", "npc1 Other 1 1 X 0 1", "short line");
            Directory.CreateDirectory(Path.Combine(Env, "Data"));

            Assert.StartsWith("导出成功", new SetNpc().executeXml(Env));
            var sheet = Sheet(Path.Combine(Env, "Data", "cfg_npclist.xls"));
            Assert.Equal("1,npc1,town,100,200,Guard,0,15", Cells(sheet, 1, 0, 7));
            Assert.Equal(1, sheet.LastRowNum);
        }

        [Fact]
        public void MonGen_ExportsMonGenAndRenamedGenFiles()
        {
            Txt(Path.Combine(Env, "MonGen.txt"), "0 100 100 Hen 10 5 1", ";x");
            Txt(Path.Combine(Env, "Mon_Def", "a.gen"), "3 50 50 Deer 5 2 1 0 0 0 0 extra");
            Directory.CreateDirectory(Path.Combine(Env, "Data"));

            Assert.StartsWith("导出成功", new SetMonGen().executeXml(Env));
            Assert.True(File.Exists(Path.Combine(Env, "Mon_Def", "a.txt")));
            var sheet = Sheet(Path.Combine(Env, "Data", "cfg_mongen.xls"));
            Assert.Equal("0,100,100,Hen,10,5,1", Cells(sheet, 2, 0, 6));
            Assert.Equal("3,50,50,Deer,5,2,1,0,0,0,0,", Cells(sheet, 3, 0, 11));
        }

        [Fact]
        public void Mapinfo_ReplacesDataRowsWithLinks()
        {
            Txt(Path.Combine(root, "Mir200\\Envir\\MapInfo.txt"), "[D001 Town]", "D001 100,200 -> Cave 50,60");
            Xls(Path.Combine(root, "Mir200\\Envir\\Data\\cfg_mapinfo.xls"), Row("//from", "x", "y"), Row("old", 1, 1), Row("//a"), Row("//b"));

            Assert.StartsWith("导出成功", new SetMapinfo().Execute(root));
            var sheet = Sheet(Path.Combine(root, "Mir200\\Envir\\Data\\cfg_mapinfo.xls"));
            Assert.Equal("//from", Cell(sheet, 0, 0));
            Assert.Equal("d001,100,200,,cave,50,60", Cells(sheet, 1, 0, 6));
            Assert.Null(Cell(sheet, 2, 0));   // the old data row is gone, not shifted down
            Assert.Equal("//a,//b", Cell(sheet, 3, 0) + "," + Cell(sheet, 4, 0));   // kept rows move down whole
        }

        [Fact]
        public void ChangeColor_RewritesColourTags()
        {
            var file = Path.Combine(root, "Mir200\\Envir", "QuestDiary", "a.txt");
            Txt(file, "say {FCOLOR/1}Hi{FCOLOR/12} {FCOLOR/30}X{FCOLOR/12}", "next");

            Assert.Equal("导出成功！", new ChangeColor().Execute(root));
            var text = File.ReadAllText(file, Encoding.Default);
            Assert.Contains("say {Hi/FCOLOR=58} {X/FCOLOR=255}", text);
            Assert.Contains("next", text);
        }

        [Fact]
        public void Explode_WritesDropRowsWithItemIds()
        {
            Txt(Path.Combine(Env, "MonItems", "Hen.txt"), "1/100 Potion", ";c", "1/50 Sword 2 1");
            Xls(Path.Combine(Env, "Data/cfg_item.xls"), Row("//id", "name"), Row(1001, "Potion"));

            Assert.StartsWith("导出成功", new ChangeExplode().Execute(Env));
            var sheet = Sheet(Path.Combine(Env, "Data/cfg_monitems.xls"));
            Assert.Equal("//IDX", Cell(sheet, 2, 0));
            Assert.Equal("1,Hen,1,9999,1001,Potion,100,,1,0", Cells(sheet, 3, 0, 9));
            Assert.Equal("2,Hen,1,9999,,Sword,50,,2,1", Cells(sheet, 4, 0, 9));
        }

        [Fact]
        public void MapToLower_RenamesMapsAndRewritesMapInfo()
        {
            var map = Path.Combine(root, @"Mir200\Map");
            Txt(Path.Combine(map, "ABC.map"), "m");
            Txt(Path.Combine(map, "中文.map"), "m");
            Txt(Path.Combine(Env, "MapInfo.txt"), "[ABC Town]", "[中文 Name]", "ABC 1 1 -> 中文 2 2");

            Assert.Equal("修改成功！", new SetMapToLower().executeXml(Env, map));
            Assert.Equal(new[] { "abc.map", "prcmap1.map" }, Directory.GetFiles(map).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal));
            var info = File.ReadAllText(Path.Combine(Env, "MapInfo.txt"), Encoding.Default);
            Assert.Contains("[abc Town] \r\n[prcmap1 Name] \r\nabc 1 1 -> prcmap1 2 2 \r\n", info);
            Assert.Contains("\"中文\": \"prcmap1\"", File.ReadAllText(Path.Combine(Env, "Data", "地图小写.txt"), Encoding.Default));
        }

        [Fact]
        public void ClearMap_DeletesOnlyMapsMapInfoNeverNames()
        {
            var map = Path.Combine(Mir, "Map");
            Txt(Path.Combine(Mir, @"Envir\MapInfo.txt"), "[0 Town]", "[x|y Cave]", "[5]", "[a|b]", "0 1 1 -> 3 2 2");
            foreach (var f in new[] { "0.map", "3.MAP", "5.map", "a.map", "b.map", "x.map", "y.map", "old.map", "readme.txt" }) Txt(Path.Combine(map, f), "m");

            Assert.Contains("删除 " + Path.Combine(map, "old.map"), new ClearMap().executeXml(Mir));
            Assert.Equal(new[] { "0.map", "3.MAP", "5.map", "a.map", "b.map", "readme.txt", "x.map", "y.map" }, Directory.GetFiles(map).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal));
        }

        [Fact]
        public void Shop_LooksUpIdsInBothSheetsAndConvertsCost()
        {
            Txt(Path.Combine(Env, "ShopItemList.txt"), "1\tSword\t0\t100|0", "4\tPotion\t0\t20|3");
            ItemSheets();

            Assert.StartsWith("导出成功", new SetShop().executeXml(Env));
            var sheet = Sheet(Path.Combine(Env, "Data", "cfg_store.xls"));
            Assert.Equal("1,2001,Sword,2,,100,1,1,1", Cells(sheet, 5, 0, 8));
            Assert.Equal("2,3001,Potion,10,,20,3,2,3", Cells(sheet, 6, 0, 8));
        }

        [Fact]
        public void Remark_WritesConvertedRemarksIntoColumn20()
        {
            Txt(Path.Combine(Env, "ItemDescList.txt"), "Sword=5/Sharp");
            Txt(Path.Combine(Env, "ItemDescTopList.txt"), "Potion={Heals/FCOLOR=250}");
            ItemSheets();

            Assert.Equal("导出成功！", new SetRemark().executeXml(Env));
            var equip = Sheet(Path.Combine(Env, "Data", "cfg_equip.xls"));
            Assert.Equal(Util.GetNewRemark("<Sharp/FCOLOR=5#0>\\", 1), Cell(equip, 1, 20));
            Assert.Null(Cell(equip, 0, 20));
            Assert.Equal(Util.GetNewRemark("<Heals/FCOLOR=250#1>\\", 1), Cell(Sheet(Path.Combine(Env, "Data", "cfg_item.xls")), 1, 20));
        }

        [Fact]
        public void Suit_WritesSetsWithAttributesAndRemark()
        {
            Txt(Path.Combine(Env, "GroupItemList.txt"), "1 2 套装A 剑|盔 5|0|3 0|7|0|2 0|0|1 提示");
            Txt(Path.Combine(Env, "TzItemDescList.txt"), "A/剑|A/盔:5/Nice");
            Directory.CreateDirectory(Path.Combine(Env, "Data"));

            Assert.Equal("导出成功！", new SetSuit().executeXml(Env));
            var sheet = Sheet(Path.Combine(Env, "Data", "cfg_suit.xls"));
            Assert.Equal("1,套装A,2,剑|盔,10#1,2#7|12#2,1|2,250/235|提示,A/剑|A/盔:<Nice/FCOLOR=5>\\", Cells(sheet, 2, 0, 8));
        }

        [Fact]
        public void Goods_SetsRuleFlagsAndChatColumn()
        {
            Txt(Path.Combine(Env, "ItemRuleList.txt"), ";c", "Sword 1 0 0 1 0 0 1");
            Txt(Path.Combine(Env, "GameLogItemNameList.txt"), "Sword", "Potion", "=skip");
            ItemSheets();

            Assert.Equal("导出成功！", new SetGoods().executeXml(Env));
            var equip = Sheet(Path.Combine(Env, "Data", "cfg_equip.xls"));
            var item = Sheet(Path.Combine(Env, "Data", "cfg_item.xls"));
            Assert.Equal("1|4|7,1", Cell(equip, 1, 17) + "," + Cell(equip, 1, 27));
            Assert.Equal(",1", Cell(item, 1, 17) + "," + Cell(item, 1, 27));
        }

        [Fact]
        public void Level_JoinsExpAndClassAbilities()
        {
            Txt(Path.Combine(Mir, "Exps.ini"), "[Setup]", "x=1", "[Exp]", "Level1=100", "Level2=250", "MaxLevel3=9", "[Other]", "Level3=999");
            Txt(Path.Combine(Mir, "LevelAbilitys0.ini"), "[1]", "AC=2-5", "MaxHP=10", "[2]", "DC=1-3");
            Txt(Path.Combine(Mir, "LevelAbilitys1.ini"), "[1]", "MaxMP=7");
            Directory.CreateDirectory(Path.Combine(Mir, "Envir\\Data"));

            Assert.Equal("导出成功！", new SetLevel().executeXml(Mir));
            var sheet = Sheet(Path.Combine(Mir, "Envir\\Data", "cfg_level.xls"));
            Assert.Equal("1,100,0#9#2|0#10#5|0#1#10|1#2#7,50#50#50,15#15#15,12#12#12", Cells(sheet, 5, 0, 5));
            Assert.Equal("2,250,0#3#1|0#4#3,51#51#51", Cells(sheet, 6, 0, 3));
            Assert.Equal(6, sheet.LastRowNum);
        }

        [Fact]
        public void Conceal_CommentsOutListedCommandsAndNotesThem()
        {
            foreach (var d in new[] { "MapQuest_Def", "Market_Def", "Robot_def" }) Directory.CreateDirectory(Path.Combine(Mir, "Envir", d));
            var file = Path.Combine(Mir, "Envir", "QuestDiary", "a.txt");
            Txt(file, "[@main]", "#IF", "GOLDCOUNT > 5", "#ACT", "OpenUrl http://a", ";old");
            Directory.CreateDirectory(Path.Combine(Mir, @"Envir\Data"));

            Assert.Equal("导出成功！", new SetConceal().executeXml(Mir));
            Assert.StartsWith("[@main] \r\n#IF \r\n;GOLDCOUNT > 5 \r\n#ACT \r\n;OpenUrl http://a \r\n;old \r\n", File.ReadAllText(file, Encoding.Default));
            Assert.StartsWith("GOLDCOUNT    //替换命令MONEY \r\nOpenUrl    //替换命令OpenWebSite \r\n",
                File.ReadAllText(Path.Combine(Mir, @"Envir\Data", "脚本注释.txt"), Encoding.Default));
        }

        [Fact]
        public void OfficialMap_ListsOnlyUnofficialTopLevelMaps()
        {
            var map = Path.Combine(Mir, "Map");
            foreach (var f in new[] { "0.map", "1.MAP", "mine.map", Path.Combine("sub", "other.map") }) Txt(Path.Combine(map, f), "m");
            Directory.CreateDirectory(Path.Combine(Mir, "Envir", "Data"));

            Assert.Equal("导出成功！", new SetOfficialMap().executeXml(Mir));
            Assert.Equal("mine.map", File.ReadAllText(Path.Combine(Mir, "Envir", "Data", "非官方地图目录.txt"), Encoding.Default).Trim());
        }

        [Fact]
        public void NewRemark_RewritesColumn20OfIdRowsOnly()
        {
            Xls(Path.Combine(Env, "Data", "cfg_equip.xls"), Row("//id", "name", null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, "//remark"),
                Row(2001, "Sword", null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, "<Sharp/FCOLOR=5#0>"));

            Assert.StartsWith("导出成功", new SetNewRemark().executeXml(Env));
            var sheet = Sheet(Path.Combine(Env, "Data", "cfg_equip.xls"));
            Assert.Equal("//remark", Cell(sheet, 0, 20));
            Assert.Equal(Util.GetNewRemark("<Sharp/FCOLOR=5#0>", 1), Cell(sheet, 1, 20));
        }

        // An existing cfg_monitems.xls: drops start at the first row that is not a "//" row; a
        // sheet holding only its three header rows keeps all three; old rows past the new drops go.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Explode_ExistingSheetKeepsHeaderRows(bool withOldRows)
        {
            Txt(Path.Combine(Env, "MonItems", "Hen.txt"), "1/100 Potion");
            var rows = new[] { Row("//ver"), Row("//ID序号"), Row("//IDX", "MON_NAME"), Row(1, "Old"), Row(2, "Old") };
            Xls(Path.Combine(Env, "Data/cfg_monitems.xls"), rows.Take(withOldRows ? 5 : 3).ToArray());

            Assert.StartsWith("导出成功", new ChangeExplode().Execute(Env));
            var sheet = Sheet(Path.Combine(Env, "Data/cfg_monitems.xls"));
            Assert.Equal("//IDX,MON_NAME", Cells(sheet, 2, 0, 1));
            Assert.Equal("1,Hen", Cells(sheet, 3, 0, 1));
            Assert.Null(sheet.GetRow(4));
        }

        // A step that fails must not be reported as success (and must not wipe the old table).
        [Fact]
        public void FailuresAreReportedNotSuccess()
        {
            Txt(Path.Combine(Env, "MonGen.txt"), "0 100 100 Hen 10 5 1");
            Assert.EndsWith("cfg_mongen.xls 被占用", new SetMonGen().executeXml(Env));   // no Data folder: nothing written

            var suit = Path.Combine(Env, "Data", "cfg_suit.xls");
            Xls(suit, Row("//;套装编号"), Row("Idx"), Row(1, "kept"));
            Assert.StartsWith("缺少", new SetSuit().executeXml(Env));
            Assert.Equal("kept", Cell(Sheet(suit), 2, 1));
            Assert.StartsWith("缺少", new SetMapToLower().executeXml(Env, Path.Combine(Mir, "Map")));   // no MapInfo.txt
        }
    }
}
