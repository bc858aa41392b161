/*
 * Keeps one shared registry of glyph-run text drawers, matched by font family and style index,
 * plus a material drawer. Callers get the shared instance through GetInstance.
 * AddTextDrawerByFontIfNot looks a drawer up by font name and style, and creates and registers one
 * only when none matches, so repeated requests for the same font reuse one drawer. Lookup by
 * typeface instead leaves the equality test to FontUtil.TypeFaceEquals.
 */
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Data;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Render
{
    public class NodeRender
    {
        public List<GlyphRunTextDrawer> TextDrawers;
        public GlyphRunTextDrawer DefaultDrawer;
        public MaterialDrawer MaterialDrawer { get; protected set; }

        /// <summary>
        /// Created lazily on the first GetInstance call; because the constructor is private, this
        /// is the only way to get an instance.
        /// </summary>
        static NodeRender render;
        public static NodeRender GetInstance()
        {
            if (render == null)
            {
                render = new NodeRender();
            }
            return render;
        }
        private NodeRender()
        {
            TextDrawers = new List<GlyphRunTextDrawer>();
            MaterialDrawer = new MaterialDrawer();
        }

        public void LoadTextDrawers(List<String> fontNames)
        {
        }


        public GlyphRunTextDrawer FindTextDrawer(string fontName, int fontStyleIndex)
        {
            if (TextDrawers != null)
            {
                // Loops over a copy, so drawers added to TextDrawers during the loop cannot break
                // the enumeration.
                var tmpDrawers = new List<GlyphRunTextDrawer>(TextDrawers);
                foreach (GlyphRunTextDrawer drawer in tmpDrawers)
                {
                    // Three tests must all pass: the family source must equal fontName exactly
                    // (ordinal, case-sensitive); the family must have more typefaces than the
                    // index; and the drawer's own index must match. For example, index 2 on a
                    // family with two typefaces never matches.
                    if (drawer.Typeface.FontFamily.Source.Equals(fontName) &&
                        drawer.Typeface.FontFamily.FamilyTypefaces.Count > fontStyleIndex &&
                        drawer.FontStyleIndex == fontStyleIndex)
                    {
                        return drawer;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 通过字体类型查找字体绘制器
        /// </summary>
        /// <param name="typeface"></param>
        /// <returns></returns>
        public GlyphRunTextDrawer FindTextDrawer(Typeface typeface)
        {
            // Returns the first registered drawer whose typeface FontUtil reports as equal, or
            // null when none matches.
            foreach (GlyphRunTextDrawer drawer in this.TextDrawers)
            {
                if (FontUtil.TypeFaceEquals(drawer.Typeface, typeface))
                {
                    return drawer;
                }
            }
            return null;
        }
        public GlyphRunTextDrawer AddTextDrawerByFontIfNot(string fontName, int fontStyle)
        {
            GlyphRunTextDrawer drawer = null;
            // A null or empty name returns null without looking at the registry or changing it.
            if (string.IsNullOrEmpty(fontName))
            {
                return drawer;
            }
            double linegap = FontUtil.DefaultLineGap;
            drawer = FindTextDrawer(fontName, fontStyle);
            if (drawer == null)
            {
                // Create may return null; in that case nothing is registered and null is passed
                // back to the caller.
                drawer = GlyphRunTextDrawer.Create(fontName, fontStyle, linegap);
                if (drawer != null)
                {
                    AddTextDrawer(drawer);
                }
            }
            return drawer;
        }

        /// <summary>
        /// Ignores null, but does not check for duplicates; only AddTextDrawerByFontIfNot avoids
        /// adding the same font twice.
        /// </summary>
        public void AddTextDrawer(GlyphRunTextDrawer drawer)
        {
            if (drawer != null)
            {
                TextDrawers.Add(drawer);
            }
        }

        /// <summary>
        /// Replaces the material drawer built in the constructor; a null value is stored as given.
        /// </summary>
        public void SetMaterialDrawer(MaterialDrawer drawer)
        {
            MaterialDrawer = drawer;
        }
    }
}
