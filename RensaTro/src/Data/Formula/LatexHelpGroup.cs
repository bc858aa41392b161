/*
 * Builds the two-level help category tree from the latexHelpGroup plist. Each main item, keyed by
 * MainType, holds sub items, keyed by SubType, read from its "Groups" array. Each item can create
 * a WPF TreeViewItem whose Tag is its ID as text. LatexHelpGroup is a lazily loaded singleton.
 * getTreeViewItem returns null until CreateView has stored the views. IDs up to MaxMainType are
 * treated as main types, and larger ones as sub types.
 */
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using System.Windows;
using ELLEDEX.Infrastructure.Log;
using PList;

namespace RensaTro.Data.Formula
{
    public class LatexHelpSubItem
    {
        public readonly long ID;
        public readonly string Title;

        /// <summary>
        /// Stays 1 when the plist entry has no "Style" key.
        /// </summary>
        public readonly long Style = 1;
        /// <summary>
        /// Set by CreateView and replaced with a new view on each call.
        /// </summary>
        public TreeViewItem itemView = null;

        public LatexHelpSubItem(PListDict dic)
        {
            // The sub item's ID comes from its "SubType" key.
            ID = LatexHelpItem.ReadPListDict(dic, "SubType", this.ID);
            Title = LatexHelpItem.ReadPListDict(dic, "Title", this.Title);
            Style = LatexHelpItem.ReadPListDict(dic, "Style", this.Style);
        }

        public override string ToString()
        {
            return string.Format("SubType:{0},Title:{1}", ID, Title);
        }

        public TreeViewItem CreateView()
        {
            itemView = new TreeViewItem();
            itemView.Header = Title;
            itemView.Tag = this.ID.ToString();
            itemView.Margin = new Thickness(-20, 0, 0, 0);
            return itemView;
        }
    }

    public class LatexHelpMainItem
    {
        public readonly long ID;
        public readonly string Title;

        public readonly List<LatexHelpSubItem> SubItems = new List<LatexHelpSubItem>();

        public TreeViewItem itemView = null;

        /// <summary>
        /// Threshold used by IsMainID to tell main-type IDs from sub-type IDs.
        /// </summary>
        public static long MaxMainType = 49;

        public LatexHelpMainItem(PListDict dic)
        {
            ID = LatexHelpItem.ReadPListDict(dic, "MainType", this.ID);
            Title = LatexHelpItem.ReadPListDict(dic, "Title", this.Title);

            // A "Groups" value that is not an array throws on the cast.
            PListArray mPlistSubArray = (PListArray)dic["Groups"];
            for (int j = 0; j < mPlistSubArray.Count; ++j)
            {
                LatexHelpSubItem subItem = new LatexHelpSubItem((PListDict)mPlistSubArray[j]);
                SubItems.Add(subItem);
            }
        }

        public override string ToString()
        {
            return string.Format("MainType:{0},Title:{1},Groups Count:{2}", ID, Title, SubItems.Count);
        }

        /// <summary>
        /// Writes this item and its numbered sub items to the console, with an optional title
        /// banner first.
        /// </summary>
        public void Dump(string strTitle)
        {
            if (strTitle != null)
            {
                Console.WriteLine("---------------{0}---------------", strTitle);
            }

            Console.WriteLine("{0}", this);
            int i = 0;
            foreach (LatexHelpSubItem item in SubItems)
            {
                Console.WriteLine("\t{0}:{1}", i++, item);
            }
        }

        public LatexHelpSubItem getItem(long SubType)
        {
            foreach (LatexHelpSubItem item in SubItems)
            {
                if (item.ID == SubType)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the subtree and stores the new views on this item and its sub items, for
        /// getTreeViewItem to use later.
        /// </summary>
        public TreeViewItem CreateView()
        {
            itemView = new TreeViewItem();
            itemView.Header = Title;
            itemView.Tag = this.ID.ToString();
            foreach (LatexHelpSubItem item in SubItems)
            {
                TreeViewItem subView = item.CreateView();
                itemView.Items.Add(subView);
            }
            return itemView;
        }

    }


    public class LatexHelpGroup
    {
        protected readonly List<LatexHelpMainItem> myHelpItems = new List<LatexHelpMainItem>();

        private static readonly object locker = new object();

        private static LatexHelpGroup uniqueInstance;


        private LatexHelpGroup()
        {
        }

        /// <summary>
        /// Double-checked lock: Load runs once, inside the lock, on the first call.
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

        protected bool Load()
        {
            var mPlistArray = (PListArray)LatexHelp.ReadPlistHelper("latexHelpGroup").Root;
            for (int i = 0; i < mPlistArray.Count; ++i)
            {
                LatexHelpMainItem mainItem = new LatexHelpMainItem((PListDict)mPlistArray[i]);
                myHelpItems.Add(mainItem);
            }

            return true;
        }

        /// <summary>
        /// Returns the internal list itself, so changes a caller makes affect the shared instance.
        /// </summary>
        public List<LatexHelpMainItem> getItems()
        {
            return myHelpItems;
        }

        public LatexHelpMainItem getItem(long MainType)
        {
            foreach (LatexHelpMainItem item in myHelpItems)
            {
                if (item.ID == MainType)
                {
                    return item;
                }
            }

            return null;
        }

        public LatexHelpSubItem getSubItem(long MainType, long SubType)
        {
            LatexHelpMainItem mainItem = getItem(MainType);
            if (mainItem == null)
            {
                return null;
            }
            LatexHelpSubItem subItem = mainItem.getItem(SubType);

            return subItem;
        }

        public void CreateView(TreeView view)
        {
            foreach (LatexHelpMainItem item in myHelpItems)
            {
                TreeViewItem mainView = item.CreateView();
                if (mainView != null)
                {
                    view.Items.Add(mainView);
                }
            }
        }

        /// <summary>
        /// For example, 49 counts as a main ID and 50 does not. Zero and negative values also count
        /// as main IDs.
        /// </summary>
        public bool IsMainID(long nTag)
        {
            if (nTag <= LatexHelpMainItem.MaxMainType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A main ID is looked up directly. A sub ID is looked up in each main item in turn,
        /// returning the first match. The result is null when no item matches or CreateView has not
        /// run yet.
        /// </summary>
        public TreeViewItem getTreeViewItem(long nType)
        {
            if (IsMainID(nType))
            {
                LatexHelpMainItem mainItem = getItem(nType);
                if (mainItem != null)
                {
                    return mainItem.itemView;
                }
            }
            else
            {
                LatexHelpSubItem subItem = null;
                foreach (LatexHelpMainItem item in myHelpItems)
                {
                    subItem = item.getItem(nType);
                    if (subItem != null)
                    {
                        return subItem.itemView;
                    }
                }
            }

            return null;
        }
    }
}
