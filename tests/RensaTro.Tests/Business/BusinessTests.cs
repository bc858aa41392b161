/*
 * Exercises the data layer end to end. Maps and nodes are created through the repositories inside
 * DataInstanceManager transactions, then read back with InitDataFromDataBase or LoadAllData and
 * compared field by field. One test sends a map to the recycle store and restores it. Another
 * deletes a map from the file list, moves its folder and checks the reload. The formula test saves
 * and reads a group with its items directly, and the undo test drives MMUndoManager alone over an
 * in-memory list. TestData.Init runs in the constructor, which xUnit calls again for every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using Xunit;

// The program keeps one SQLite connection per store and expects one writer at a time, so test
// classes that share the test store run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RensaTro.Tests.Business
{
    public class BusinessTests
    {
        public BusinessTests() { TestData.Init(); }

        /// <summary>
        /// The start-up path of App.xaml.cs: a root folder with a default map, then a read of the
        /// whole store. Returns the freshly read default map.
        /// </summary>
        private static MapModel CreateAndLoadDefaultMap(out MapModel rootMap)
        {
            MapModel created = null;
            // finished turns true only if the completion delegate is called with true, so the
            // assert below also fails when that delegate is never called.
            bool finished = false;
            DataInstanceManager.DataTransactionChangeAction(delegate
            {
                MapRepository mapRepository = new MapRepository(DatabaseType.LOCAL);
                // The 20 and CENTER passed here are what the first test later reads back as
                // SkinIndex and LayoutType.
                created = mapRepository.CreateRootMapWithDefaultChild(20, PageLayoutType.CENTER, MMLineType.NONE);
            }, delegate (bool ok) { finished = ok; }, firstInitDataBase: false);
            Assert.True(finished);

            MapModel loaded = null;
            // Wait blocks until the read's task completes, and the asserts rely on the callback
            // having set loaded by then.
            DataInstanceManager.GetInstance().InitDataFromDataBase(map => loaded = map).Wait();
            rootMap = loaded;
            Assert.Equal(MapModel.DefaultRootFileID, loaded.identifier);
            // The last child of the freshly read root folder is taken as the default map.
            return loaded.ChildFileModels.Last();
        }

        [Fact]
        public void DefaultMapIsSavedAndReadBackWithItsNodesTextAttributesAndChildOrder()
        {
            var map = CreateAndLoadDefaultMap(out MapModel root);
            Assert.Equal(20, map.SkinIndex);
            Assert.Equal(PageLayoutType.CENTER, map.LayoutType);
            // Same and not Equal: the map's parent must be the very root object handed out by the
            // same read, so the read links the tree by reference.
            Assert.Same(root, map.ParentFileModel);

            var nodes = new NodeRepository(DatabaseType.LOCAL);
            var center = map.RootNodeModel;
            var second = new NodeModel { Text = "second" };
            var first = new NodeModel { Text = "first", TextColor = "#FF0000FF", Alignment = MMTextAlignment.AlignRight };
            first.SetFont("Arial", 18);
            first.TextAttributeModels.Add(new TextAttributeModel { Range = new Range(0, 3), FName = "Arial", FSize = 20, FStyle = CustomFontStyle.Bold });
            first.RelativeLocation = new Point(12.5, -4);
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                nodes.AddSubModel(second, null, center);
                // second was added first with a null index, yet the reload below expects first
                // ahead of it, so the test relies on this NodeIndex placing first at the front of
                // the center's children.
                nodes.AddSubModel(first, new NodeIndex(-1, -1, 0), center);
                nodes.AddSubModel(new NodeModel { Text = "leaf" }, null, first);
            });

            MapModel reloaded = null;
            DataInstanceManager.GetInstance().InitDataFromDataBase(m => reloaded = m).Wait();
            // The reload builds new objects, so the map is found again by identifier rather than
            // by reference.
            var again = reloaded.GetAllMapModel().Single(m => m.identifier == map.identifier);
            Assert.Equal(new[] { "first", "second" }, again.RootNodeModel.Children.Select(n => n.Text));
            var firstAgain = again.RootNodeModel.Children[0];
            Assert.Equal("leaf", firstAgain.Children.Single().Text);
            // The leaf must point to the reloaded map object, not to the one it was saved from.
            Assert.Same(again, firstAgain.Children.Single().MapModel);
            Assert.Equal("Arial", firstAgain.FontName);
            Assert.Equal(18, firstAgain.FontSize);
            Assert.Equal("#FF0000FF", firstAgain.TextColor);
            Assert.Equal(MMTextAlignment.AlignRight, firstAgain.Alignment);
            // The point keeps its fractional and negative parts through the store.
            Assert.Equal(new Point(12.5, -4), firstAgain.RelativeLocation);
            var attribute = firstAgain.TextAttributeModels.Single();
            Assert.Equal(new Range(0, 3), attribute.Range);
            Assert.Equal(CustomFontStyle.Bold, attribute.FStyle);
            // Four nodes: the center, first, second and leaf (a grandchild via first); a node lost
            // or duplicated on save changes this count.
            Assert.Equal(4, again.GetNodeModels().Count);
        }

        [Fact]
        public void MapMovedToTheRecycleBinIsRestoredWithItsNodes()
        {
            var map = CreateAndLoadDefaultMap(out MapModel root);
            map.Name = "to bin";
            new NodeRepository(DatabaseType.User).AddSubModel(new NodeModel { Text = "kept" }, null, map.RootNodeModel);

            var recycle = new RecycleRepository(DatabaseType.RensaTroRecycle);
            var mapRepository = new MapRepository(DatabaseType.RensaTro);
            // The copy into the recycle store runs in that store's own TransactionManager, apart
            // from the DataInstanceManager transaction that then takes the map out of the file
            // list.
            Assert.True(new ELLEDEX.DAL.TransactionManager(DatabaseType.RensaTroRecycle).ExecuteTransaction(() => recycle.RecycleData(map)));
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                mapRepository.RemoveModel(map, true, root);
                mapRepository.DeleteByRecursion(map);
            });
            // LoadAllData reads the store afresh, so this checks what was written, not the objects
            // in memory.
            Assert.DoesNotContain(mapRepository.LoadAllData().GetAllMapModel(), m => m.identifier == map.identifier);

            // The record is matched only after Utils.RemoveIdPrefix, since identifiers in the
            // recycle store are compared without their prefix.
            var record = recycle.GetAll().Single(r => Utils.RemoveIdPrefix(r.Identifier) == map.identifier);
            Assert.Equal("to bin", record.Name);
            var binMap = record.MapModel;
            // Its result is not kept; the call is made on binMap ahead of the copy, and the
            // restored map is later expected to hold the kept node.
            new NodeRepository(DatabaseType.RecycleDB).GetNodeModelsByMap(binMap);

            var restored = new MapRepository(DatabaseType.RecycleDB).CopyMapModel(binMap, false);
            // The recycle record and bin map are deleted and the copy is added under root and
            // saved, all in one DataInstanceManager transaction.
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                recycle.DeleteByRecursion(recycle.GetModel(binMap.Identifier));
                new MapRepository(DatabaseType.RecycleDB).DeleteByRecursion(binMap);
                mapRepository.AddSubModel(restored, true, root);
                mapRepository.SaveData(restored);
            });

            Assert.Null(recycle.GetModel(binMap.Identifier));
            var back = mapRepository.LoadAllData().GetAllMapModel().Single(m => m.identifier == restored.identifier);
            // The restored map may carry a prefixed identifier; with the prefix removed it must
            // equal the original map's.
            Assert.Equal(map.identifier, Utils.RemoveIdPrefix(back.identifier));
            Assert.Equal("to bin", back.Name);
            Assert.Equal("kept", back.RootNodeModel.Children.Single().Text);
        }

        [Fact]
        public void MapDeletedFromTheFileListStaysDeletedWhenItsFolderIsMovedAndReloaded()
        {
            CreateAndLoadDefaultMap(out MapModel root);
            var mapRepository = new MapRepository(DatabaseType.RensaTro);
            var folder = mapRepository.CreateNewMapModel(20, PageLayoutType.CENTER, mapType: MMMapType.Folder);
            var other = mapRepository.CreateNewMapModel(20, PageLayoutType.CENTER, mapType: MMMapType.Folder);
            var map = mapRepository.CreateNewMapModel(20, PageLayoutType.CENTER);
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                mapRepository.AddSubModel(folder, true, root);
                mapRepository.AddSubModel(other, true, root);
                mapRepository.AddSubModel(map, true, folder);
                mapRepository.SaveData(map);
            });

            // FileTreeNodeMgr.DeleteNodes: a copy to the recycle bin, then the map leaves the file list
            Assert.True(new ELLEDEX.DAL.TransactionManager(DatabaseType.RensaTroRecycle).ExecuteTransaction(() => new RecycleRepository(DatabaseType.RensaTroRecycle).RecycleData(map)));
            // The map leaves the file list under the folder it sits in; the recycle copy made just
            // before is left as it is.
            DataInstanceManager.DataTransactionChangeAction(() => mapRepository.DeleteSubModel(map, true, false, map.ParentFileModel));
            Assert.False(MapRepository.ContainSameMap(root, map));

            // its folder dragged into the other folder (FileTreeNode.AddTo), then the next start
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                // folder moves under other and is saved, so the folder's child list is written
                // again after the delete.
                mapRepository.AddSubModel(folder, true, other);
                mapRepository.SaveData(folder);
            });
            var all = mapRepository.LoadAllData().GetAllMapModel();
            // The deleted map's id must not come back in the folder's saved child list, nor the
            // map anywhere in the reloaded tree.
            Assert.Empty(all.Single(m => m.identifier == folder.identifier).ChildIds);
            Assert.DoesNotContain(all, m => m.identifier == map.identifier);
        }

        [Fact]
        public void FormulaGroupWithItemsIsSavedAndReadInOrder()
        {
            var group = new FormulaGroupModel { Identifier = Guid.NewGuid().ToString(), Name = "mine", GroupIndex = 7, Type = FormulaGroupType.Custom };
            var items = new List<FormulaItemModel>
            {
                new FormulaItemModel { Identifier = Guid.NewGuid().ToString(), GroupIdentifier = group.Identifier, Key = "symbol81", ItemIndex = 1 },
                new FormulaItemModel { Identifier = Guid.NewGuid().ToString(), GroupIdentifier = group.Identifier, Key = "template46", ItemIndex = 0 }
            };
            Assert.True(new FormulaGroupRepository().SaveToDatabase(group));
            Assert.True(new FormulaItemRepository().SaveToDatabase(items));

            var stored = new FormulaGroupRepository().GetAll().Single(g => g.Identifier == group.Identifier);
            Assert.Equal("mine", stored.Name);
            Assert.Equal(FormulaGroupType.Custom, stored.Type);
            // Items were saved as symbol81 (ItemIndex 1) then template46 (ItemIndex 0); the read
            // expects template46 first, so it must order by ItemIndex, not by insertion.
            Assert.Equal(new[] { "template46", "symbol81" }, new FormulaItemRepository().GetAllByGroupId(group.Identifier).Select(i => i.key));

            new FormulaGroupRepository().Delete(stored);
            // Deleting the group must also remove its items.
            Assert.Empty(new FormulaItemRepository().GetAllByGroupId(group.Identifier));
        }

        [Fact]
        public void UndoAndRedoReplayActionsAndTransactionsAsSteps()
        {
            var undo = new MMUndoManager();
            var text = new List<string>();
            int refreshes = 0;
            undo.ReflushUndoState += mg => refreshes++;

            undo.RunAndRegisterUndoAction(() => text.Add("a"), () => text.Remove("a"));
            // The two registrations inside the transaction form one undo step, which the first
            // Undo below removes as a whole, leaving only a.
            undo.RunActionInUndoTransaction(() =>
            {
                undo.RunAndRegisterUndoAction(() => text.Add("b"), () => text.Remove("b"));
                undo.RunAndRegisterUndoAction(() => text.Add("c"), () => text.Remove("c"));
            });
            Assert.Equal(new[] { "a", "b", "c" }, text);

            undo.Undo();
            Assert.Equal(new[] { "a" }, text);
            // After one Undo the transaction's step is ready to be redone.
            Assert.True(undo.CanRedo());
            undo.Undo();
            Assert.Empty(text);
            // Two Undos go back past both steps: the transaction, then a.
            Assert.False(undo.CanUndo());

            undo.Redo();
            // Two Redos replay a and then both b and c.
            undo.Redo();
            Assert.Equal(new[] { "a", "b", "c" }, text);
            Assert.False(undo.CanRedo());

            undo.Undo();
            undo.RunAndRegisterUndoAction(() => text.Add("d"), () => text.Remove("d"));
            // Registering d after an Undo drops the step that could have been redone.
            Assert.False(undo.CanRedo());
            // Eight is what one refresh per step-level call gives: the a registration, the
            // transaction as a whole, three Undos, two Redos and the d registration, with none
            // from the two registrations inside the transaction.
            Assert.Equal(8, refreshes);
        }
    }
}
