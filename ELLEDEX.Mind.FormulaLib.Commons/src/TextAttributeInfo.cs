/*
 * Font attributes (name, size, style) for a text range, following the BaseAttributeInfo contract.
 * Clone copies the instance, IsValid checks the range and values, and the two equality methods
 * compare either position plus content or content alone. CopyInfoContents copies the font values
 * onto an existing instance without touching its range.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    public class TextAttributeInfo : BaseAttributeInfo
    {
        /// <summary>
        /// 字体名
        /// </summary>
        public string FName { get; set; }

        /// <summary>
        /// 字体大小
        /// </summary>
        public double FSize { get; set; }

        /// <summary>
        /// 字体风格
        /// </summary>
        public CustomFontStyle FStyle { get; set; }

        public TextAttributeInfo()
        {
        }

        public TextAttributeInfo(Range range)
        {
            Range = range;
        }

        /// <summary>
        /// Uses size 14 and the default style when only a font name is given.
        /// </summary>
        public TextAttributeInfo(Range range, string fName)
            : this(range, fName, 14, default(CustomFontStyle))
        {
            Range = range;
        }

        public TextAttributeInfo(Range range, string fName, double fSize)
            : this(range, fName, fSize, default(CustomFontStyle))
        {
        }

        public TextAttributeInfo(Range range, string fName, double fSize, CustomFontStyle fStyle)
        {
            Range = range;

            FName = fName;
            FSize = fSize;
            FStyle = fStyle;
        }

        public override BaseAttributeInfo Clone()
        {
            var result = new TextAttributeInfo();
            result.Range = Range;

            result.FName = FName;
            result.FSize = FSize;
            result.FStyle = FStyle;

            return result;
        }

        public override bool IsValid()
        {
            if (Range.Location < 0 || Range.Length <= 0)
            {
                return false;
            }
            // Beyond a non-empty range starting at 0 or later, a run needs a named font, a
            // positive size and a non-negative style value.
            if (string.IsNullOrEmpty(FName) || FSize <= 0 || (int)FStyle < 0)
            {
                return false;
            }
            return true;
        }

        public bool Equals(TextAttributeInfo textAttributeInfo)
        {
            // The position must match first; the font values are compared after that.
            if (Range.Location != textAttributeInfo.Range.Location || Range.End != textAttributeInfo.Range.End)
            {
                return false;
            }

            return ContentEquals(textAttributeInfo);
        }

        public override bool ContentEquals(BaseAttributeInfo baseAttribute)
        {
            // The type must match exactly, so a derived type never compares equal here.
            if (baseAttribute.GetType() != typeof(TextAttributeInfo))
            {
                return false;
            }

            var textAttributeInfo = baseAttribute as TextAttributeInfo;
            return ContentEquals(textAttributeInfo);
        }

        private bool ContentEquals(TextAttributeInfo textAttributeInfo)
        {
            // Null and empty font names count as equal to each other.
            if (string.IsNullOrEmpty(FName))
            {
                if (!string.IsNullOrEmpty(textAttributeInfo.FName))
                {
                    return false;
                }
            }
            else
            {
                // string.Equals is an ordinal, case-sensitive comparison, so font names that
                // differ only in case are different.
                if (!FName.Equals(textAttributeInfo.FName))
                {
                    return false;
                }
            }

            // Sizes are compared exactly, so 12 and 12.0000001 differ.
            if (FSize != textAttributeInfo.FSize)
            {
                return false;
            }

            if (FStyle != textAttributeInfo.FStyle)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the font values are copied; this instance's Range stays as it was.
        /// </summary>
        public void CopyInfoContents(TextAttributeInfo textAttributeInfo)
        {
            FName = textAttributeInfo.FName.Clone() as string;
            FSize = textAttributeInfo.FSize;
            FStyle = textAttributeInfo.FStyle;
        }
    }
}
