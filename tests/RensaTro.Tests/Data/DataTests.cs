/*
 * Tests for the sync, formula and skin data code, run against data that TestData.Init prepares in
 * each constructor. The sync tests build matching local and cloud trees with one map under the
 * default root, mark an edit on either side or both, and pass them to FileSyncComparator. The
 * conflict handlers then take that same result object and move its conflicts into the upload, save
 * or recycle lists. Other tests check how a map counts as modified, ordering by upload time,
 * loading of formula groups, and the skin plist and preview image resources embedded in the
 * assembly.
 */
using System.Linq;
using System.Reflection;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using PList;
using RensaTro.Data;
using RensaTro.Data.Formula;
using RensaTro.Data.Sync;
using Xunit;

namespace RensaTro.Tests.Data
{
    public class DataTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so TestData.Init runs before every test here.
        /// </summary>
        public DataTests() { TestData.Init(); }

        /// <summary>
        /// Synced is the baseline time both trees share; Later marks an edit made after that sync.
        /// </summary>
        private const string Synced = "2024-01-01 10:00:00", Later = "2024-01-02 10:00:00";

        /// <summary>
        /// One map under the root folder, last synced at Synced; returns the root.
        /// </summary>
        private static MapModel Tree(string mapId, string uploadTime, out MapModel map)
        {
            // The map is linked to the root both by object and by id, in both directions, so
            // either kind of link finds it.
            var root = new MapModel { identifier = MapModel.DefaultRootFileID, FileType = MMMapType.Folder, UploadTime = Synced };
            map = new MapModel { identifier = mapId, FileType = MMMapType.File, UploadTime = uploadTime, ParentId = root.identifier, ParentFileModel = root };
            root.ChildFileModels.Add(map);
            root.ChildIds.Add(mapId);
            return root;
        }

        private static SyncCompareResultModel Compare(bool localEdit, bool cloudEdit, out MapModel localMap, out MapModel cloudMap)
        {
            // Both sides use the id m1, so the same map appears on each side; the cloud copy takes
            // Later as its upload time when cloudEdit is set.
            var local = Tree("m1", Synced, out localMap);
            var cloud = Tree("m1", cloudEdit ? Later : Synced, out cloudMap);
            // A local edit makes ModifyTime differ from the Synced upload time, which
            // IsFileModifyed counts as modified; the DirContentModify priority is set as well.
            if (localEdit)
            {
                localMap.ModifyTime = Later;
                localMap.ModifyPriority = ModifyPriority.DirContentModify;
            }
            if (cloudEdit)
            {
                // A cloud edit also sets the high-priority modify time, along with the later
                // upload time.
                cloudMap.CloudHightPriorityModifyTime = Later;
            }
            var result = new SyncCompareResultModel();
            // The comparator fills the passed result in place rather than returning a new one.
            FileSyncComparator.CompareLocalAndCloudFile(local, cloud, result);
            return result;
        }

        [Fact]
        public void ComparatorUploadsALocalChangeSavesACloudChangeAndFlagsBothAsConflict()
        {
            // Local edit only: the local map goes to upload, and nothing is saved or in conflict.
            var result = Compare(true, false, out var localMap, out _);
            Assert.Equal(new[] { localMap }, result.NeedUploadMaps);
            Assert.Empty(result.NeedSaveMaps);
            Assert.Empty(result.ConflictMaps);

            // Cloud edit only: the cloud map goes to save and CloudUpdateExist is set.
            result = Compare(false, true, out _, out var cloudMap);
            Assert.Equal(new[] { cloudMap }, result.NeedSaveMaps);
            Assert.Empty(result.NeedUploadMaps);
            Assert.True(result.CloudUpdateExist);

            result = Compare(true, true, out localMap, out cloudMap);
            // Both edited: ConflictMaps is keyed by the cloud map, and Assert.Same checks that its
            // value is the very local instance.
            Assert.Same(localMap, result.ConflictMaps[cloudMap]);
            Assert.Empty(result.NeedUploadMaps);
            Assert.Empty(result.NeedSaveMaps);
        }

        [Fact]
        public void ConflictKeptLocalIsUploadedAndKeptCloudIsSavedWithTheLocalCopyRecycled()
        {
            var result = Compare(true, true, out var localMap, out var cloudMap);
            // Keeping local clears the conflict and moves the local map to the upload list.
            FileSyncConflictHandler.HandleConflictWithHandleTypeLocal2(result);
            Assert.Empty(result.ConflictMaps);
            Assert.Equal(new[] { localMap }, result.NeedUploadMaps);
            Assert.Empty(result.NeedSaveMaps);

            result = Compare(true, true, out localMap, out cloudMap);
            // Keeping cloud saves the cloud map and puts the local copy in the recycle list
            // instead of uploading it.
            FileSyncConflictHandler.HandleConflictWithHandleTypeCloud2(result);
            Assert.Empty(result.ConflictMaps);
            Assert.Equal(new[] { cloudMap }, result.NeedSaveMaps);
            Assert.Equal(new[] { localMap }, result.NeedSaveRecycleMaps);
            Assert.Empty(result.NeedUploadMaps);
        }

        [Fact]
        public void MapCountsAsModifiedOnlyWithAModifyTimeOtherThanItsUploadTime()
        {
            // Equal times are unmodified, differing times are modified, and a map with ModifyTime
            // but no UploadTime is also modified.
            Assert.False(SyncUtils.IsFileModifyed(new MapModel { UploadTime = Synced, ModifyTime = Synced }));
            Assert.True(SyncUtils.IsFileModifyed(new MapModel { UploadTime = Synced, ModifyTime = Later }));
            Assert.True(SyncUtils.IsFileModifyed(new MapModel { ModifyTime = Later }));
        }

        [Fact]
        public void ReorderPutsTheNewestUploadFirstByDefaultAndTheOldestFirstWhenNotDescending()
        {
            var older = new MapModel { UploadTime = Synced };
            var newer = new MapModel { UploadTime = Later };
            // The default order is descending, so newer comes first; passing false gives oldest
            // first.
            Assert.Equal(new object[] { newer, older }, CloudDataTransMg.ReorderMapData(new System.Collections.Generic.List<MapModel> { older, newer }));
            Assert.Equal(new object[] { older, newer }, CloudDataTransMg.ReorderMapData(new System.Collections.Generic.List<MapModel> { newer, older }, false));
        }

        [Fact]
        public void FormulaItemsLoadIntoTheFourDefaultGroupsInListOrder()
        {
            var processor = FormulaDataProcessor.GetInstance();
            System.Collections.Generic.List<FormulaGroupModel> groups = null;
            // groups is read right after the call, so the test relies on the callback having run
            // by then.
            processor.GetFormulaGroupList(g => groups = g);

            // Sorting by GroupIndex checks the names in index order; index 0 holds the templates.
            Assert.Equal(new[] { "常用模板", "常用符号", "希腊字母", "函数" }, groups.OrderBy(g => g.GroupIndex).Select(g => g.Name));
            var templates = groups.Single(g => g.GroupIndex == 0).FormulaItemModels.OrderBy(i => i.ItemIndex).ToList();
            Assert.Equal(new[] { "template1", "template2", "template3" }, templates.Select(i => i.Key));
            Assert.Equal(@"\frac{}{}", templates[0].Latex);
            Assert.Equal("template1@2x.png", templates[0].SourceName);
            // MoveForInfo is keyed by the Latex string; the first template's entry must be 3.
            Assert.Equal(3, processor.MoveForInfo[@"\frac{}{}"]);
        }

        [Fact]
        public void SkinListsHoldEveryColourAndTypePairTheSkinReaderTakes()
        {
            var asm = typeof(FormulaDataProcessor).Assembly;
            string[] colours = { "back_color", "root_node_back", "root_node_border", "root_node_text", "main_node_back", "main_node_border", "main_node_text",
                "normal_node_back", "normal_node_border", "normal_node_text", "line_color", "bracket_color", "bracket_node_back", "bracket_node_border", "connector_color" };
            foreach (var file in new[] { "VerticalSkin_1_0.xml", "FishBoneSkin_1_0.xml", "ClassicalSkin_1_0.xml" })
            {
                // Each skin file's root is a plist array with one dict per skin.
                var skins = (PListArray)PListRoot.Load(asm.GetManifestResourceStream("RensaTro.Resource.Skin." + file)).Root;
                Assert.NotEmpty(skins);
                foreach (PListDict skin in skins)
                {
                    // Every colour must be a hash followed by exactly eight uppercase hex digits,
                    // so a lowercase digit fails.
                    Assert.All(colours, key => Assert.Matches("^#[0-9A-F]{8}$", ((PListString)skin[key]).Value));
                    foreach (var key in new[] { "bracket_type", "root_node_line_type" })
                    {
                        // int.Parse throws on any entry that is not a whole number, and that fails
                        // the test.
                        Assert.All((PListArray)skin[key], v => int.Parse(((PListString)v).Value));
                    }
                }
            }
        }

        [Fact]
        public void SkinListsHoldSkinTwentyTheFirstStartStoresWithAPreviewForEverySkin()
        {
            var asm = typeof(FormulaDataProcessor).Assembly;
            var keys = new System.Collections.Generic.HashSet<string>();
            // The WPF resources are read once into a key set; the expected paths below are written
            // in lower case to match these keys.
            using (var reader = new System.Resources.ResourceReader(asm.GetManifestResourceStream("RensaTro.g.resources")))
            {
                foreach (System.Collections.DictionaryEntry entry in reader)
                {
                    keys.Add((string)entry.Key);
                }
            }
            foreach (var file in new[] { "VerticalSkin_1_0.xml", "FishBoneSkin_1_0.xml", "ClassicalSkin_1_0.xml" })
            {
                // MapRepository.CreateRootMapWithDefaultChild(20, ...) on the first start; a shorter list draws skin 0
                var skins = (PListArray)PListRoot.Load(asm.GetManifestResourceStream("RensaTro.Resource.Skin." + file)).Root;
                // 21 entries give indices 0 through 20, so index 20 exists in each of the three
                // files.
                Assert.Equal(21, skins.Count);
            }
            // the preview paths SkinManager.ConfigLayoutType (Layout1-5) and ConfigProjectLayoutType (SkinTab1-4) give skin n
            for (int n = 1; n <= 21; n++)
            {
                // Five layout tabs plus four skin tabs give 9 images per skin, 189 checks in all.
                for (int tab = 1; tab <= 5; tab++)
                {
                    Assert.Contains($"resource/img/skin/layout{tab}/skin_tab{tab}_preview_{n}.png", keys);
                }
                for (int tab = 1; tab <= 4; tab++)
                {
                    Assert.Contains($"resource/img/skin/skintab{tab}/new_tab{tab}_skin_{n}.png", keys);
                }
            }
        }
    }
}
