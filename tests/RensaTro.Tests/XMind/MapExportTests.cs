/*
 * Checks that a map built through the repositories survives export to JSON and import back, with
 * its tree, colors, parent links, bracket and connector line intact. It also checks that the guide
 * map bundled with the test output can be unzipped and loaded. The constructor calls
 * TestData.Init, so the repositories write under a fresh temporary home.
 */
using System;
using System.IO;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using Newtonsoft.Json;
using Xunit;

namespace RensaTro.Tests.XMind
{
    public class MapExportTests
    {
        public MapExportTests() { TestData.Init(); }

        /// <summary>
        /// Renders a node as "id:text(child,child)" recursively, so one string comparison covers
        /// identifiers, texts, child order and nesting; for example a root with A holding A1, and
        /// B, gives "r:Root(a:A(a1:A1()),b:B())".
        /// </summary>
        private static string Tree(NodeModel node)
        {
            return node.identifier + ":" + node.Text + "(" + string.Join(",", node.Children.Select(Tree)) + ")";
        }

        [Fact]
        public void ExportedMapReadsBackWithTheSameTreeBracketAndLine()
        {
            var nodes = new NodeRepository(DatabaseType.User);
            var map = new MapRepository(DatabaseType.User).CreateNewMapModel(0, PageLayoutType.Logic, MMLineType.Curve, mapName: "trip");
            var root = map.RootNodeModel;
            var a = new NodeModel { Text = "A", NodeType = MMNodeType.Main, TextColor = "#11223344" };
            var b = new NodeModel { Text = "B", NodeType = MMNodeType.Main };
            nodes.AddSubModel(a, null, false, root);
            nodes.AddSubModel(b, null, false, root);
            nodes.AddSubModel(new NodeModel { Text = "A1", NodeType = MMNodeType.Sub }, null, false, a);
            // The range starts at 0 with length 2, so it spans the root's first two children, A
            // and B, with "Sum" as its summary node.
            nodes.AddBracketModel(root, new BracketModel { nodeIndexRange = new Range(0, 2) }, new NodeModel { Text = "Sum" });
            // The line is stored on A and points at B only through B's identifier.
            a.ConnectLineDatas.Add(new ConnectLineModel { eID = b.identifier, lineText = "to B" });

            // Going through a JSON string means only what the export entity serializes can reach
            // the rebuilt map.
            var json = JsonConvert.SerializeObject(map.ToExportEntity());
            var back = BusinessToExportExtension.ToModel(JsonConvert.DeserializeObject<MMMapExportModel>(json));

            Assert.Equal(PageLayoutType.Logic, back.LayoutType);
            Assert.Equal(Tree(root), Tree(back.RootNodeModel));
            Assert.Equal(map.GetNodeModels().Select(n => n.identifier), back.GetNodeModels().Select(n => n.identifier));
            var backA = back.RootNodeModel.Children[0];
            Assert.Equal("#11223344", backA.TextColor);
            // Assert.Same requires the rebuilt Parent to be the very same object as its parent
            // node, not an equal copy.
            Assert.Same(backA, backA.Children[0].Parent);
            var bracket = back.RootNodeModel.BracketData.Single();
            Assert.Equal("Sum", bracket.SubNode.Text);
            Assert.True(bracket.SubNode.isBracketNode);
            Assert.Equal(2, bracket.nodeIndexRange.Length);
            Assert.Equal(new[] { b.identifier, "to B" }, backA.ConnectLineDatas.Select(l => new[] { l.eID, l.lineText }).Single());
        }

        [Fact]
        public void HelpWindowGuideMapOpens()
        {
            // The path is relative to the test output folder, so the .mkr resource must be copied
            // there.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "Other", "思维导图大师入门指南.mkr");
            // A new folder per run keeps repeated runs from colliding; the single extracted path
            // containing "json" is read as the map, and Single throws if there is none or more
            // than one.
            var files = ZipHelper.GetInstance().UnZip(path, Path.Combine(TestData.Home, "help-" + Guid.NewGuid().ToString("N")));
            var export = JsonConvert.DeserializeObject<MMMapExportModel>(File.ReadAllText(files.Single(p => p.Contains("json"))));

            var map = BusinessToExportExtension.ToModel(export);

            Assert.Equal("思维导图大师入门指南", map.RootNodeModel.Text);
            Assert.Equal(3, map.RootNodeModel.Children.Count);
            Assert.All(map.RootNodeModel.Children, n => Assert.NotEmpty(n.Children));
        }
    }
}
