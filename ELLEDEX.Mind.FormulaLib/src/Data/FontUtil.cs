/*
 * Static font helpers for the formula editor. The static constructor fills default_typefaces with
 * the glyph typefaces of DefaultFontFamily and loads a math font from the editor assembly. It
 * throws if either step yields nothing, so a failure shows up on the first use of the class.
 * CreateTypeface turns a family name and a style index into a Typeface. The TypeFaceEquals
 * overloads compare typefaces by family source and by the text of stretch, weight and style.
 */
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Data
{

    /// <summary>
    /// FontUtil is the tool to serve character measuring.
    /// 
    /// NOTE: Parameter measuring is based on em, not point.
    /// It will be convenient for transform the reference to point value.
    /// 
    /// </summary>
    public class FontUtil
    {
        /// <summary>
        /// Relative folder inside the ELLEDEX.Mind.Editor assembly that CreateFont reads bundled
        /// fonts from. It must keep its trailing slash because the file name is appended directly.
        /// </summary>
        private const string DATA_FOLDER_PATH = "Data/";

        /// <summary>
        /// InitData reads these defaults; changing DefaultFontFamily later does not refresh
        /// default_typefaces unless InitData runs again.
        /// </summary>
        public static double DefaultFontSize = 14;
        public static FontFamily DefaultFontFamily = new FontFamily("SimSun");
        public static double DefaultLineGap = 6;
        /// <summary>
        /// Default Font family: using the first displayed font family
        /// </summary>
        public static List<GlyphTypeface> default_typefaces;
        /// <summary>
        /// The glyph typeface of the bundled MathGeneral.ttf, which is non-null once InitData
        /// succeeds.
        /// </summary>
        public static GlyphTypeface final_typeface;

        static FontUtil()
        {
            InitData();
        }

        /// <summary>
        /// Copies only stretch, weight and style; the family is not carried over.
        /// </summary>
        public static FamilyTypeface GetFamilyTypeface(Typeface typeface)
        {
            return new FamilyTypeface()
            {
                Stretch = typeface.Stretch,
                Weight = typeface.Weight,
                Style = typeface.Style,
            };
        }

        /// <summary>
        /// Returns null for an empty name, when no face matches, or when loading the family throws
        /// an exception.
        /// </summary>
        public static Typeface CreateTypeface(string fontName,int fontStyleIndex)
        {
            if (string.IsNullOrEmpty(fontName))
            {
                return null;
            }
            try
            {
                FontFamily fontFamily = new FontFamily(fontName);
                FamilyTypefaceCollection typefaceCollection = fontFamily.FamilyTypefaces;
                //0 Normal 1 Italic 2 Bold 3 Italic+Bold (X1W1)
                if (fontStyleIndex >= typefaceCollection.Count)
                    fontStyleIndex = 0;
                // Indexes 0-3, and negative ones, go through the style switch; a negative index
                // falls to the default case and asks for Normal style and weight. Larger indexes
                // pick the face at that position. An index at or beyond the face count has already
                // been reset to 0, so a family with two faces turns index 3 into Normal.
                if (fontStyleIndex < 4)
                { //(Normal / Oblique).(Normal / Bold)
                    FontStyle fontStyle = FontStyles.Normal;
                    FontWeight fontWeight = FontWeights.Normal;
                    // Faces are compared against FontStyles.Oblique. A face whose style is Italic
                    // is also accepted as a match here.
                    switch (fontStyleIndex)
                    {
                        case 1:
                            fontStyle = FontStyles.Oblique;
                            break;
                        case 2:
                            fontWeight = FontWeights.Bold;
                            break;
                        case 3:
                            fontStyle = FontStyles.Oblique;
                            fontWeight = FontWeights.Bold;
                            break;
                        default:
                            break;
                    }
                    // The first face that matches both style and weight wins, and an Italic face
                    // also satisfies an Oblique request. If nothing matches, the loop ends and
                    // null is returned.
                    foreach (FamilyTypeface familyTypeface in typefaceCollection)
                    {
                        if ((familyTypeface.Style == fontStyle
                                || (fontStyle == FontStyles.Oblique && familyTypeface.Style == FontStyles.Italic))
                            && familyTypeface.Weight == fontWeight)
                        {
                            return new Typeface(fontFamily,
                                familyTypeface.Style,
                                familyTypeface.Weight,
                                familyTypeface.Stretch);
                        }
                    }
                }
                else
                {
                    // Here the index is at least 4 and below the face count, so it is in range.
                    FamilyTypeface typeface = typefaceCollection[fontStyleIndex];
                    return new Typeface(fontFamily,
                                typeface.Style,
                                typeface.Weight,
                                typeface.Stretch);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, and the caller gets null.
                Logger.LogException("未找到对应字体！", ex);
            }
            return null;
        }

        /// <summary>
        /// Returns false if either typeface is null. Stretch, weight and style are compared by
        /// their ToString text.
        /// </summary>
        public static bool TypeFaceEquals(Typeface typeface1, Typeface typeface2)
        {
            if (typeface1==null || typeface2==null)
            {
                return false;
            }
            if (typeface1.FontFamily.Source.Equals(typeface2.FontFamily.Source))
            {
                if (typeface1.Stretch.ToString().Equals(typeface2.Stretch.ToString()))
                {
                    if (typeface1.Weight.ToString().Equals(typeface2.Weight.ToString()))
                    {
                        if (typeface1.Style.ToString().Equals(typeface2.Style.ToString()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        } 
        /// <summary>
        /// Compares against the face at position fontStyleIndex in the typeface's own family, not
        /// against CreateTypeface's style mapping, so index 2 is the third face and not necessarily
        /// Bold. An index at or beyond the count is treated as 0.
        /// </summary>
        public static bool TypeFaceEquals(Typeface typeface, string fontName, int fontStyleIndex)
        {
            if (typeface.FontFamily.Source.Equals(fontName))
            {
                FamilyTypefaceCollection typefaceCollection = typeface.FontFamily.FamilyTypefaces;
                //0 Normal 1 Italic 2 Bold 3 Italic+Bold (X1W1)
                if (fontStyleIndex >= typefaceCollection.Count)
                    fontStyleIndex = 0;
                {
                    FamilyTypeface typeface2 = typefaceCollection[fontStyleIndex];
                    if (typeface.Stretch.ToString().Equals(typeface2.Stretch.ToString()))
                    {
                        if (typeface.Weight.ToString().Equals(typeface2.Weight.ToString()))
                        {
                            if (typeface.Style.ToString().Equals(typeface2.Style.ToString()))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Init font resource
        /// </summary>
        public static void InitData()
        {
            // A new list is built on each call, so running it again drops the faces of the
            // previous family.
            default_typefaces = new List<GlyphTypeface>();
            int count = DefaultFontFamily.FamilyTypefaces.Count;
            for (int i = 0; i < count; i++)
            {
                FamilyTypeface familyTypeface = DefaultFontFamily.FamilyTypefaces[i];
                Typeface wpfTypeface = new Typeface(
                    DefaultFontFamily, familyTypeface.Style,
                    familyTypeface.Weight, familyTypeface.Stretch);
                GlyphTypeface glyph = null;
                // Faces with no glyph typeface are skipped; only a completely empty result counts
                // as an error.
                if (wpfTypeface.TryGetGlyphTypeface(out glyph))
                {
                    default_typefaces.Add(glyph);
                }
            }
            if (default_typefaces.Count == 0)
            {
                throw new ArgumentException("GlyphTypeface");
            }
            final_typeface = CreateFont("MathGeneral.ttf");
            if (final_typeface == null)
            {
                throw new ArgumentException("Load GlyphTypeface Fail");
            }
        }

        /// <summary>
        /// Any exception from the GlyphTypeface constructor reaches the caller, and from InitData
        /// it surfaces through the static constructor.
        /// </summary>
        internal static GlyphTypeface CreateFont(string name)
        {
            try
            {
                // For example, "MathGeneral.ttf" resolves to component/Data/MathGeneral.ttf in the
                // ELLEDEX.Mind.Editor assembly. The file must be compiled into that assembly as a
                // resource.
                return new GlyphTypeface(new Uri($"pack://application:,,,/ELLEDEX.Mind.Editor;component/{DATA_FOLDER_PATH}{name}"));
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
