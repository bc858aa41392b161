/*
 * Loads the formula help entries from the latexHelp plist resource and groups entries that name
 * each other as twins. LatexHelp.ShareInstance loads once. Load keeps an entry at top level unless
 * an earlier kept entry lists its ID in Twin; in that case it attaches the entry to that holder's
 * TWINs instead. getLatex and getDes merge a top-level entry's text with its twins' text,
 * separated by Sep. Lookups by SubType see only top-level entries, while getItem can also search
 * twins.
 */
using PList;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.Data.Formula
{
    //对plist中每公式数据的描述
    public partial class LatexHelpItem
    {
        public readonly string ID;//唯一ID
        public readonly string Latex;
        public readonly string ImagePath;
        public readonly string UnicdeChar;//预览的unicde字符
        protected readonly string Des;//描述
        public readonly long SubType;//种类
        public readonly string SearchKey;//搜索关键字
        public readonly double Scale = -1;//缩放，不赋值，默认-1
        public readonly string Math = "-";
        /// <summary>
        /// Comma-separated list of IDs, each matched exactly by IsTwin without trimming.
        /// </summary>
        public readonly string Twin;//孪生ID
        public readonly double offsetV;

        /// <summary>
        /// Returns def when the key is absent; a present value that is not a PListString makes
        /// .Value throw a NullReferenceException.
        /// </summary>
        public static string ReadPListDict(PListDict dic, string key, string def)
        {
            if (dic.ContainsKey(key))
            {
                return (dic[key] as PListString).Value;
            }
            return def;
        }

        /// <summary>
        /// Filled by LatexHelp.Load, in resource order, with entries whose ID appears in this
        /// item's Twin list.
        /// </summary>
        public List<LatexHelpItem> TWINs = new List<LatexHelpItem>();//关联

        /// <summary>
        /// Each read passes the field's initializer as the fallback, so for example a missing Math
        /// key keeps "-".
        /// </summary>
        public LatexHelpItem(PListDict dic)
        {
            ID = ReadPListDict(dic, "ID", ID);
            Latex = ReadPListDict(dic, "Latex", Latex);
            UnicdeChar = ReadPListDict(dic, "Unicode", UnicdeChar);
            Des = ReadPListDict(dic, "Des", Des);
            Math = ReadPListDict(dic, "Math", Math);
            SubType = ReadPListDict(dic, "SubType", SubType);
            SearchKey = ReadPListDict(dic, "SearchKey", SearchKey);
            Twin = ReadPListDict(dic, "Twin", Twin);
            Scale = ReadPListDict(dic, "Scale", Scale);
            offsetV = ReadPListDict(dic, "offsetV", offsetV);
        }

        /// <summary>
        /// With Twin "a,b", the ID "b" matches but " b" does not.
        /// </summary>
        public bool IsTwin(string ID)
        {
            if (string.IsNullOrEmpty(Twin)) return false;
            string[] twinIds = Twin.Split(',');
            foreach (string twinId in twinIds)
            {
                if (twinId.Equals(ID))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Joins this item's Latex with each twin's Latex using Sep, skipping a twin whose Latex
        /// already occurs in the result. Own "\alpha" with twins "\beta" and "\alpha" gives
        /// "\alpha；\beta". With twinEmptyLatex true, an empty own or twin Latex returns null.
        /// Otherwise empty twins are skipped, and an item with no twins returns its own Latex even
        /// when that is null.
        /// </summary>
        public string getLatex(bool twinEmptyLatex = false)
        {
            string result = Latex;
            if (string.IsNullOrEmpty(result))
            {
                if (twinEmptyLatex)
                    return null; //这个null和空字符串不同。
            }

            foreach (LatexHelpItem item in TWINs)
            {
                if (string.IsNullOrEmpty(result))
                    result = "";
                if (string.IsNullOrEmpty(item.Latex))
                {
                    if (twinEmptyLatex)
                        return null; //这个null和空字符串不同。
                    else
                        continue;
                }
                // This is a substring test, so a twin "x" is dropped when the result already
                // contains "x^2".
                if (!result.Contains(item.Latex))
                {
                    if (result.Length > 0)
                        result += Sep;
                    result += item.Latex;
                }
            }
            return result;
        }
        /// <summary>
        /// Searches only this item's twins, not the item itself.
        /// </summary>
        public LatexHelpItem getTwinID(string ID)
        {
            foreach (LatexHelpItem item in TWINs)
            {
                if (item.ID == ID)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// nType 2 returns only this item's Des. Any other value appends distinct, non-empty twin
        /// descriptions with Sep, using the same substring test as getLatex.
        /// </summary>
        public string getDes(int nType = 1)
        {
            string result = Des;
            if (nType == 2)
                return result;
            foreach (LatexHelpItem item in TWINs)
            {
                if (string.IsNullOrEmpty(result))
                    result = "";
                if (!string.IsNullOrEmpty(item.Des) && !result.Contains(item.Des))
                {
                    if (result.Length > 0)
                        result += Sep;
                    result += item.Des;
                }
            }
            return result;
        }
        /// <summary>
        /// Full-width semicolon that joins merged Latex and Des texts.
        /// </summary>
        public static string Sep = "；";
        /// <summary>
        /// Pack URI into the RensaTro assembly; the name "abc" gives ".../FormulaHelp/abc_1.png".
        /// </summary>
        public static string ImagePathFormat = "pack://application:,,,/RensaTro;component/Resource/Img/FormulaHelp/{0}_1.png";

        public static string getImagePathName(string imageName)
        {
            return string.Format(ImagePathFormat, imageName); // 内部地址
        }
        public override string ToString()
        {
            return string.Format("ID:{0},SubType:{1},Des:{2}", ID, SubType, Des);
        }
    }
    class LatexHelp
    {
        protected List<LatexHelpItem> myHelpItems = new List<LatexHelpItem>();
        private static readonly object locker = new object();
        private static LatexHelp uniqueInstance;

        private LatexHelp()
        {

        }
        /// <summary>
        /// Double-checked locking; Load runs once inside the lock on first use.
        /// </summary>
        public static LatexHelp ShareInstance()
        {
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new LatexHelp();
                        uniqueInstance.Load();
                    }
                    return uniqueInstance;
                }
            }

            return uniqueInstance;
        }
        /// <summary>
        /// Order matters: an entry becomes a twin only if its holder was kept earlier, so a twin
        /// listed before its holder stays top-level. Attached twins are not in myHelpItems, so they
        /// never act as holders themselves.
        /// </summary>
        protected bool Load()
        {
            PListArray root = (PListArray)ReadPlistHelper("latexHelp").Root;
            LatexHelpItem item = null, twinItem = null;
            for (int x = 0; x < root.Count; x++)
            {
                item = new LatexHelpItem((PListDict)root[x]);
                twinItem = getTwinItem(item.ID);
                if (twinItem == null)
                {
                    myHelpItems.Add(item);
                }
                else
                {
                    twinItem.TWINs.Add(item);
                }
            }
            return true;
        }

        /// <summary>
        /// For example, "latexHelp" reads the resource RensaTro.Resource.Formula.latexHelp.plist. A
        /// load failure is logged and null is returned.
        /// </summary>
        public static PListRoot ReadPlistHelper(string resourceName)
        {
            PListRoot root = null;
            string LatexListPath = "RensaTro.Resource.Formula." + resourceName + ".plist";
            System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(LatexListPath);

            try
            {
                root = PList.PListRoot.Load(stream);
            }
            catch (Exception ex)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException($"LetexHelpItem.readPlistHelper({LatexListPath})", ex);
            }
            return root;
        }
        /// <summary>
        /// Only top-level entries are returned, in resource order; the twins attached to them are
        /// not included.
        /// </summary>
        public List<LatexHelpItem> getItems(long SubType)
        {
            List<LatexHelpItem> items = new List<LatexHelpItem>();
            foreach (LatexHelpItem item in myHelpItems)
            {
                if (item.SubType == SubType)
                    items.Add(item);
            }
            return items;
        }
        /// <summary>
        /// With bTWIN, each top-level item is compared before its own twins, moving item by item
        /// through the list.
        /// </summary>
        public LatexHelpItem getItem(string ID, bool bTWIN = false)
        {
            LatexHelpItem result = null;
            foreach (LatexHelpItem item in myHelpItems)
            {
                if (item.ID == ID)
                    return item;
                if (bTWIN)
                {
                    result = item.getTwinID(ID);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first top-level entry whose Twin list names ID, or null.
        /// </summary>
        public LatexHelpItem getTwinItem(string ID)
        {
            foreach (LatexHelpItem item in myHelpItems)
            {
                if (item.IsTwin(ID))
                {
                    return item;
                }
            }
            return null;
        }
    }
}
