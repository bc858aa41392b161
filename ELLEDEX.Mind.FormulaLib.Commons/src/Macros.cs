/*
 * Holds the font and cell size limits and a fixed ladder of preset font sizes. It steps a font
 * size one rung up or down that ladder and leaves it unchanged when no rung lies in that
 * direction.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    public class Macros
    {
        public static int MinFontSize = 8;

        public static int MaxFontSize = 96;

        public static int MinCellSize = 5;

        public static int MaxCellSize = 500;

        /// <summary>
        /// Static initializers run in textual order, so MinFontSize and MaxFontSize are read as 8
        /// and 96 here; later changes to those fields do not alter this list. The list must stay
        /// ascending for GetBiggerFontSize to find the nearest larger rung.
        /// </summary>
        public static List<int> FontSizes { get; } = new List<int> { MinFontSize, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72, MaxFontSize };



        /// <summary>
        /// Any change type other than Bigger takes the smaller path.
        /// </summary>
        public static double GetChangedFontSize(double sourceFontSize, FontSizeChangedType changedType)
        {
            double changedSize = sourceFontSize;

            if (changedType == FontSizeChangedType.Bigger)
            {
                changedSize = GetBiggerFontSize(changedSize);
            }
            else
            {
                changedSize = GetSmallerFontSize(changedSize);
            }

            return changedSize;
        }

        private static double GetBiggerFontSize(double sourceFontSize)
        {
            // Example: 13 gives 14 and 15 gives 16. At 96 nothing is larger, so FirstOrDefault
            // yields 0 and the check below returns 96 unchanged.
            double biggerFontSize = FontSizes.FirstOrDefault(p => p > sourceFontSize);
            if (biggerFontSize <= 0)
            {
                biggerFontSize = sourceFontSize;
            }

            return biggerFontSize;
        }

        private static double GetSmallerFontSize(double sourceFontSize)
        {
            // Sorting descending makes the first match the nearest smaller rung: 13 gives 12,
            // while 8 finds nothing and stays 8.
            double smallerFontSize = FontSizes.OrderByDescending(p => p).ToList().FirstOrDefault(p => p < sourceFontSize);
            if (smallerFontSize <= 0)
            {
                smallerFontSize = sourceFontSize;
            }

            return smallerFontSize;
        }
    }
}
