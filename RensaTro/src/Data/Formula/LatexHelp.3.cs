/*
 * Loads help entries for LaTeX commands from the embedded latexHelp plist and groups entries that
 * name each other as twins. LatexHelp.Load reads the array in order. Each entry is attached to the
 * first earlier top-level entry whose comma-separated Twin list holds its ID; otherwise it becomes
 * a top-level entry. LatexHelpItem merges its own LaTeX text and description with those of its
 * attached twins, joined by Sep. Lookups search top-level entries and, on request, their twins.
 */
using System.Collections.Generic;
using ELLEDEX.Infrastructure.Log;
using System.Reflection;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using PList;

namespace RensaTro.Data.Formula
{
    public partial class LatexHelpItem
    {
        /// <summary>
        /// Returns def when the key is absent. A value that is not a string throws on the cast.
        /// Callers pass a field's current value as def, so a missing key keeps the field's
        /// initializer value.
        /// </summary>
        public static string ReadPListDict(PListDict dic, string key, string def)
        {
            if (dic.ContainsKey(key))
            {
                PListString psValue = (PListString)dic[key];
                return psValue.Value;
            }

            return def;
        }
        public readonly string ID;
        public readonly string Latex;
        public readonly string ImagePath;

        public readonly string UnicdeChar;
        protected readonly string Des;

        public readonly long SubType;
        public readonly string SearchKey;
        public readonly string Twin;
        public static string Sep = "；";
        public readonly double Scale = -1;
        /// <summary>
        /// Field initializers run before the constructor body, so "-" stays when the plist has no
        /// "Math" key.
        /// </summary>
        public readonly string Math = "-";     //插入math环境

        public readonly double offsetV = 0.0;

        /// <summary>
        /// For example, getImagePathName("abc") gives the same pack URI ending in
        /// "FormulaHelp/abc_1.png".
        /// </summary>
        public static string ImagePathFormat = "pack://application:,,,/RensaTro;component/Resource/Img/FormulaHelp/{0}_1.png";

        /// <summary>
        /// Filled by LatexHelp.Load with the entries whose IDs appear in this entry's Twin list.
        /// </summary>
        public List<LatexHelpItem> TWINs = new List<LatexHelpItem>();


        public LatexHelpItem(PListDict dic)
        {
            ID = ReadPListDict(dic, "ID", this.ID);
            Latex = ReadPListDict(dic, "Latex", this.Latex);
            UnicdeChar = ReadPListDict(dic, "Unicode", this.UnicdeChar);
            Des = ReadPListDict(dic, "Des", this.Des);
            Math = ReadPListDict(dic, "Math", this.Math);
            SubType = ReadPListDict(dic, "SubType", this.SubType);
            SearchKey = ReadPListDict(dic, "SearchKey", this.SearchKey);
            Twin = ReadPListDict(dic, "Twin", this.Twin);
            Scale = ReadPListDict(dic, "Scale", this.Scale);
            offsetV = ReadPListDict(dic, "offsetV", this.offsetV);
        }

        /// <summary>
        /// Compares each comma-separated part exactly, with no trimming. For example, Twin "12,15"
        /// matches "15" but not "1", and "a, b" does not match "b".
        /// </summary>
        public bool IsTwin(string ID)
        {
            if (string.IsNullOrEmpty(Twin))
            {
                return false;
            }

            var twins = Twin.Split(',');
            foreach (var twin in twins)
            {
                if (twin.Equals(ID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts with this entry's Latex and appends each twin's Latex that is not already a
        /// substring. For example, "\alpha" with a twin "\beta" gives "\alpha；\beta". When
        /// twinEmptyLatex is true, an empty own value or an empty twin value makes the result null.
        /// With no twins, an empty own value is returned unchanged.
        /// </summary>
        public string getLatex(bool twinEmptyLatex = false)
        {
            string strLatex = Latex;
            if (string.IsNullOrEmpty(strLatex))
            {
                if (twinEmptyLatex)
                {
                    return null;
                }
            }

            foreach (LatexHelpItem item in TWINs)
            {
                if (string.IsNullOrEmpty(strLatex))
                {
                    strLatex = "";
                }

                if (string.IsNullOrEmpty(item.Latex))
                {
                    if (twinEmptyLatex)
                    {
                        return null;
                    }
                    continue;
                }

                if (!strLatex.Contains(item.Latex))
                {
                    if (strLatex.Length > 0)
                    {
                        strLatex += Sep;
                    }
                    strLatex += item.Latex;
                }
            }

            return strLatex;
        }

        /// <summary>
        /// Searches only the attached twins, never this entry itself. Returns the first match or
        /// null.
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
        /// nType 2 returns this entry's own description only. Any other value appends each twin
        /// description not already contained, with Sep placed before every appended part, even when
        /// the text so far is empty. For example, "A" with a twin "B" gives "A；B".
        /// </summary>
        public string getDes(int nType = 1)
        {
            string strDes = Des;
            if (nType == 2)
            {
                return strDes;
            }

            foreach (LatexHelpItem item in TWINs)
            {
                if (string.IsNullOrEmpty(strDes))
                {
                    strDes = "";
                }

                if (string.IsNullOrEmpty(item.Des))
                {
                    continue;
                }

                if (!strDes.Contains(item.Des))
                {
                    strDes += Sep;
                    strDes += item.Des;
                }
            }
            return strDes;
        }

        public static string getImagePathName(string imageName)
        {
            return string.Format(ImagePathFormat, imageName);
        }

        public override string ToString()
        {
            return string.Format("ID:{0},SubType:{1},Des:{2}", ID, SubType, Des);
        }
    }

    class LatexHelp
    {
        /// <summary>
        /// Holds top-level entries only. Attached twins are reachable only through each entry's
        /// TWINs.
        /// </summary>
        protected readonly List<LatexHelpItem> myHelpItems = new List<LatexHelpItem>();
        private static readonly object locker = new object();

        private static LatexHelp uniqueInstance;


        private LatexHelp()
        {
        }

        /// <summary>
        /// Double-checked lock: Load runs once, inside the lock, on the first call.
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
        /// The twin search covers only entries already added as top-level. So if A, whose Twin is
        /// "B", comes before B, then B is attached to A. If B comes first, both stay top-level.
        /// Attached entries never receive twins of their own.
        /// </summary>
        protected bool Load()
        {
            PListArray mPlistArray = (PListArray)ReadPlistHelper("latexHelp").Root;
            LatexHelpItem subItem = null;
            LatexHelpItem mainItem = null;
            for (int i = 0; i < mPlistArray.Count; ++i)
            {
                subItem = new LatexHelpItem((PListDict)mPlistArray[i]);
                mainItem = getTwinItem(subItem.ID);
                if (mainItem == null)
                {
                    myHelpItems.Add(subItem);
                }
                else
                {
                    mainItem.TWINs.Add(subItem);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the resource name "RensaTro.Resource.Formula.{name}.plist". Load exceptions are
        /// logged and null is returned, while callers read .Root from the result directly.
        /// </summary>
        public static PListRoot ReadPlistHelper(string resourceName)
        {
            PListRoot mPlistRoot = null;
            var path = string.Format("RensaTro.Resource.Formula.{0}.plist", resourceName);
            Stream plistStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path);

            try
            {
                mPlistRoot = PListRoot.Load(plistStream);
            }
            catch (System.Exception exception)
            {
                Logger.LogException(string.Format("LetexHelpItem.readPlistHelper({0})", path), exception);
            }
            return mPlistRoot;
        }

        /// <summary>
        /// Returns a new list of the top-level entries whose SubType matches. Twins are not
        /// checked.
        /// </summary>
        public List<LatexHelpItem> getItems(long SubType)
        {
            var list = new List<LatexHelpItem>();

            foreach (LatexHelpItem item in myHelpItems)
            {
                if (item.SubType == SubType)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// For each top-level entry in order, checks its own ID and then, if bTWIN is set, its
        /// twins, before moving to the next entry.
        /// </summary>
        public LatexHelpItem getItem(string ID, bool bTWIN = false)
        {
            foreach (LatexHelpItem item in myHelpItems)
            {
                if (item.ID == ID)
                {
                    return item;
                }
                if (bTWIN)
                {
                    var item2 = item.getTwinID(ID);
                    if (item2 != null)
                    {
                        return item2;
                    }
                }
            }

            return null;
        }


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
