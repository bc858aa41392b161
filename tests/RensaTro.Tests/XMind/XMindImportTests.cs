/*
 * Converts XMindModel sheets parsed from JSON into an MMMapExportModel with XMToMMHelp.XMMToMM,
 * then into a business map with ToModel. The first test covers attached, detached and summary
 * topics, a text color and a relationship. The second covers a sheet whose root topic has no
 * children object.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Extension;
using ELLEDEX.Business.Model.Line;
using Newtonsoft.Json;
using XMindEx;
using Xunit;

namespace RensaTro.Tests.XMind
{
    public class XMindImportTests
    {
        public XMindImportTests() { TestData.Init(); }

        /// <summary>
        /// The sheet has root "Plan" with attached A (holding A1) and B, one detached "Free" at
        /// (120,-45) holding F1, and a summary entry "s1" over range (0,1) whose topic is "st". It
        /// also has a relationship from a to b with two control points.
        /// </summary>
        private const string Content = @"[{""id"":""sheet1"",""title"":""Sheet 1"",
 ""rootTopic"":{""id"":""root"",""title"":""Plan"",""structureClass"":""org.xmind.ui.logic.right"",
  ""children"":{
   ""attached"":[{""id"":""a"",""title"":""A"",""style"":{""properties"":{""fo:color"":""#FF0000""}},
                 ""children"":{""attached"":[{""id"":""a1"",""title"":""A1""}]}},
               {""id"":""b"",""title"":""B""}],
   ""detached"":[{""id"":""f"",""title"":""Free"",""position"":{""x"":120,""y"":-45},
                 ""children"":{""attached"":[{""id"":""f1"",""title"":""F1""}]}}],
   ""summary"":[{""id"":""st"",""title"":""Both""}]},
  ""summaries"":[{""id"":""s1"",""range"":""(0,1)"",""topicId"":""st""}]},
 ""relationships"":[{""id"":""r1"",""end1Id"":""a"",""end2Id"":""b"",""title"":""depends"",
  ""controlPoints"":{""0"":{""x"":10,""y"":20},""1"":{""x"":30,""y"":40}}}]}]";

        [Fact]
        public void XMindSheetBecomesAMapWithItsTreeSummaryAndRelationship()
        {
            var models = JsonConvert.DeserializeObject<List<XMindModel>>(Content);
            // The map Name checked after ToModel must equal this value, not the JSON title "Sheet
            // 1".
            models[0].Title = "plan";
            MMMapExportModel export = XMToMMHelp.XMMToMM(models[0]);

            // The logic-right structure class is expected to give layoutType 1.
            Assert.Equal(1, export.layoutType);
            var root = export.rootNodeModel;
            // Detached topics come after the attached ones, so "Free" sits at index 2.
            Assert.Equal(new[] { "A", "B", "Free" }, root.children.Select(n => n.text));
            Assert.Equal("A1", root.children[0].children.Single().text);
            Assert.True(root.children[2].isFloatingTheme);
            // The floating position is kept as an "x,y" string.
            Assert.Equal("120,-45", root.children[2].floatingThemePosition);
            Assert.Equal("F1", root.children[2].children.Single().text);
            Assert.Equal("Both", root.bracketNodes.Single().text);
            // bracketData is a JSON string. subNodeId holds the summary id "s1", not the topic id
            // "st", and range (0,1) covers both ends, so its length is 1 - 0 + 1 = 2.
            var bracket = JsonConvert.DeserializeObject<List<BracketModel>>(root.bracketData).Single();
            Assert.Equal("s1", bracket.subNodeId);
            Assert.Equal(0, bracket.nodeIndexRange.Location);
            Assert.Equal(2, bracket.nodeIndexRange.Length);
            // The relationship is stored as connectorData on its end1 topic A, and end2Id "b"
            // becomes eID.
            var line = JsonConvert.DeserializeObject<List<ConnectLineModel>>(root.children[0].connectorData).Single();
            Assert.Equal("b", line.eID);
            Assert.Equal("depends", line.lineText);

            var map = BusinessToExportExtension.ToModel(export);
            Assert.Equal("plan", map.Name);
            var a = map.RootNodeModel.Children[0];
            // "#FF0000" comes back lowercased with an "ff" alpha suffix.
            Assert.Equal("#ff0000ff", a.TextColor);
            Assert.False(string.IsNullOrEmpty(a.Children.Single().identifier));
            Assert.Same(a, a.Children.Single().Parent);
            Assert.Equal("Both", map.RootNodeModel.BracketData.Single().SubNode.Text);
            // After ToModel, the line's eID must match B's identifier in the rebuilt map.
            Assert.Equal(map.RootNodeModel.Children[1].identifier, a.ConnectLineDatas.Single().eID);
        }

        [Fact]
        public void XMindSheetWithOnlyARootTopicBecomesAMap()
        {
            // The root topic has no "children" object at all.
            var models = JsonConvert.DeserializeObject<List<XMindModel>>(
                @"[{""id"":""s"",""title"":""S"",""rootTopic"":{""id"":""root"",""title"":""Plan"",""structureClass"":""org.xmind.ui.map""}}]");
            MMMapExportModel export = XMToMMHelp.XMMToMM(models[0]);

            Assert.Equal("Plan", export.rootNodeModel.text);
            // Assert.Empty fails on null, so children must be an empty collection.
            Assert.Empty(export.rootNodeModel.children);
        }
    }
}
