/*
 * Manages what the map canvas shows. It scrolls the viewport to a node or to a starting offset
 * chosen by layout, and adds and removes nodes, lines, brackets and hover buttons in the layer
 * panels and in the private visuals list. It also runs WPF hit tests for clicks and region
 * selection. Nodes in NodeLayer are matched by NodeModel.Identifier, so adding a node whose
 * identifier is already present replaces the old visual. Lines go to LineLayer or ConnectorLayer,
 * and brackets go to BracketLayer together with their rectangle and bracket node. Most add methods
 * refuse items tied to another map model and only log. Selection, hover buttons and Clear share
 * CurrentSelectedNodes, CurrentHoveredNode and CurrentEditNode.
 */
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Visualize;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Mind.FormulaLib.Controls;
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Linq;
using ELLEDEX.Constant;
using System.Threading;
using System.Drawing.Printing;
using System.Windows.Threading;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using ELLEDEX.Business.Undo;
using System.Windows.Media.Animation;
using ELLEDEX.Tracker;

namespace ELLEDEX.MapLibrary.Map {
    public partial class MindMap:IKeyboardOwner {

        public void ScrollNodeToVisibleRect(MindBaseNode node, bool forceToCenter = false)
        {
            // The work is marshalled to the dispatcher, so background threads can call this too
            // (OpenFormulaKeyboard does). Scrolling happens only when the node's rect does not fit
            // inside the viewport, or when forceToCenter is set.
            this.Dispatcher.Invoke(new Action(delegate() {
                double offsetX = ScrollView.HorizontalOffset;
                double offsetY = ScrollView.VerticalOffset;
                Rect currentViewRect = new Rect(offsetX, offsetY, ScrollView.ActualWidth, ScrollView.ActualHeight);
                Rect nodeRect = node.GetTotalRect();
                if (node is MindNormalNode normal_node && normal_node.IsEditing)
                {
                    // While a normal node is being edited, only the caret area has to be visible,
                    // not the whole node.
                    nodeRect = normal_node.GetCaretVisibleRect();
                }

                // Node rects are in unscaled map units, while scroll offsets are in scaled content
                // units. Inflating by 1 on each side makes a rect that sits exactly on the
                // viewport edge count as not contained, so it gets scrolled.
                nodeRect.Scale(Scale, Scale);
                nodeRect = Rect.Inflate(nodeRect, new System.Windows.Size(1, 1));

                Size viewSize = currentViewRect.Size;
                Size mapSize = new Size(Width, Height);
                // These hold the largest scroll offset on each axis, |viewport − scaled map|.
                // Example: a viewport 800 wide and a map 1000 wide at scale 1.5 give 700.
                double absWidth = Math.Abs(viewSize.Width - mapSize.Width * Scale);
                double absHeight = Math.Abs(viewSize.Height - mapSize.Height * Scale);

                if (!currentViewRect.Contains(nodeRect) || forceToCenter)
                {
                    // The offset is kept negated: it is the shift that centers the node in the
                    // viewport. Example: viewport 800, node 100 wide at x=1200 gives (800−100)/2 −
                    // 1200 = −850, so the scroll target is 850.
                    offsetX = (viewSize.Width - nodeRect.Size.Width) / 2 - nodeRect.Location.X;
                    offsetY = (viewSize.Height - nodeRect.Size.Height) / 2 - nodeRect.Location.Y;

                    // Clamping keeps the target between 0 and the largest offset. A positive value
                    // means the node is already near the start; with absWidth 700, −850 becomes
                    // −700.
                    if (offsetX > 0)
                        offsetX = 0;
                    if (Math.Abs(offsetX) > absWidth)
                        offsetX = -absWidth;
                    if (offsetY > 0)
                        offsetY = 0;
                    if (Math.Abs(offsetY) > absHeight)
                        offsetY = -absHeight;

                    // Negating back gives the positive offsets that ScrollViewer expects.
                    this.ScrollToPoint(new Point(-offsetX, -offsetY));
                }

            }));
        }

        /// <summary>
        /// The point argument is not used; the start offset always comes from GetScrollOffsetPoint.
        /// Nothing happens until a map model is loaded.
        /// </summary>
        void initScroll(Point point)
        {
            if (MapModel == null)
                return;

            //避免出现空白文件时出现滚动条跳动的问题
            var offset = this.GetScrollOffsetPoint();
            this.ScrollToPoint(offset);

        }

        /// <summary>
        /// Computes the starting scroll offset from the item type and layout, and needs MapModel to
        /// be non-null. The centering formula is (map size − viewport size)/2, floored at 0.
        /// Example: Width 3000 and viewport 1000 give 1000, and a map smaller than the viewport
        /// gives 0. Layout types not listed keep (0, 0).
        /// </summary>
        public Point GetScrollOffsetPoint() {
            double offsetX = 0;
            double offsetY = 0;
            // Flow charts are centered on both axes whatever LayoutType says.
            if (MapModel.ItemType.Equals(MMItemType.FlowChart)) {
                offsetY = Math.Max((Height - ScrollView.ActualHeight) / 2, 0);
                offsetX = Math.Max((Width - ScrollView.ActualWidth) / 2, 0);

            }
            else {
                switch (MapModel.LayoutType) {
                    case PageLayoutType.LogicOperations:
                        offsetX = Math.Max((Width - ScrollView.ActualWidth) / 2, 0);
                        offsetY = 0;
                        break;
                    case PageLayoutType.UpToDown:
                        offsetX = 0;
                        offsetY = Math.Max((Height - ScrollView.ActualHeight) / 2, 0);
                        break;
                    case PageLayoutType.RadialMap:
                    case PageLayoutType.Default:
                    case PageLayoutType.NetWork:
                        offsetY = Math.Max((Height - ScrollView.ActualHeight) / 2, 0);
                        offsetX = Math.Max((Width - ScrollView.ActualWidth) / 2, 0);
                        break;
                    case PageLayoutType.MindManager:
                        //思维导图旋转布局的中心点位于左上角中心，与其他布局方式相反
                        offsetY = Math.Max((Height - ScrollView.ActualHeight) / 2, 0);
                        // Uses the full map width instead of half the difference, which places the
                        // horizontal target at the far right.
                        offsetX = Math.Max(Width, 0);
                        break;
                    case PageLayoutType.ArrangementUD:
                    case PageLayoutType.ArrangementLR:
                        offsetY = Math.Max((Height - ScrollView.ActualHeight) / 2, 0);
                        offsetX = 0;
                        break;
                }
            }
            
            return new Point(offsetX, offsetY);
        }

        public void ScrollToPoint(Point point)
        {
            // Silently does nothing until the ScrollViewer exists.
            if (ScrollView != null)
            {
                ScrollView.ScrollToHorizontalOffset(point.X);
                ScrollView.ScrollToVerticalOffset(point.Y);
            }
        }

        /// <summary>
        /// Hiding first removes the buttons of any previously hovered node. They are shown again
        /// only for a hovered node that is not being edited and is not a remark node.
        /// </summary>
        private void configNewBtnState() {
            HideNewBtn();
            if (CurrentHoveredNode != null && CurrentHoveredNode != CurrentEditNode && CurrentHoveredNode.NodeModel.NodeType != MMNodeType.RemarkNode) {
                var totalRect = CurrentHoveredNode.GetHoverRect();
                // The buttons are squares of _newBtnSize placed just below the hover rect: the
                // more button at its left edge, the add button flush with its right edge. Example:
                // left 100, right 300, bottom 50, size 20 gives (100,50) and (280,50).
                Rect showBtnRect = new
                Rect(totalRect.Left, totalRect.Bottom, _newBtnSize, _newBtnSize);
                moreVisualBtn.Frame = showBtnRect;
                Rect addBtnRect = new
                Rect(totalRect.Right - _newBtnSize, totalRect.Bottom, _newBtnSize, _newBtnSize);
                newNodeVisualBtn.Frame = addBtnRect;
                // For flow charts showNewBtn adds nothing, but the frames are still set and both
                // buttons are still rendered.
                showNewBtn();
                moreVisualBtn.Render(true);
                newNodeVisualBtn.Render(true);
            }
        }

        public void HideNewBtn() {
            // Marshalled to the dispatcher because RemoveVisual changes the visual tree; it can be
            // called from any thread.
            this.Dispatcher.Invoke(new Action(delegate () {
                     RemoveVisual(moreVisualBtn);
                     RemoveVisual(newNodeVisualBtn);
                 }));
        }

        private void showNewBtn() {
            // Flow charts never get the more and add-node buttons.
            if (MapModel.ItemType == MMItemType.FlowChart)
                return;
            else {
                AddVisual(moreVisualBtn);
                AddVisual(newNodeVisualBtn);
            }
        }
        /// <summary>
        /// 隐藏折叠子节点按钮
        /// </summary>
        public void HideTipBtn() {
            // After hiding, hideTimer is disposed and set to null, so no timer is left attached to
            // a hidden button.
            this.Dispatcher.Invoke(new Action(delegate () {
                RemoveVisual(toolTipBtn);
                if (hideTimer != null) {
                    hideTimer.Dispose();
                    hideTimer = null;
                }
            }));
        }
        /// <summary>
        /// 显示折叠子节点按钮
        /// </summary>
        public void ShowTipBtn() {
            // Unlike HideTipBtn, this does not marshal to the dispatcher, so the caller must
            // already be on the UI thread.
            AddVisual(toolTipBtn);
        }
        /// <summary>
        /// Map is set and nodeCount is raised before the ownership check, so a node from another
        /// map model is still counted and still points at this map, but it never reaches any layer.
        /// </summary>
        public void AddNode(MindBaseNode node, bool needCheck = false) {
            node.Map = this;
            nodeCount++;
            if (node.NodeModel.MapModel != MapModel) {
                Logger.LogInfo("尝试添加了非本文件的节点");
                return;
            }
            // The node has to be in NodeLayer before its buttons are added, because AddVisualCtrl
            // rejects buttons whose Tag node is not there.
            AddNodeToNodeLayer(node, needCheck);
            // Image nodes that are already selected get their adorner shown again after being
            // re-added.
            if (CurrentSelectedNodes.Contains(node) && node is MindImageNode) {
                (node as MindImageNode).ShowAdorner();
            }

            if (node.FoldedBtn != null)
                AddVisualCtrl(node.FoldedBtn);

            if (node.SubmapBtn != null)
                AddVisualCtrl(node.SubmapBtn);

            if (node.GotoMainMapBtn != null)
                AddVisualCtrl(node.GotoMainMapBtn);

            // Only parentless icon visuals are attached to the node. In WPF a visual can have a
            // single parent, and adding one that already has a parent throws.
            if (node.IconVisualBox != null && node.IconVisualBox.Any(v => v.Parent == null)) 
            {
                foreach (IconVisual visual in node.IconVisualBox.Where(v => v.Parent == null)) {
                    node.Children.Add(visual);
                }
            }
            
            if (node.Brackets != null && node.Brackets.Any())
            {
               foreach (var bracket in node.Brackets)
                {
                    // Each bracket goes through AddBracketToMap, which calls AddNode again for the
                    // bracket's own node.
                    AddBracketToMap(bracket);
                }
            }
            node.ShowConnectLine();

        }

        /// <summary>
        /// Node visuals are sent to NodeLayer and never enter the visuals list. A button whose Tag
        /// node is not in NodeLayer is rejected.
        /// </summary>
        private void AddVisual(DrawingVisual visual, bool needCheck = false ) {

            var node = visual as MindBaseNode;
            if (node != null) {
                AddNodeToNodeLayer(node, false);
                return;
            }
            var btn = visual as VisualButton;
            if (btn != null) {
                MindBaseNode tag = btn.Tag as MindBaseNode;
                if (tag != null) {
                    if (!NodeLayer.Children.Contains(tag)) {
                        Logger.LogInfo("尝试添加了非本文件的折叠按钮");
                        return;
                    }
                }
            }
            // The loop runs over a copy because RemoveVisual removes entries from visuals.
            // Removing an equal entry first means re-adding a visual moves it to the end of the
            // list instead of adding it as a child twice.
            var copy = new List<DrawingVisual>();
            copy.AddRange(visuals);
            foreach (DrawingVisual dVisual in copy)
            {
                if (dVisual is MindBaseNode && visual is MindBaseNode)
                {
                    MindBaseNode oldNode = dVisual as MindBaseNode;
                    MindBaseNode newNode = visual as MindBaseNode;
                    if (oldNode.NodeModel.Identifier.Equals(newNode.NodeModel.Identifier))
                        RemoveVisual(dVisual);
                }
                else if (dVisual.Equals(visual))
                {
                    RemoveVisual(dVisual);
                }
            }
            // The visuals list drives VisualChildrenCount and GetVisualChild, so the list and the
            // visual/logical children have to be changed together, as RemoveVisual also does.
            visuals.Add(visual);

            AddVisualChild(visual);
            AddLogicalChild(visual);
        }

        /// <summary>
        /// Removing before adding moves an existing visual to the end of TopLayer, which places it
        /// above its siblings. Null is ignored.
        /// </summary>
        public void AddTopVisual(Visual visual) {
            if (visual == null) {
                return;
            }
            if (TopLayer.Children.Contains(visual))
                TopLayer.Children.Remove(visual);
            TopLayer.Children.Add(visual);
        }

        public void RemoveTopVisual(Visual visual) {
            if (visual == null)
                return;
            TopLayer.Children.Remove(visual);
        }

        /// <summary>
        /// Same move-to-end behavior as AddTopVisual, but for NodeLayer, and with the same Tag-node
        /// check as AddVisual.
        /// </summary>
        public void AddVisualCtrl(Visual visual) {
            if (visual == null)
                return;
            var btn = visual as VisualButton;
            if (btn != null) {
                MindBaseNode tag = btn.Tag as MindBaseNode;
                if (tag != null) {
                    if (!NodeLayer.Children.Contains(tag)) {
                        Logger.LogInfo("尝试添加了非本文件的折叠按钮");
                        return;
                    }
                }
            }
            if (NodeLayer.Children.Contains(visual)) {
                NodeLayer.Children.Remove(visual);
            }
            NodeLayer.Children.Add(visual);
        }

        public void RemoveVisualCtrl(Visual visual) {
            if (visual == null)
                return;
            NodeLayer.Children.Remove(visual);
        }

        /// <summary>
        /// Undoes AddNode: flow-chart buttons are reset, the image adorner is hidden, and then the
        /// node, its buttons, its attached lines and its brackets are removed.
        /// </summary>
        public void RemoveNode(MindBaseNode node)
        {
            FlowChartManager?.ConfigChartButtons(null);
            if (node is MindImageNode) {
                (node as MindImageNode).HideAdorner();
            }
            RemoveNodeFromNodeLayer(node);

            if (node.FoldedBtn != null)
                RemoveVisualCtrl(node.FoldedBtn);

            if (node.SubmapBtn != null)
                RemoveVisualCtrl(node.SubmapBtn);

            if (node.GotoMainMapBtn != null)
                RemoveVisualCtrl(node.GotoMainMapBtn);

            if (node.AttachLines != null)
            {
                // Each attached line is removed from the map's layers and list, and then removed
                // through its own Remove.
                foreach (var line in node.AttachLines)
                {
                    RemoveLine(line);
                    line.Remove();
                }
            }
            if(node.Brackets != null)
            {
                // Iterates a snapshot taken with ToList. Each bracket removal also calls
                // RemoveNode on the bracket's node, so the removal recurses.
                foreach (var bracket in node.Brackets.ToList())
                {
                    RemoveBracketFromMap(bracket);
                }
            }
            var iconArray = node.IconVisualBox;

            // Hover state is cleared whichever node was removed, so a hovered node never outlives
            // a removal.
            if (CurrentHoveredNode != null)
            {
                CurrentHoveredNode.UnHover();
                CurrentHoveredNode = null;
            }
        }

        /// <summary>
        /// Lines whose attached node is not in NodeLayer are rejected, so nodes must be added
        /// before their lines. An equal line already in the list is removed first, so re-adding
        /// does not leave duplicates.
        /// </summary>
        public void AddLine(DrawingVisual visual, bool needCheck = false) {
            var line = visual as MindLine;
            if (line != null) {
                var attachedNode = line.AttachedNode;
                if (attachedNode != null) {
                    if (!NodeLayer.Children.Contains(attachedNode)) {
                        Logger.LogInfo("尝试添加了非本文件的线条");
                        return;
                    }
                }
            }
            var copy = new List<DrawingVisual>();
            copy.AddRange(lines);
            foreach (DrawingVisual dVisual in copy)
            {
                if (dVisual.Equals( visual))
                {
                    RemoveLine(dVisual);
                }
            }

            // Only MindLine instances are tracked in lines, which is what ContainLine and
            // RemoveLine search.
            if (visual is MindLine)
                lines.Add(visual);

            var connectLine = visual as MindConnectLine;
            if (connectLine != null) {
                // A connect line is put in ConnectorLayer only if it has no parent yet, which
                // avoids adding it to a second parent.
                if (visual.Parent == null)
                    ConnectorLayer.Children.Add(visual);
                
                InitLineText(connectLine);
            }
            else {
                var childLine = visual as MindLine;
                // Child lines of floating-theme nodes are recorded in lines but never placed in
                // LineLayer.
                if (childLine != null && !childLine.AttachedNode.NodeModel.IsFloatingTheme)
                    LineLayer.Children.Add(visual);
            }


            var flowChartLine = visual as FlowChartLine;
            if (flowChartLine != null) {
                InitLineText(flowChartLine);
            }

        }

        /// <summary>
        /// Removes the line from the list, removes its text from TextLayer, and removes it from
        /// whichever layer AddLine chose for its type.
        /// </summary>
        public void RemoveLine(DrawingVisual visual) {
            lines.Remove(visual);

            var flowChartLine = visual as FlowChartLine;
            if (flowChartLine != null) {
                RemoveLineText(flowChartLine);
            }

            var connectLine = visual as MindConnectLine;
            if (connectLine != null) {
                RemoveLineText(connectLine);
                ConnectorLayer.Children.Remove(visual);
            }
            else
                LineLayer.Children.Remove(visual);
        }

        /// <summary>
        /// Lines without a LineText object are left alone; the setup itself is done by the line.
        /// </summary>
        public void InitLineText(MindLine chartLine) {
            if (chartLine == null)
                return;
            if (chartLine.LineText != null)
                chartLine.InitLineText();
        }
        
        /// <summary>
        /// The text box is removed only if TextLayer actually holds it.
        /// </summary>
        public void RemoveLineText(MindLine line) {
            if (line == null)
                return;
            if (line.LineText != null) {
                var textBox = line.LineText;
                if (TextLayer.Children.Contains(textBox))
                    TextLayer.Children.Remove(textBox);
            }
        }

        /// <summary>
        /// Anything that is not a MindBracket is ignored, and brackets attached to another map's
        /// node are refused. A bracket with no attached node skips the check.
        /// </summary>
        public void AddBracketToMap(DrawingVisual visual)
        {
            var bracket = visual as MindBracket;
            if (bracket != null)
            {
                MindBaseNode node = bracket.AttachedNode;
                if (node != null)
                {
                    if (node.NodeModel.MapModel != MapModel)
                    {
                        Logger.LogInfo("尝试添加了非本文件的括号");
                        return;
                    }
                }
            }
            else
            {
                return;
            }

            // Any bracket already in the list with the same ID is removed first, together with its
            // rect and node, so each ID is shown once.
            var copy = new List<DrawingVisual>();
            copy.AddRange(brackets);
            foreach (var vb in copy)
            {
                var b = vb as MindBracket;
                if (b != null && b.ID == bracket.ID)
                {
                    RemoveBracketFromMap(b);
                }
            }

            // The brackets list only ever receives MindBracket instances, which lets
            // RemoveBracketFromMap cast its entries without a check.
            brackets.Add(bracket);
            BracketLayer.Children.Add(bracket);
            BracketLayer.Children.Add(bracket.BracketRect);

            var newNode = bracket.BracketNode;
            // The bracket's node goes through the full AddNode path. Its children are shown only
            // when it is not folded.
            this.AddNode(newNode, false);

            if (!newNode.Folded)
            {
                newNode.ShowAllChildren();
            }

        }

        public void RemoveBracketFromMap(DrawingVisual visual)
        {
            var bracket = visual as MindBracket;

            //循环引用全部移除
            if (bracket != null)
            {
                // FindAll collects every entry with the same ID, so all copies are removed at
                // once.
                var matched = brackets.FindAll(p => (p as MindBracket).ID == bracket.ID);

                if(matched == null)
                    return;
                foreach (var b in matched)
                {
                    var brac = b as MindBracket;
                    if (brac != null)
                    {
                        brackets.Remove(brac);
                        BracketLayer.Children.Remove(brac);
                        BracketLayer.Children.Remove(brac.BracketRect);

                        // Removing the bracket node through RemoveNode also removes that node's
                        // own brackets and lines.
                        var node = bracket.BracketNode;
                        if (node != null)
                        {
                            RemoveNode(node);
                        }
                    }
                }
            }
            
        }

        public void AddNodeToNodeLayer(MindBaseNode node, bool needCheck = false) {
            if (node == null)
                return;
            // Only nodes from this map's model are accepted; others are logged and dropped.
            if (node.NodeModel.MapModel != MapModel) {
                Logger.LogInfo("尝试添加了非本文件的节点");
                return;
            }

            // Old visuals with the same Identifier are collected first and removed afterwards,
            // because changing Children inside the foreach would throw. Example: a rebuilt node
            // instance for an existing topic replaces the previous instance.
            var besides = new List<MindBaseNode>();
            var collect = NodeLayer.Children;
            foreach (Visual visual in collect)
            {
                if (visual is MindBaseNode)
                {
                    var old = visual as MindBaseNode;
                    if (old.NodeModel.Identifier.Equals(node.NodeModel.Identifier))
                        besides.Add(old);
                }
            }
            foreach (var _old in besides)
            {
                collect.Remove(_old);
            }

            collect.Add(node);
        }
        
        public void RemoveNodeFromNodeLayer(MindBaseNode node) {
            if (node == null)
                return;
            NodeLayer.Children.Remove(node);
        }

        private void RemoveVisual(DrawingVisual visual) {

            // Brackets and bracket nodes live in the layers rather than in visuals, so they are
            // sent to their own removal paths.
            var bracket = visual as MindBracket;
            if (bracket != null)
            {
                RemoveBracketFromMap(bracket);
                return;
            }
            var bracketNode = visual as MindBracketNode;
            if (bracketNode != null)
            {
                RemoveNode(bracketNode);
                return;
            }
            // Mirrors AddVisual: list entry, visual child and logical child are removed together.
            visuals.Remove(visual);
            RemoveVisualChild(visual);
            RemoveLogicalChild(visual);
        }

        public bool ContainNode(MindBaseNode node) {
            // ContainNode and ContainVisualCtrl both test membership in NodeLayer.
            return NodeLayer.Children.Contains(node);
        }

        public bool ContainLine(MindLine line) {
            // Returns false while the lines list has not been created.
            if (lines == null)
                return false;
            return lines.Contains(line);
        }

        public bool ContainVisualCtrl(DrawingVisual node) {
            return NodeLayer.Children.Contains(node);
        }

        private bool ContainVisual(DrawingVisual visual) {
            return this.visuals.Contains(visual);
        }

        public void OpenFormulaKeyboard() {
            // The event fires first. If a node is being edited, a background thread waits about
            // 100 ms and then scrolls that node into view on the UI thread. CurrentEditNode is
            // checked again because editing may have ended during the wait. Focus is set right
            // away, before the delayed scroll.
            OpenFormulaKeyboardEvent?.Invoke();
            if (CurrentEditNode != null) {
                Thread thread = new Thread(new ThreadStart(() => {
                    Thread.Sleep(100);
                    this.Dispatcher.Invoke(new Action(delegate () {
                        if (CurrentEditNode != null)
                            this.ScrollNodeToVisibleRect(CurrentEditNode);
                    }));
                }));
                thread.Start();
            }
            this.SetFocus();
        }

        public void CloseFormulaKeyboard() {
            CloseFormulaKeyboardEvent?.Invoke();
        }

        /// <summary>
        /// 判定节点是否被选择 
        /// </summary>
        /// <param name="node"></param>
        private bool justfyNodeSelected(MindBaseNode node) {

            // In multi-select mode a click toggles the node in or out of the selection.
            if (this.isMultiSelecting) {
                if (CurrentSelectedNodes.Contains(node)) {
                    CurrentSelectedNodes.Remove(node);
                    node.UnSelect();
                }
                else {
                    CurrentSelectedNodes.Add(node);
                    node.Select();
                }
            }
            else {
                UnselectAllLines();
                // Clicking the only selected node changes nothing, and the method returns false
                // without raising NodeSelectedChanged.
                if (CurrentSelectedNodes.Count == 1 && CurrentSelectedNodes.Contains(node)) {
                    return false;
                }
                foreach (var _node in CurrentSelectedNodes) {
                    _node.UnSelect();
                }
                // A new list instance is assigned, so any code still holding the old list keeps
                // its old contents.
                CurrentSelectedNodes = new List<MindBaseNode>();
                node.Select();
                CurrentSelectedNodes.Add(node);
            }
            // Listeners always receive the live CurrentSelectedNodes list, including when a toggle
            // left it empty.
            NodeSelectedChanged?.Invoke(CurrentSelectedNodes);
            return true;
        }

        
        /// <summary>
        /// 清除已有位图
        /// </summary>
        public void Clear() {
            // With no root node, only the layer panels are emptied; selection, edit and background
            // state are left as they are.
            if (RootNode == null) {
                ClearAllLayerContent();
                return;
            }

            CurrentHoveredNode = null;
            this.CurrentSelectedNodes = new List<MindBaseNode>();
            //清空结构树
            NodeSelectedChanged?.Invoke(CurrentSelectedNodes);

            //清空内容
            if (CurrentEditNode != null) {
                // Editing is ended before any removal, so the node being edited is still in the
                // map when EndEdting runs.
                CurrentEditNode.EndEdting(true);
                CurrentEditNode = null;
            }

            // Descendants are removed before the root itself, and the layers are then emptied to
            // drop anything that is left.
            RootNode.RemoveAllChildrenFromMap();
            RemoveNode(RootNode);
            ClearAllLayerContent();

            // The background is repainted with backBrush over the map's full current Width and
            // Height.
            using (var dc = this.backgroundVisual.RenderOpen())
            {
                dc.DrawRectangle(backBrush, new Pen(Brushes.White, 0), new Rect(0, 0, Width, Height));
            }
        }

        private void ClearAllLayerContent()
        {
            // Each layer is checked for null before it is emptied. TopLayer and the visuals list
            // are not cleared here.
            if (NodeLayer != null) 
                NodeLayer.Children.Clear();
            if (TextLayer != null)
                TextLayer.Children.Clear();
            if (LineLayer != null)
                LineLayer.Children.Clear();
            if (BracketLayer != null)
                BracketLayer.Children.Clear();            
            if (ConnectorLayer != null)
                ConnectorLayer.Children.Clear();
        }

        //刷新图片节点
        public void loadNodeImage(MindBaseNode node = null)
        {
            // With no argument, the root node is used. The view rect comes from node.Map, which
            // AddNode assigns.
            if(node == null)
                node = RootNode;
            if (node != null)
                node.LoadNodeImage(node.Map.GetViewRect());
        }

        /// <summary>
        /// 获取新增按钮的大小
        /// </summary>
        /// <returns></returns>
        public System.Windows.Size GetNewBtnSize() {
            // Returns an empty size before the add-node button exists.
            if (this.newNodeVisualBtn != null)
                return this.newNodeVisualBtn.Size;
            return new Size(0, 0);
        }

        //划出鼠界选择框
        private void DrawSelectionSquare(Point point1, Point point2) {
            if (this.selectionSquare == null)
                return;
            // A Rect built from two corners normalizes the drag direction. Example: (50,80) and
            // (10,20) give x 10, y 20, width 40, height 60. No pen is given, so only the fill is
            // drawn.
            using (var dc = selectionSquare.RenderOpen()) {
                dc.DrawRectangle(selectionSquareBrush, null, new Rect(point1, point2));
            }
        }


        private void GetNode(Point point) {
            // A point hit test with HitTestFilter; matches are handled by GetNodeAtClick.
            VisualTreeHelper.HitTest(this, new HitTestFilterCallback(HitTestFilter), new HitTestResultCallback(GetNodeAtClick), new PointHitTestParameters(point));
        }

        HitTestResultBehavior GetNodeAtClick(HitTestResult result) {
            // These two fields are cleared on the first hit even when no node gets recorded.
            CurrentSelectedNode = null;
            preFoldNode = null;

            bool isTextStyle = DatabaseType.Equals(DatabaseType.MysqlUUID);
            DependencyObject hitObj = result.VisualHit;

            // A node is recorded only when DatabaseType equals MysqlUUID and the hit's exact type
            // is not VisualButton. If nothing matches, m_tempClickNode keeps its previous value.
            if (isTextStyle && hitObj.GetType() != typeof(VisualButton)) {
                var node = hitObj as MindBaseNode;
                if (node != null) {
                    this.m_tempClickNode = node;
                }
            }
            // Stop ends the test after the first hit, which is the topmost visual.
            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// The returned list is the shared hitNodes field, cleared at the start of every call, so
        /// callers that keep the result must copy it.
        /// </summary>
        public List<MindBaseNode> getNodes(Geometry region) {
            hitNodes.Clear();
            GeometryHitTestParameters hitParams = new GeometryHitTestParameters(region);
            HitTestResultCallback callBack = new HitTestResultCallback(HitTestCallBack);

            VisualTreeHelper.HitTest(this, null, callBack, hitParams);

            return hitNodes;
        }

        HitTestResultBehavior HitTestCallBack(HitTestResult result) {
            GeometryHitTestResult geometryResult = (GeometryHitTestResult)result;
            DrawingVisual visual = result.VisualHit as DrawingVisual;
            IntersectionDetail detail = geometryResult.IntersectionDetail;

            if (visual != null && visual is MindBaseNode) {
                // Nodes that cross the region or lie fully inside it are kept. A node that fully
                // contains the region reports FullyContains and is not kept.
                if (detail == IntersectionDetail.Intersects || detail == IntersectionDetail.FullyInside) {
                    var node = visual as MindBaseNode;
                    hitNodes.Add(node);
                }
            }
            // Continue lets the test visit every visual under the region instead of only the
            // topmost.
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Works like getNodes but collects MindLine visuals into the shared hitLines list, which
        /// the next call clears again.
        /// </summary>
        public List<MindLine> getLines(Geometry region)
        {
            hitLines.Clear();
            GeometryHitTestParameters hitParams = new GeometryHitTestParameters(region);
            HitTestResultCallback callBack = new HitTestResultCallback(HitLineCallBack);

            VisualTreeHelper.HitTest(this, null, callBack, hitParams);

            return hitLines;
        }

        HitTestResultBehavior HitLineCallBack(HitTestResult result) {
            GeometryHitTestResult geometryResult = (GeometryHitTestResult)result;
            DrawingVisual visual = result.VisualHit as DrawingVisual;
            IntersectionDetail detail = geometryResult.IntersectionDetail;

            if (visual != null && visual is MindLine) {
                if (detail == IntersectionDetail.Intersects || detail == IntersectionDetail.FullyInside) {
                    var node = visual as MindLine;
                    hitLines.Add(node);
                }
            }
            return HitTestResultBehavior.Continue;
        }

        private void renderMap(bool render = true) {
            // Drawing is delegated to RenderWithFocusNode starting at the root; passing false
            // skips it.
            if (render) {
                RenderWithFocusNode(this.RootNode);
            }
        }

        protected override void OnRender(DrawingContext drawingContext) {
            // Nothing is drawn here; each render pass only sets Background to gray.
            Background = Brushes.Gray;
        }

        protected override int VisualChildrenCount {
            // WPF enumerates this element's direct visual children through these two overrides, so
            // only entries in visuals are its direct children.
            get { return visuals.Count; }
        }

        protected override Visual GetVisualChild(int index) {
            // Indexes outside 0..Count−1 throw, as the visual-child contract expects.
            if (index < 0 || index >= visuals.Count) {
                throw new ArgumentOutOfRangeException();
            }
            return visuals[index];
        }

        public void ShowLoadingHud(bool show) {
            // Only raises ShowLoading or HideLoading; with no handler attached, nothing happens.
            if (show) {
                ShowLoading?.Invoke();
            }
            else {
                HideLoading?.Invoke();
            }
        }
    }
}
