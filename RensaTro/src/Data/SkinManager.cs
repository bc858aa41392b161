/*
 * Loads skin colour sets from a property-list resource embedded in the assembly and serves them
 * through one lazily created shared instance. Each entry becomes a SkinInfo whose colours are
 * parsed from hex strings and whose SkinIndex comes from a fixed ordering table, so lookup by a
 * map's SkinIndex can differ from list position. The two Config methods point every SkinInfo at
 * preview images for a layout, and GetMapLayoutType picks that layout from a map's page layout and
 * line type.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Data;
using PList;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using MM.UI.Commons;
using ELLEDEX.Business.Model.Map;

namespace RensaTro.Data
{
    public class SkinManager
    {
        /// <summary>
        /// Maps an entry's position in the resource to its SkinIndex: position 0 gets 0, position 1
        /// gets 6 and position 2 gets 1. The table has 20 entries, so the resource must hold no
        /// more than 20 skins.
        /// </summary>
        private static int[] orderIndex = new int[] { 0, 6, 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19 };
        private static SkinManager mg = null;
        public List<SkinInfo> SkinInfos;

        /// <summary>
        /// The first call builds the instance and loads the resource; later calls return the same
        /// object.
        /// </summary>
        public static SkinManager GetInstance()
        {
            if (mg == null)
            {
                mg = new SkinManager();
                mg.LoadData();
            }
            return mg;
        }

        /// <summary>
        /// Replaces SkinInfos with fresh objects, so image sources set by the Config methods are
        /// lost.
        /// </summary>
        public void LoadData()
        {
            string xml = "VerticalSkin_1_0.xml";
            SkinInfos = GetSkinModelFromXml(xml);
           
        }

        /// <summary>
        /// The resource name is "RensaTro.Resource.Skin." followed by the file name. The root must
        /// be an array of dictionaries, and every colour key read below must be present as a
        /// string.
        /// </summary>
        public List<SkinInfo> GetSkinModelFromXml(string xml)
        {
            string appName = "RensaTro" + ".";
            string resourceRoot = "Resource.Skin" + ".";
            string path = appName + resourceRoot + xml;
            // GetManifestResourceStream returns null when no resource has this name, and the casts
            // below throw if the root is not an array of dictionaries.
            PListRoot root = PListRoot.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream(path));
            var rootArray = (PList.PListArray)root.Root;
            List<SkinInfo> model = new List<SkinInfo>();          
            int i = 0;
            foreach (IPListElement element in rootArray)
            {
                var dict = (PList.PListDict)element;

                SkinInfo t = new SkinInfo();

                string backColor = (string)((PList.PListString)dict["back_color"]);
                t.backColor = ColorHx16toRGB(backColor);

                backColor = (string)((PList.PListString)dict["root_node_back"]);
                t.rootNodeBackColor = ColorHx16toRGB(backColor);
                backColor = (string)((PList.PListString)dict["root_node_border"]);
                t.rootNodeBorderColor = ColorHx16toRGB(backColor);
                backColor = (string)((PList.PListString)dict["root_node_text"]);
                t.rootNodeTextColor = ColorHx16toRGB(backColor);

                backColor = (string)((PList.PListString)dict["main_node_back"]);
                t.mainNodeBackColor = ColorHx16toRGB(backColor);
                backColor = (string)((PList.PListString)dict["main_node_border"]);
                t.mainNodeBorderColor = ColorHx16toRGB(backColor);
                backColor = (string)((PList.PListString)dict["main_node_text"]);
                t.mainNodeTextColor = ColorHx16toRGB(backColor);

                backColor = (string)((PList.PListString)dict["normal_node_back"]);
                t.normalNodeBackColor = ColorHx16toRGB(backColor);
                backColor = (string)((PList.PListString)dict["normal_node_border"]);
                t.normalNodeBorderColor = ColorHx16toRGB(backColor);
                backColor = (string)((PList.PListString)dict["normal_node_text"]);
                t.normalNodeTextColor = ColorHx16toRGB(backColor);

                backColor = (string)((PList.PListString)dict["line_color"]);
                t.lineColor = ColorHx16toRGB(backColor);
                // The connector line colour is not read from the file; it copies the normal node
                // text colour.
                t.connectorLineColor = t.normalNodeTextColor;
               
                model.Add(t);

                // SkinIndex comes from the ordering table, while ListIndex keeps the position in
                // the file.
                t.SkinIndex = orderIndex[i];
                t.ListIndex = i;
                i++;
            }

            return model;
        }

        /// <summary>
        /// mapModel must not be null.
        /// </summary>
        public static SkinInfo GetSkinInfo(MapModel mapModel)
        {
            return GetSkinInfo(mapModel.SkinIndex);
        }

        public static SkinInfo GetSkinInfo(int skinIndex)
        {
            // Matches on SkinIndex, not list position: with the table above, skinIndex 6 returns
            // the entry at position 1. A negative index, one not below the list length, or one
            // with no match returns the first entry, so the list must not be empty.
            var model = SkinManager.GetInstance().SkinInfos;
          
            if (skinIndex < model.Count && skinIndex >= 0)
            {
               foreach(var model2 in model)
                {
                    if (model2.SkinIndex == skinIndex)
                    {
                        return model2;
                    }
                }
            }

            return model[0];
        }

        public System.Windows.Media.Color ColorHx16toRGB(string strHxColor)
        {
            // Expects the form #AARRGGBB and skips the first character, so "#FF336699" gives alpha
            // 255, red 51, green 102 and blue 153. Empty, null, short or non-hex input ends in
            // opaque black, since every exception is caught.
            try
            {
                if (strHxColor.Length == 0)
                {
                    // 异常
                    return System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
                }

                byte a = byte.Parse(strHxColor.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                byte r = byte.Parse(strHxColor.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                byte g = byte.Parse(strHxColor.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                byte b = byte.Parse(strHxColor.Substring(7, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                return System.Windows.Media.Color.FromArgb(a, r, g, b);
            }
            catch (Exception ex)
            {
                return System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            }

        }
        /// <summary>
        /// 按布局类型设置皮肤预览图
        /// </summary>
        /// <param name="layoutType"></param>
        public void ConfigLayoutType(MapLayoutType layoutType)
        {
            // Vertical1 and any unlisted layout both use image folder 1.
            int layoutTypeIndex = 0;
            switch (layoutType)
            {
                case MapLayoutType.Vertical1:
                    layoutTypeIndex = 1;
                    break;
                case MapLayoutType.Vertical2:
                    layoutTypeIndex = 2;
                    break;
                case MapLayoutType.Classical:
                    layoutTypeIndex = 3;
                    break;
                case MapLayoutType.Horizental:
                    layoutTypeIndex = 4;
                    break;
                default:
                    layoutTypeIndex = 1;
                    break;
            }
            int tmpIndex = 0;
            List<SkinInfo> newModels = new List<SkinInfo>();
            foreach (var model in SkinInfos)
            {
                tmpIndex = tmpIndex + 1;
                string url = string.Format("/RensaTro;component/Resource/Img/Skin/Tab{0}/skin_tab{0}_preview_{1}@2x.png", layoutTypeIndex, tmpIndex);
                model.Source = url;
                newModels.Add(model);
            }
            SkinInfos = newModels;
        }



        /// <summary>
        /// Uses the same layout-to-folder numbering as ConfigLayoutType but points each SkinInfo at
        /// the SkinTab image set, again numbered from 1 by list position.
        /// </summary>
        public void ConfigProjectLayoutType(MapLayoutType layoutType)
        {
            int layoutTypeIndex = 0;
            switch (layoutType)
            {
                case MapLayoutType.Vertical1:
                    layoutTypeIndex = 1;
                    break;
                case MapLayoutType.Vertical2:
                    layoutTypeIndex = 2;
                    break;
                case MapLayoutType.Classical:
                    layoutTypeIndex = 3;
                    break;
                case MapLayoutType.Horizental:
                    layoutTypeIndex = 4;
                    break;
                default:
                    layoutTypeIndex = 1;
                    break;
            }

            int tmpIndex = 0;
            List<SkinInfo> newModels = new List<SkinInfo>();
            foreach (var model in SkinInfos)
            {
                tmpIndex = tmpIndex + 1;
                string url = string.Format("/RensaTro;component/Resource/Img/Skin/SkinTab{0}/new_tab{0}_skin_{1}@2x.png", layoutTypeIndex, tmpIndex);
                model.Source = url;
                newModels.Add(model);
            }
            SkinInfos = newModels;
        }

        /// <summary>
        /// A vertical page with curved lines gives Vertical2, and any other vertical page gives
        /// Vertical1; page layouts the switch does not handle also stay Vertical1.
        /// </summary>
        public MapLayoutType GetMapLayoutType(MapModel mapModel)
        {
            var layoutType = MapLayoutType.Vertical1;
            switch (mapModel.LayoutType)
            {
                case PageLayoutType.Vertical:
                    if (mapModel.LineType == MMLineType.Curve)
                    {
                        layoutType = MapLayoutType.Vertical2;
                    }
                    else
                    {
                        layoutType = MapLayoutType.Vertical1;
                    }
                    break;
                case PageLayoutType.Horizental:
                    layoutType = MapLayoutType.Horizental;
                    break;
                case PageLayoutType.Classical:
                    layoutType = MapLayoutType.Classical;
                    break;
            }

            return layoutType;
        }
    }
}
