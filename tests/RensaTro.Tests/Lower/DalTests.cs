/*
 * Tests for the data access layer against the store that TestData.Init prepares. They cover
 * saving, reading and deleting file and node rows; recycle rows kept apart from file rows; formula
 * groups and items read back in index order; repair of node parent and child links; and rollback
 * of nested transactions. Each test uses fresh GUIDs, so its rows cannot clash with rows left by
 * other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.DAL;
using ELLEDEX.DAL.Entity;
using Xunit;

namespace RensaTro.Tests.Lower
{
    public class DalTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so Init runs before every test.
        /// </summary>
        public DalTests() { TestData.Init(); }

        [Fact]
        public void FilesAndNodesSaveReadAndDeleteInTheUserDatabase()
        {
            var files = new FileTableDal();
            var mapId = Guid.NewGuid().ToString();
            Assert.True(files.Save(new FileTable { identifier = mapId, name = "plan", itemType = 128, layoutType = 2 }));
            var nodes = new NodeTableDal();
            var root = new NodeTable { identifier = Guid.NewGuid().ToString(), mapId = mapId, text = "root" };
            var child = new NodeTable { identifier = Guid.NewGuid().ToString(), mapId = mapId, parentId = root.identifier, text = "child" };
            Assert.True(nodes.Save(new List<NodeTable> { root, child }));

            Assert.Equal("plan", files.GetModel(mapId).name);
            // The rows are sorted before comparing, so the test does not depend on the order the
            // DAL returns them in.
            Assert.Equal(new[] { "child", "root" }, nodes.GetNodeTablesByFileId(mapId).Select(n => n.text).OrderBy(t => t));
            Assert.Equal("child", nodes.GetNodeTablesByParentId(root.identifier).Single().text);

            Assert.True(nodes.DeleteByFile(mapId));
            Assert.Empty(nodes.GetNodeTablesByFileId(mapId));
            Assert.True(files.Delete(mapId));
            Assert.Null(files.GetModel(mapId));
        }

        [Fact]
        public void RecycleRecordsLiveInTheirOwnDatabase()
        {
            var recycle = new RecycleTableDAL();
            var id = Guid.NewGuid().ToString();
            Assert.True(recycle.Save(new RecycleTable { identifier = id, name = "old map", type = 128 }));
            Assert.Equal("old map", recycle.GetModel(id).name);
            // The same identifier is not visible through FileTableDal, which shows that recycle
            // rows are stored apart from file rows.
            Assert.Null(new FileTableDal().GetModel(id));
            Assert.True(recycle.Delete(id));
            Assert.Null(recycle.GetModel(id));
        }

        [Fact]
        public void FormulaGroupsAndItemsComeBackInIndexOrder()
        {
            var groups = new FormulaGroupTableDAL();
            var items = new FormulaItemTableDAL();
            var g1 = new FormulaGroupTable { identifier = Guid.NewGuid().ToString(), name = "b", groupindex = 2 };
            var g2 = new FormulaGroupTable { identifier = Guid.NewGuid().ToString(), name = "a", groupindex = 1 };
            Assert.True(groups.Save(new List<FormulaGroupTable> { g1, g2 }));
            // The table may hold groups from other runs, so only this test's two groups are kept;
            // the null check guards the filter.
            var ordered = groups.GetAllOrderByIndex().Where(g => g == null ? false : g.identifier == g1.identifier || g.identifier == g2.identifier).ToList();
            Assert.Equal(new[] { "a", "b" }, ordered.Select(g => g.name));

            items.Save(new FormulaItemTable { identifier = Guid.NewGuid().ToString(), groupIdentifier = g1.identifier, key = "x^2", itemindex = 1 });
            // Items are saved in the opposite order to their itemindex, so the result proves they
            // are sorted by index and not by insert order.
            items.Save(new FormulaItemTable { identifier = Guid.NewGuid().ToString(), groupIdentifier = g1.identifier, key = "\\sqrt{x}", itemindex = 0 });
            Assert.Equal(new[] { "\\sqrt{x}", "x^2" }, items.GetAllOrderByIndex(g1.identifier).Select(i => i.key));
            Assert.True(items.DeleteByGroup(g1.identifier));
            Assert.Empty(items.GetAllOrderByIndex(g1.identifier));
            Assert.True(groups.Delete(g1.identifier) && groups.Delete(g2.identifier));
        }

        [Fact]
        public void NodeRepairReclaimsListedChildrenAndLeavesNoOrphan()
        {
            var nodes = new NodeTableDal();
            string r = Guid.NewGuid().ToString(), p1 = Guid.NewGuid().ToString(), p2 = Guid.NewGuid().ToString(), x = Guid.NewGuid().ToString();
            // r lists p1 and p2 as children. p2's parentId points to "gone", which has no row. x
            // is listed as a child by both p1 and p2 but names p1 as its parent.
            nodes.Save(new List<NodeTable> { new NodeTable { identifier = r, childIds = p1 + "," + p2 },
                new NodeTable { identifier = p1, parentId = r, childIds = x }, new NodeTable { identifier = p2, parentId = "gone", childIds = x },
                new NodeTable { identifier = x, parentId = p1 } });

            var lost = new List<NodeTable>();
            // p2 is found as lost and given r as its parent, because r lists it as a child.
            nodes.FindLostNodeTable(r, ref lost);
            Assert.Equal(r, lost.Single(n => n.identifier == p2).parentId);

            lost = new List<NodeTable>();
            // The repaired rows come back in the list and must be saved to take effect.
            nodes.RemoveDupRelationship(r, ref lost);
            Assert.True(nodes.Save(lost));
            // The ?? "" makes a null childIds fail the Contains check instead of throwing.
            Assert.Contains(x, nodes.GetModel(nodes.GetModel(x).parentId).childIds ?? "");
        }

        [Fact]
        public void AFailingNestedTransactionUndoesTheWholeOuterOne()
        {
            var files = new FileTableDal();
            string a = Guid.NewGuid().ToString(), b = Guid.NewGuid().ToString();
            // The inner transaction throws, so the outer call reports false. Neither save
            // survives: "a" is rolled back, and "b" is absent either way.
            Assert.False(TransactionManager.ExecuteTransaction(() =>
            {
                files.Save(new FileTable { identifier = a, name = "a" });
                TransactionManager.ExecuteTransaction(() => throw new InvalidOperationException());
                files.Save(new FileTable { identifier = b, name = "b" });
            }));
            Assert.Null(files.GetModel(a));
            Assert.Null(files.GetModel(b));

            // Under a transaction opened by BeginTransaction the failure is still reported as false.
            var manual = new TransactionManager();
            // BeginTransaction and EndTransaction are paired around the call so the manual
            // transaction is closed again.
            manual.BeginTransaction();
            Assert.False(TransactionManager.ExecuteTransaction(() => throw new InvalidOperationException()));
            manual.EndTransaction();
        }
    }
}
