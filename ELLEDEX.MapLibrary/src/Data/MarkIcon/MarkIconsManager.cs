/*
 * Builds the mark icon catalogue from an embedded plist resource the first time it is requested,
 * and shares it through one lazily created instance. The plist root lists groups under "Orders",
 * each with a GroupName and a contents array of keys. Each key names an array of icon entries in
 * the root: ImageName selects a geometry from the Geometries.xaml resource dictionary, and
 * FillColor names an entry in the root's Colors dictionary whose ARGB string becomes the brush.
 * Any error during parsing is logged and leaves the previously held group list, initially empty,
 * in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using PList;
using ELLEDEX.Infrastructure;
using Log = ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.MapLibrary.Data.MarkIcon
{
    public class MarkIconsManager
    {
        private static MarkIconsManager _shareManager;//静态实例化对象     

        public List<MarkIconGroup> MarkIconGroups
        {
            get
            {
                return _markIconGroups;
            }
        }
        private List<MarkIconGroup> _markIconGroups = new List<MarkIconGroup>();

        private MarkIconsManager() { }
        /// <summary>
        /// The first call creates the instance and loads the data synchronously; later calls return
        /// the same object, even if loading failed and left it empty.
        /// </summary>
        public static MarkIconsManager ShareManager()
        {
            if (_shareManager == null)
            {
                _shareManager = new MarkIconsManager();
                _shareManager.LoadData();
            }
            return _shareManager;
        }

        #region  读取图标数据
        private void LoadData()
        {
            LoadDataFromXml("MarkIcon");
        }
        private void LoadDataFromXml(string xml)
        {
            // For example, "MarkIcon" gives "ELLEDEX.MapLibrary.Resource.MarkIcon.plist".
            string filePath = "ELLEDEX.MapLibrary.Resource." + xml + ".plist";

            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filePath);
            try
            {
                // A missing resource or a root that is not a dictionary throws here and ends up in
                // the catch below.
                PListDict root = (PListDict)PListRoot.Load(stream).Root;

                List<MarkIconGroup> markIconGroups = new List<MarkIconGroup>();

                string keyTypes = "Orders";
                string keyGroupName = "GroupName";
                string keyContents = "contents";

                // Without an "Orders" key nothing is assigned, and MarkIconGroups keeps its
                // current list.
                if (root.ContainsKey(keyTypes))
                {
                    PListArray typeArray = root[keyTypes] as PListArray;
                    if (typeArray != null)
                    {
                        foreach (var dchild in typeArray)
                        {
                            PListDict ddict = (PListDict)dchild;

                            // Only the names and content keys are read in this pass; the icons
                            // themselves are resolved afterwards in LoadMarkIconDetail.
                            MarkIconGroup markIconGroup = new MarkIconGroup((string)(PList.Internal.PListElement<string>)(ddict[keyGroupName] as PListString));
                         
                            PListArray contents = ddict[keyContents] as PListArray;
                            if (markIconGroup.ContentsKey == null)
                            {
                                markIconGroup.ContentsKey = new List<string>();
                            }
                            foreach (var gItem in contents)
                            {
                                PListString str = (PListString)gItem;
                                markIconGroup.ContentsKey.Add((string)(PList.Internal.PListElement<string>)str);
                            }
                            markIconGroups.Add(markIconGroup);
                        }
                    }
                  
                    // The field is assigned only after every icon has loaded, so a failure in any
                    // entry keeps the whole new list out.
                    LoadMarkIconDetail(ref markIconGroups, root);

                    _markIconGroups = markIconGroups;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.LogException(string.Format("LetexHelpItem.readPlistHelper({0})", filePath), ex);
            }

        }
        /// <summary>
        /// Fills each group's Items in place; the ref parameter is never reassigned.
        /// </summary>
        private void LoadMarkIconDetail(ref List<MarkIconGroup> markIconGroups, PListDict markIconDatas)
        {
            string keyIconName = "ImageName";
            string keyColor = "FillColor";
            string keyColors = "Colors";

            ResourceDictionary resourceDictionary = new ResourceDictionary();
            // One resource dictionary is loaded per call and shared by every geometry lookup
            // below.
            resourceDictionary.Source = new Uri("/ELLEDEX.MapLibrary;component/Resource/Geometries.xaml", UriKind.Relative);

            PListDict colorsDict = markIconDatas[keyColors] as PListDict;        

            foreach (MarkIconGroup group in markIconGroups)
            {
                foreach (var item in group.ContentsKey)
                {
                    // Each content key must name an array in the root; for example, a group with
                    // keys K1 and K2 receives the icons of K1 followed by those of K2.
                    PListArray array = markIconDatas[item] as PListArray;
                    foreach (var aItem in array)
                    {
                        PListDict aDict = (PListDict)aItem;

                        MarkIconItem markIconItem = new MarkIconItem();
                        markIconItem.GroupID = group.Name;
                        var iconName = (string)(PList.Internal.PListElement<string>)(aDict[keyIconName] as PListString); 
                        try
                        {
                            // A name not found in the resource dictionary gives a null Geometry,
                            // and the item is still kept if its colour resolves.
                            markIconItem.Geometry = resourceDictionary[iconName] as Geometry;
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        try
                        {
                            var imgColor = (string)(PList.Internal.PListElement<string>)(aDict[keyColor] as PListString);
                            try
                            {
                                // The item joins its group only after its brush is created; if the
                                // colour lookup or conversion throws, the item is not added and
                                // the exception reaches LoadDataFromXml.
                                var brush = Utils.BrushFromArgbStr((string)(PList.Internal.PListElement<string>)(colorsDict[imgColor] as PListString));
                                markIconItem.FillBrush = brush;

                                group.Items.Add(markIconItem);
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
