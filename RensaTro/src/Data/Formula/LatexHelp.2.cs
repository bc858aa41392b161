/*
 * Builds the two-level help category tree from the latexHelpGroup plist resource and turns it into
 * WPF TreeViewItems. LatexHelpGroup loads once through ShareInstance, creating one
 * LatexHelpMainItem per array entry; each of those creates one LatexHelpSubItem per entry of its
 * Groups array. CreateView fills each item's itemView, so getTreeViewItem finds nothing until
 * CreateView has run. Lookups by a single numeric tag use IsMainID to decide between main items
 * and sub items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using PList;
using System.Windows;

namespace RensaTro.Data.Formula
{
    //主题对应的子类
    public class LatexHelpSubItem
    {
        public readonly long ID;//类型，唯一ID
        public readonly string Title;
        public readonly long Style = 1;//类型 1：简单的.2.复合的，默认.3：简单+复合。
        public TreeViewItem itemView;
        /// <summary>
        /// Each read passes the field's initializer value as the fallback argument: 0 for ID, null
        /// for Title and 1 for Style.
        /// </summary>
        public LatexHelpSubItem(PListDict dic)
        {
            ID = LatexHelpItem.ReadPListDict(dic, "SubType", ID);
            Title = LatexHelpItem.ReadPListDict(dic, "Title", Title);
            Style = LatexHelpItem.ReadPListDict(dic, "Style", Style);
        }

        public override string ToString()
        {
            return string.Format("SubType:{0},Title:{1}", ID, Title);
        }

        /// <summary>
        /// Tag holds the ID as a string, and the -20 left margin shifts sub rows left under their
        /// parent. The node is kept in itemView so LatexHelpGroup.getTreeViewItem can return it;
        /// calling this again replaces it.
        /// </summary>
        public TreeViewItem CreateView()
        {
            itemView = new TreeViewItem();
            itemView.Header = Title;
            itemView.Tag = ID.ToString();
            itemView.Margin = new Thickness(-20, 0, 0, 0);
            return itemView;
        }
    }

    //主类别对应的下级内容
    public class LatexHelpMainItem
    {
        /// <summary>
        /// IDs up to and including this value are treated as main categories by
        /// LatexHelpGroup.IsMainID.
        /// </summary>
        public static long MaxMainType = 49;
        public readonly long ID;           //类型，唯一ID
        public readonly string Title;
        public TreeViewItem itemView;
        public readonly List<LatexHelpSubItem> SubItems = new List<LatexHelpSubItem>();

        public LatexHelpMainItem(PListDict dic)
        {
            ID = LatexHelpItem.ReadPListDict(dic, "MainType", ID);
            Title = LatexHelpItem.ReadPListDict(dic, "Title", Title);

            // Groups is cast to an array and each element to a dictionary, so any other shape
            // throws InvalidCastException from the constructor.
            PListArray groups = (PListArray)dic["Groups"];
            for (int x = 0; x < groups.Count; x++)
            {
                LatexHelpSubItem item = new LatexHelpSubItem((PListDict)groups[x]);
                SubItems.Add(item);
            }
        }

        public override string ToString()
        {
            return string.Format("MainType:{0},Title:{1},Groups Count:{2}", ID, Title, SubItems.Count);
        }

        /// <summary>
        /// Console output: an optional banner, this item's ToString, then each sub item numbered
        /// from 0.
        /// </summary>
        public void Dump(string strTitle)
        {
            if (strTitle != null) Console.WriteLine("---------------{0}---------------", strTitle);
            Console.WriteLine("{0}", this);
            int n = 0;
            foreach (LatexHelpSubItem item in SubItems)
            {
                Console.WriteLine("\t{0}:{1}", n++, item);
            }
        }
        /// <summary>
        /// Returns the first sub item with the given ID, or null.
        /// </summary>
        public LatexHelpSubItem getItem(long SubType)
        {
            foreach (LatexHelpSubItem item in SubItems)
            {
                if (item.ID == SubType)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds this node and all child nodes, replacing itemView on this item and on each sub
        /// item.
        /// </summary>
        public TreeViewItem CreateView()
        {
            itemView = new TreeViewItem();
            itemView.Header = Title;
            itemView.Tag = ID.ToString();
            foreach (LatexHelpSubItem item in SubItems)
            {
                TreeViewItem viewItem1 = item.CreateView();
                itemView.Items.Add(viewItem1);
            }
            return itemView;
        }
    }
    //读取资源文件中的分组数据
    public class LatexHelpGroup
    {
        private static readonly object locker = new object();
        private static LatexHelpGroup uniqueInstance;
        protected List<LatexHelpMainItem> myHelpItems = new List<LatexHelpMainItem>();
        private LatexHelpGroup()
        {

        }
        /// <summary>
        /// Double-checked locking: the instance is created and loaded inside the lock on first use,
        /// and later calls return it without locking.
        /// </summary>
        public static LatexHelpGroup ShareInstance()
        {
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new LatexHelpGroup();
                        uniqueInstance.Load();
                    }
                    return uniqueInstance;
                }
            }

            return uniqueInstance;
        }
        /// <summary>
        /// The resource root is cast to an array and each element to a dictionary; no entry is
        /// skipped.
        /// </summary>
        protected bool Load()
        {
            PListArray root = (PListArray)LatexHelp.ReadPlistHelper("latexHelpGroup").Root;
            for (int x = 0; x < root.Count; x++)
            {
                LatexHelpMainItem item = new LatexHelpMainItem((PListDict)root[x]);
                myHelpItems.Add(item);
            }
            return true;
        }
        public List<LatexHelpMainItem> getItems()
        {
            return myHelpItems;
        }
        public LatexHelpMainItem getItem(long MainType)
        {
            foreach (LatexHelpMainItem item in myHelpItems)
            {
                if (item.ID == MainType)
                    return item;
            }
            return null;
        }

        public LatexHelpSubItem getSubItem(long MainType, long SubType)
        {
            LatexHelpMainItem itemTmp = this.getItem(MainType);
            if (itemTmp == null) return null;
            return itemTmp.getItem(SubType);
        }

        public void CreateView(TreeView view)
        {
            foreach (LatexHelpMainItem item in myHelpItems)
            {
                TreeViewItem viewItem = item.CreateView();
                if (viewItem != null)
                    view.Items.Add(viewItem);
            }
        }

        /// <summary>
        /// For example, 49 counts as a main tag and 50 as a sub item tag.
        /// </summary>
        public bool IsMainID(long nTag)
        {
            if (nTag <= LatexHelpMainItem.MaxMainType)
                return true;
            return false;
        }

        // 摘要:
        //     读取 item 的视图
        public TreeViewItem getTreeViewItem(long nType)
        {
            // A tag of 49 or less is looked up among main items; a larger tag is searched in each
            // main item's sub items, and the first match wins. Null comes back for an unknown tag
            // or when CreateView has not yet built that node.
            if (IsMainID(nType))
            {
                LatexHelpMainItem itemTmp = getItem(nType);
                if (itemTmp != null)
                {
                    return itemTmp.itemView;
                }
            }
            else
            {
                LatexHelpSubItem itemTmp = null;
                foreach (LatexHelpMainItem item in myHelpItems)
                {
                    itemTmp = item.getItem(nType);
                    if (itemTmp != null)
                    {
                        return itemTmp.itemView;
                    }
                }
            }
            return null;
        }
    }
}
