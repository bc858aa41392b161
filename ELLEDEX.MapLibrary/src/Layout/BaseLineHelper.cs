/*
 * Holds a process-wide catalogue of line kinds and the lookup tables for line kind, thickness and
 * arrow caps. ShareInstance lazily builds the single instance under a lock. Its constructor fills
 * LineList with one BaseLineInfo per line kind, and fills a separate compact index table; the
 * lookup methods only read these afterwards. The thickness and cap methods are fixed switch tables
 * that use no instance state. Unknown inputs fall back to default values rather than throwing.
 */
using ELLEDEX.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// Immutable description of one line kind: its number in the catalogue, its enum value, whether
    /// it is a centred variant, and a display string.
    /// </summary>
    public class BaseLineInfo
    {
        public readonly int index;
        public readonly MMLineType lineType;
        public readonly bool isCenter;
        public readonly string strDes;

        public BaseLineInfo(int index, MMLineType lineType, bool isCenter, string strDes)
        {
            this.index = index;
            this.lineType = lineType;
            this.isCenter = isCenter;
            this.strDes = strDes;
        }
    }

    public class BaseLineHelper
    {
        /// <summary>
        /// Lazily created single instance; see ShareInstance.
        /// </summary>
        private static BaseLineHelper uniqueInstance;
        private static readonly object locker = new object();


        protected List<BaseLineInfo> LineList = new List<BaseLineInfo>(); // 线条描述信息
        protected Dictionary<int, MMLineType> lineTypeIndexDic = new Dictionary<int, MMLineType>(); // 线条类型列表

        private BaseLineHelper()
        {
            // NULL is added with index -1 without advancing the counter, so Normal gets 0 and the
            // rest follow in order up to PathGeometry_line at 9. Because NULL sits at list
            // position 0, each entry's list position is its index plus one.
            int index = 0;

            LineList.Add(new BaseLineInfo(index - 1, MMLineType.NULL, false, "MMLineType.NULL"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.Normal, false, "MMLineType.Normal"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.Normal_Center, true, "MMLineType.Normal_Center"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.Poly, false, "MMLineType.Poly"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.Curve, false, "MMLineType.Curve"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.Curve_Center, true, "MMLineType.Curve_Center"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.Round, false, "MMLineType.Round"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.Round_Center, true, "MMLineType.Round_Center"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.Fold, false, "MMLineType.Fold"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.FoldNow, false, "MMLineType.Fold"));
            LineList.Add(new BaseLineInfo(index++, MMLineType.PathGeometry_line, false, "MMLineType.PathGeometry_line"));

            // A second, compact numbering of the six non-centred kinds, used by LineIndexByType
            // and LineTypeByIndex. Its keys run 0 to 5 with no gaps, and LineTypeByIndex relies on
            // that when it bounds-checks against Count.
            lineTypeIndexDic.Add(0, MMLineType.Normal);
            lineTypeIndexDic.Add(1, MMLineType.Poly);
            lineTypeIndexDic.Add(2, MMLineType.Curve);
            lineTypeIndexDic.Add(3, MMLineType.Round);
            lineTypeIndexDic.Add(4, MMLineType.Fold);
            lineTypeIndexDic.Add(5, MMLineType.PathGeometry_line);
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller that changes it alters what
        /// every other lookup on the shared instance sees.
        /// </summary>
        public Dictionary<int, MMLineType> getLineIndexDic()
        {
            return lineTypeIndexDic;
        }

        public int LineIndexByType(MMLineType lineType)
        {
            // Scans for the first key whose value matches. When none does, FirstOrDefault yields a
            // default pair whose Key is 0, so an unlisted kind such as Curve_Center reports 0, the
            // same as Normal.
            return lineTypeIndexDic.FirstOrDefault(p => p.Value == lineType).Key;
        }

        public MMLineType LineTypeByIndex(int index)
        {
            MMLineType lineType = MMLineType.Normal;
            // This check works only because the keys are contiguous from 0; any index outside
            // 0..5, for example 6 or -1, falls back to Normal.
            if (index >= 0 && index < lineTypeIndexDic.Count)
            {
                lineType = lineTypeIndexDic[index];
            }
            return lineType;
        }

        /// <summary>
        /// Linear search in catalogue order that returns the first entry with this kind, or null
        /// when the kind is absent. IsCenter, LineTypeString and LineTypeIndex all build on it, and
        /// each supplies its own fallback.
        /// </summary>
        public BaseLineInfo getItem(MMLineType lineType)
        {
            foreach (BaseLineInfo info in LineList)
            {
                if (info.lineType == lineType)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both passed the first check from building two
        /// instances.
        /// </summary>
        public static BaseLineHelper ShareInstance()
        {
            if (uniqueInstance == null)
            {
                lock (locker)
                {
                    if (uniqueInstance == null)
                    {
                        uniqueInstance = new BaseLineHelper();
                    }
                }
            }
            return uniqueInstance;
        }

        public bool IsCenter(MMLineType lineType)
        {
            BaseLineInfo info = getItem(lineType);
            if (info == null) { return false; }
            return info.isCenter;
        }

        public String LineTypeString(MMLineType lineType)
        {
            BaseLineInfo info = getItem(lineType);
            if (info == null)
            {
                return "错误: 线条类型不存在。";
            }
            return info.strDes;
        }

        /// <summary>
        /// Indexes by list position, not by the stored index. Position 0 holds NULL, so LineType(0)
        /// returns NULL and LineType(1) returns Normal; positions out of range return Normal.
        /// </summary>
        public MMLineType LineType(int index)
        {
            if (index < 0 || index >= LineList.Count)
            {
                return MMLineType.Normal;
            }
            return LineList[index].lineType;
        }

        /// <summary>
        /// Returns the stored index, so Normal gives 0 and NULL gives -1. A kind missing from the
        /// catalogue also gives 0.
        /// </summary>
        public int LineTypeIndex(MMLineType lineType)
        {
            BaseLineInfo info = getItem(lineType);
            if (info == null)
            {
                return 0;
            }
            return info.index;
        }

        /// <summary>
        /// Maps 0..7 to the eight thickness steps in ascending order; any other index returns
        /// MMLineThickness.NULL.
        /// </summary>
        public MMLineThickness LineThickness(int index)
        {
            switch (index)
            {
                case 0: return MMLineThickness.t025;
                case 1: return MMLineThickness.t050;
                case 2: return MMLineThickness.t075;
                case 3: return MMLineThickness.t100;
                case 4: return MMLineThickness.t150;
                case 5: return MMLineThickness.t200;
                case 6: return MMLineThickness.t300;
                case 7: return MMLineThickness.t400;
                default: return MMLineThickness.NULL;
            }
        }
        /// <summary>
        /// Inverse of LineThickness for the eight steps. Anything else, including NULL, maps to 2
        /// (t075), so LineThickness(8) passed back in here yields 2 rather than 8.
        /// </summary>
        public int LineThicknessIndex(MMLineThickness lineThickness)
        {
            switch (lineThickness)
            {
                case MMLineThickness.t025: return 0;
                case MMLineThickness.t050: return 1;
                case MMLineThickness.t075: return 2;
                case MMLineThickness.t100: return 3;
                case MMLineThickness.t150: return 4;
                case MMLineThickness.t200: return 5;
                case MMLineThickness.t300: return 6;
                case MMLineThickness.t400: return 7;
                default: return 2;
            }
        }
        /// <summary>
        /// Builds a new two-element array on each call, so callers may change it. Index 1 puts a
        /// solid arrow only in slot 1, 2 only in slot 0, and 3 in both; 0 or any other value leaves
        /// both without arrows.
        /// </summary>
        public LineCapType[] GetLineCapType(int index)
        {
            var res = new LineCapType[2];
            switch (index)
            {
                case 0:
                    res[0] = LineCapType.NoArrow;
                    res[1] = LineCapType.NoArrow;
                    break;
                case 1:
                    res[0] = LineCapType.NoArrow;
                    res[1] = LineCapType.SolidArrow;
                    break;
                case 2:
                    res[0] = LineCapType.SolidArrow;
                    res[1] = LineCapType.NoArrow;
                    break;
                case 3:
                    res[0] = LineCapType.SolidArrow;
                    res[1] = LineCapType.SolidArrow;
                    break;
                default:
                    res[0] = LineCapType.NoArrow;
                    res[1] = LineCapType.NoArrow;
                    break;
            }
            return res;
        }
        /// <summary>
        /// Converts a thickness step to a numeric width, from 1.0 for t025 up to 8.0 for t400.
        /// Unknown values give 2.0, the same width as t100.
        /// </summary>
        public double GetLineThicknessIndexValue(MMLineThickness lineThickness)
        {
            switch (lineThickness)
            {
                case MMLineThickness.t025: return 1.0;
                case MMLineThickness.t050: return 1.25;
                case MMLineThickness.t075: return 1.5;
                case MMLineThickness.t100: return 2.0;
                case MMLineThickness.t150: return 3.0;
                case MMLineThickness.t200: return 4.0;
                case MMLineThickness.t300: return 6.0;
                case MMLineThickness.t400: return 8.0;
                default: return 2.0;
            }
        }
    }
}
