/*
 * Builds a three-level tree of help views (group, main items, sub items) that mirrors the shared
 * help data. AddToView places every view's elements, in tree order, into one StackPanel. After
 * layout, UpdatePosition records each view's Position relative to the scroll host, and GetHeight
 * sums heights down the tree. GetView looks a view up by ID, and IsOffsetInView looks one up by
 * vertical offset. Positions keep their (-1,-1) default until UpdatePosition runs, so lookups by
 * offset only give sensible results after that call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RensaTro.View.Formula.Latex;

namespace RensaTro.View.Formula.Latex
{
    public abstract class LatexHelpBaseView
    {
        /// <summary>
        /// Both stay at -1 until a subclass sets the ID from its data and UpdatePosition measures
        /// the position.
        /// </summary>
        public long ID = -1;
        public Point Position = new Point(-1, -1);
        public LatexHelpBaseView()
        {

        }
        public virtual void AddToView(StackPanel panel)
        {
        }
        /// <summary>
        /// Implementations store the measured point in Position and return it.
        /// </summary>
        public abstract Point UpdatePosition(Visual panel);
        public virtual void DumpPosition(string strTitle)
        {
            Console.WriteLine("{0}:[{1},{2}],Height:{3}", strTitle, (int)(Position.X), (int)(Position.Y), GetHeight());
        }
        public abstract double GetHeight();
        /// <summary>
        /// Returns the matching view in this subtree, or null when no ID matches.
        /// </summary>
        public abstract LatexHelpBaseView GetView(long ID);
        //isOffsetInView
        public virtual LatexHelpBaseView IsOffsetInView(double offset)
        {
            // The range runs from Position.Y down by GetHeight(). For example, Y=200 and a height
            // of 50 match offsets 200 up to, but not including, 250.
            double nStart = Position.Y;
            double nEnd = nStart + GetHeight();
            // The start is inclusive and the end exclusive, so a boundary offset matches the view
            // that starts there.
            if (offset >= nStart && offset < nEnd)
                return this;
            return null;
        }
    }

    public class LatexHelpMainItemView : LatexHelpBaseView
    {
        public SelectableTextBlock Title;
        public List<LatexHelpSubItemView> Children = new List<LatexHelpSubItemView>();
        public readonly Data.Formula.LatexHelpMainItem Data;
        public LatexHelpMainItemView(Data.Formula.LatexHelpMainItem mainItem)
        {
            Data = mainItem;
            ID = mainItem.ID;
            Title = ViewUtils.CreateTextBlock(mainItem.Title, 18, null, true, true);
            Title.HorizontalAlignment = HorizontalAlignment.Left;
            Title.Margin = ViewUtils.ToMargin("0,0,0,20");
            LatexHelpSubItemView item = null;
            // One sub view is created per sub item, in data order, so Children follows the data's
            // order.
            foreach (Data.Formula.LatexHelpSubItem sub in mainItem.SubItems)
            {
                item = new LatexHelpSubItemView(sub);
                Children.Add(item);
            }
        }
        public override void AddToView(StackPanel panel)
        {
            // Adding the title before the children keeps the panel's flat order identical to the
            // tree order.
            panel.Children.Add(Title);
            foreach (LatexHelpSubItemView item in Children)
                item.AddToView(panel);
        }
        public override Point UpdatePosition(Visual panel)
        {
            // TransformToAncestor throws InvalidOperationException if Title is not a descendant of
            // panel, so AddToView must have placed it and layout must have happened first.
            var relativePosition = Title.TransformToAncestor(panel); //计算 Title 一坐标系转换.
            Position = relativePosition.Transform(new Point(0, 0));
            foreach (LatexHelpSubItemView view in Children)
                view.UpdatePosition(panel);
            return Position;
        }
        public override void DumpPosition(string strTitle)
        {
            base.DumpPosition(strTitle);
            foreach (LatexHelpSubItemView view in Children)
                view.DumpPosition("\t" + view.Data.Title);
        }
        public override double GetHeight()
        {
            // This sum starts from Title.Height, the explicitly set height, while IsOffsetInView
            // uses Title.ActualHeight.
            double nHeight = Title.Height;
            foreach (LatexHelpSubItemView view in Children)
                nHeight += view.GetHeight();
            return nHeight;
        }
        //getView
        public override LatexHelpBaseView GetView(long ID)
        {
            if (ID == Data.ID)
                return this;
            LatexHelpBaseView view = null;
            foreach (LatexHelpSubItemView item in this.Children)
            {
                view = item.GetView(ID);
                if (view != null)
                    return view;
            }
            return null;
        }
        //isOffsetInView
        public override LatexHelpBaseView IsOffsetInView(double offset)
        {
            // A main item claims only its title band: with Y=100 and a title ActualHeight of 30,
            // offsets 100 up to 130 return this item, and later offsets are tried against the
            // children.
            double nStart = Position.Y;
            double nEnd = nStart + Title.ActualHeight;
            if (offset >= nStart && offset < nEnd)
                return this;
            foreach (LatexHelpSubItemView item in this.Children)
            {
                // The child item itself is returned, not the view its own check produced.
                if (item.IsOffsetInView(offset) != null)
                    return item;
            }
            return null;
        }
    }

    public class LatexHelpGroupView : LatexHelpBaseView
    {
        public List<LatexHelpMainItemView> Children = new List<LatexHelpMainItemView>();
        /// <summary>
        /// These margins are formatted into the panel margin string in AddToView.
        /// </summary>
        public static readonly double MarginTop = 18;
        public static readonly double MarginBottom = 10;
        public LatexHelpGroupView()
        {
            // Main views are built from the shared singleton's item list and keep its order.
            List<Data.Formula.LatexHelpMainItem> itemList = Data.Formula.LatexHelpGroup.ShareInstance().getItems();
            LatexHelpMainItemView view = null;
            foreach (Data.Formula.LatexHelpMainItem item in itemList)
            {
                view = new LatexHelpMainItemView(item);
                Children.Add(view);
            }
        }
        public override void AddToView(StackPanel panel)
        {
            // With the constants shown, the string is "24, 18, 28, 10".
            string strMargin = string.Format("24, {0}, 28, {1}", MarginTop, MarginBottom);
            panel.Margin = ViewUtils.ToMargin(strMargin);
            foreach (LatexHelpMainItemView view in Children)
                view.AddToView(panel);
        }
        //Update
        public override Point UpdatePosition(Visual panel)
        {
            // The group's own Position is in screen coordinates, while every child measures
            // relative to panel.
            Position = panel.PointToScreen(new Point(0.0, 0.0)); //位置量纲统一化.
            foreach (LatexHelpMainItemView view in Children)
                view.UpdatePosition(panel);
            return Position;
        }
        public override void DumpPosition(string strTitle)
        {
            base.DumpPosition(strTitle);
            foreach (LatexHelpMainItemView view in Children)
                view.DumpPosition(view.Data.Title);
        }
        public override double GetHeight()
        {
            double nHeight = 0;
            foreach (LatexHelpMainItemView view in Children)
                nHeight += view.GetHeight();
            return nHeight;
        }
        //getView
        public override LatexHelpBaseView GetView(long ID)
        {
            // The search is depth-first and the first match wins, so a duplicated ID resolves to
            // the earliest view in tree order.
            LatexHelpBaseView view = null;
            foreach (LatexHelpMainItemView item in Children)
            {
                view = item.GetView(ID);
                if (view != null)
                    return view;
            }
            return null;
        }
        //isOffsetInView
        public override LatexHelpBaseView IsOffsetInView(double offset)
        {
            LatexHelpBaseView view = null;
            foreach (LatexHelpMainItemView item in Children)
            {
                view = item.IsOffsetInView(offset);
                if (view != null)
                    return view;
            }
            // This fallback maps offsets above the end of the first title, such as the top margin
            // area, to the first item. Children[0] throws ArgumentOutOfRangeException when the
            // group has no items.
            LatexHelpMainItemView first = Children[0];
            double nEnd = first.Position.Y + first.Title.ActualHeight;
            if (offset < nEnd)
                return first;
            return null;
        }
    }
}
