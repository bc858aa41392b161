/*
 * Keeps four short lists of recently used colors, for node fill, node border, connecting line and
 * map background, and stores each list in configuration as a comma-separated string. The single
 * instance reads the four stored strings when it is created. Each string must parse into exactly
 * CacheCount colors, or that list falls back to its built-in palette. Each list is then exposed as
 * a bindable collection of seven entries: a default-skin entry, the CacheCount colors, a clear
 * entry and a more entry. The public Update methods move a picked color to the front of its list,
 * drop the oldest color when the pick is new, and write the four colors back to configuration.
 */
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows.Media;
using ELLEDEX.Infrastructure;

namespace RensaTro.Data.Setting
{
    public class ColorCacheManager
    {
        /// <summary>
        /// Number of remembered colors in each list. It sets how many stored entries are parsed,
        /// how many are written back and the expected collection size of CacheCount + 3.
        /// </summary>
        private static int CacheCount = 4;
        /// <summary>
        /// The clear, more and default entries are shared static instances placed into all four
        /// collections. Their brushes are null, so GetIndexOfBrush never matches them, and recent
        /// colors stay at indexes 1 to CacheCount.
        /// </summary>
        private static ColorPickerItem _clearItem = new ColorPickerItem { BorderBrush = null, ContentBrush = null, IsClearItem = true };
        private static ColorPickerItem _moreItem = new ColorPickerItem { BorderBrush = null, ContentBrush = null, IsMoreItem = true };
        private static ColorPickerItem _defaultColorItem = new ColorPickerItem { BorderBrush = null, ContentBrush = null, IsDefaultSkinColor = true };

        /// <summary> 单列 </summary>  
        private static ColorCacheManager _instance;

        /// <summary>节点内部颜色</summary>
        public ObservableCollection<ColorPickerItem> NodeContentItems { get; set; }

        /// <summary>节点边框颜色</summary>
        public ObservableCollection<ColorPickerItem> BDItems { get; set; }

        /// <summary>导图背景色</summary>
        public ObservableCollection<ColorPickerItem> MapColorItems { get; set; }

        /// <summary>线颜色</summary>
        public ObservableCollection<ColorPickerItem> LineColorItems { get; set; }


        //内部数据
        private List<ColorPickerItem> _cellContentItems = new List<ColorPickerItem>();
        /// <summary>
        /// Plain lists holding only the CacheCount colors, without the special entries. The Cache
        /// methods serialize these lists.
        /// </summary>
        private List<ColorPickerItem> _contentItems = new List<ColorPickerItem>();
        private List<ColorPickerItem> _bdItems = new List<ColorPickerItem>();
        private List<ColorPickerItem> _lineItems = new List<ColorPickerItem>();
        private List<ColorPickerItem> _mapItems = new List<ColorPickerItem>();

        //默认颜色
        private readonly string[] MapBackArray =
        {
           "#f4f6f8", "#F4F9FA","#FFEDD2","#C8C8C8"
        };

        /// <summary>
        /// Fallback palettes, read as RGB strings. Each one has CacheCount entries, so a fallback
        /// list meets the size check in InitColorData.
        /// </summary>
        private readonly string[] LineArray =
        {
            "#EFEFF4", "#CDE7EB","#B8BCCD","#93A9C8"
        };

        private readonly string[] ContentArray =
        {
            "#0168FF", "#2ED875","#FFD035","#FF5353"
        };

        private readonly string[] BorderArray =
        {
            "#004DC7", "#15A2A9","#FFBF2D","#FF2B2B"
        };

        /// <summary>
        /// Private, so the only way to get an instance is GetInstance. All persisted colors are
        /// loaded during construction.
        /// </summary>
        private ColorCacheManager()
        {
            InitColorData();
        }

        // 开放静态共有方法返回实例  
        public static ColorCacheManager GetInstance()
        {
            // The instance is created lazily on the first call, and that is when configuration is
            // first read.
            if (_instance == null)
            {
                _instance = new ColorCacheManager();
            }

            return _instance;
        }

        //加载数据
        private void InitColorData()
        {
            // Each of these configuration strings may be null or empty. GetItemFromString then
            // returns an empty list, and the matching default palette is used instead.
            string contentCache = ConfigHelper.GetNodeBackColorCache();
            string borderCache = ConfigHelper.GetNodeBorderColorCache();
            string lineCache = ConfigHelper.GetLineColorCache();
            string mapBackCache = ConfigHelper.GetMapBackColorCache();

            _contentItems = GetItemFromString(contentCache, false);
            // Fewer than CacheCount items means the stored string was missing, too short or held a
            // color that could not be parsed. The whole list is replaced by defaults and is never
            // partly filled.
            if (_contentItems.Count < CacheCount)
            {
                _contentItems = LoadDefaultColors(ColorType.Content);
            }

            _bdItems = GetItemFromString(borderCache, true);
            if (_bdItems.Count < CacheCount)
            {
                _bdItems = LoadDefaultColors(ColorType.Border);
            }

            _lineItems = GetItemFromString(lineCache, false);
            if (_lineItems.Count < CacheCount)
            {
                _lineItems = LoadDefaultColors(ColorType.Line);
            }

            _mapItems = GetItemFromString(mapBackCache, false);
            if (_mapItems.Count < CacheCount)
            {
                _mapItems = LoadDefaultColors(ColorType.MapBack);
            }

            MapColorItems = new ObservableCollection<ColorPickerItem>(_mapItems);
            // Layout built for each collection: index 0 is the default entry, indexes 1 to 4 are
            // the colors, 5 is clear and 6 is more. UpdateItems and the Update methods depend on
            // these fixed positions.
            MapColorItems.Insert(0, _defaultColorItem);
            MapColorItems.Add(_clearItem);
            MapColorItems.Add(_moreItem);


            NodeContentItems = new ObservableCollection<ColorPickerItem>(_contentItems);
            NodeContentItems.Insert(0, _defaultColorItem);
            NodeContentItems.Add(_clearItem);
            NodeContentItems.Add(_moreItem);
            BDItems = new ObservableCollection<ColorPickerItem>(_bdItems);
            BDItems.Insert(0, _defaultColorItem);
            BDItems.Add(_clearItem);
            BDItems.Add(_moreItem);
            LineColorItems = new ObservableCollection<ColorPickerItem>(_lineItems);
            LineColorItems.Insert(0, _defaultColorItem);
            LineColorItems.Add(_clearItem);
            LineColorItems.Add(_moreItem);
        }

        /// <summary>
        /// Builds the built-in palette for one kind of color. Border colors go into BorderBrush
        /// with a transparent ContentBrush, and every other kind does the reverse.
        /// </summary>
        private List<ColorPickerItem> LoadDefaultColors(ColorType colorType)
        {
            string[] arr;
            bool isBorder = false;
            switch (colorType)
            {
                case ColorType.Content:
                    arr = ContentArray;
                    break;
                case ColorType.Border:
                    isBorder = true;
                    arr = BorderArray;
                    break;
                case ColorType.Line:
                    arr = LineArray;
                    break;
                case ColorType.MapBack:
                // Any value not listed, as well as MapBack, falls through to the map background
                // palette.
                default:
                    arr = MapBackArray;
                    break;
            }
            var items = new List<ColorPickerItem>();
            foreach (var colorStr in arr)
            {
                var brush = Utils.BrushFromRgbStr(colorStr);
                if (isBorder)
                {
                    items.Add(new ColorPickerItem
                    {
                        ContentBrush = Brushes.Transparent,
                        BorderBrush = brush
                    });
                }
                else
                {
                    items.Add(new ColorPickerItem
                    {
                        ContentBrush = brush,
                        BorderBrush = Brushes.Transparent
                    });
                }
            }
            return items;
        }

        //从string中都区item
        private List<ColorPickerItem> GetItemFromString(string cache, bool isBorder)
        {
            // On any failure this returns a list with fewer than CacheCount items, so the caller
            // switches to defaults.
            var list = new List<ColorPickerItem>();
            try
            {
                if (string.IsNullOrEmpty(cache))
                {
                    return list;
                }

                // Extra entries past the first CacheCount are ignored. For example, "A,B,C,D,E"
                // keeps A to D, and "A,B,C" returns an empty list.
                var children = cache.Split(',').ToList();
                if (children.Count < CacheCount)
                {
                    return list;
                }

                children = children.GetRange(0, CacheCount);

                foreach (var colorStr in children)
                {
                    // Stored entries are parsed with the ARGB parser, while the default palettes
                    // use the RGB parser.
                    var brush = Utils.BrushFromArgbStr(colorStr);
                    if (brush != null)
                    {
                        if (isBorder)
                        {
                            var item = new ColorPickerItem
                            {
                                ContentBrush = null,
                                BorderBrush = brush
                            };
                            list.Add(item);
                        }
                        else
                        {
                            var item = new ColorPickerItem
                            {
                                ContentBrush = brush,
                                BorderBrush = null
                            };
                            list.Add(item);
                        }
                    }
                    else
                    {
                        // A single unparseable entry rejects the whole string instead of keeping
                        // the colors that did parse.
                        return new List<ColorPickerItem>();
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception is only logged. Whatever items were added before it are returned,
                // and that partial list is below CacheCount.
                Logger.LogException("读取颜色缓存报错！", ex);
            }

            return list;
        }

        //将item转string存储
        private string GetStringFromColorItems(List<ColorPickerItem> items, bool isBorder)
        {
            // Returns an empty string if the list does not have exactly CacheCount items or if any
            // brush cannot be converted.
            string cache = "";
            try
            {
                if (items.Count == CacheCount)
                {
                    int i = 0;
                    foreach (var item in items)
                    {
                        string argb = "";
                        if (isBorder)
                        {
                            argb = Utils.BrushToArgbStr(item.BorderBrush);
                        }
                        else
                        {
                            argb = Utils.BrushToArgbStr(item.ContentBrush);
                        }
                        if (!string.IsNullOrEmpty(argb))
                        {
                            cache += argb;
                            // Commas go only between entries. Four colors A, B, C and D produce
                            // "A,B,C,D" with no trailing comma.
                            if (i < CacheCount - 1)
                            {
                                cache += ",";
                            }
                        }
                        else
                        {
                            // One failed conversion throws away everything built so far, so a
                            // partial list is never persisted.
                            return "";
                        }
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("写入颜色缓存报错！", ex);
            }

            return cache;
        }

        //更新 item
        private bool UpdateItems(ObservableCollection<ColorPickerItem> colorPickerItems, SolidColorBrush brush, bool isBorder)
        {
            // Moves or inserts a color at index 1, the most recent slot, and keeps the collection
            // at its size. It returns false only for a null brush.
            if (brush == null)
            {
                return false;
            }
            // A match can only land on a color slot from 1 to 4, because the special entries have
            // null brushes.
            int index = GetIndexOfBrush(colorPickerItems, brush, isBorder);
            ColorPickerItem item = null;
            if (index < 0)
            {
                if (isBorder)
                {

                    item = new ColorPickerItem
                    {
                        ContentBrush = null,
                        BorderBrush = brush
                    };
                }
                else
                {
                    item = new ColorPickerItem
                    {
                        ContentBrush = brush,
                        BorderBrush = null
                    };
                }
                // For a new color, index 4 holds the oldest of the four recent colors. Removing it
                // before the insert keeps the count at seven. With colors [d,A,B,C,D,clear,more],
                // picking E gives [d,E,A,B,C,clear,more].
                colorPickerItems.RemoveAt(4);
            }
            else
            {
                // For a color already in the list, the entry is taken out and reinserted at the
                // front. Picking C from [d,A,B,C,D,…] gives [d,C,A,B,D,…].
                item = colorPickerItems[index];
                colorPickerItems.Remove(item);
            }

            if (item != null)
            {
                // Index 1 is used because index 0 is reserved for the default-skin entry.
                colorPickerItems.Insert(1, item);
                return true;
            }
            return false;
        }

        //内容边框颜色
        public void UpdateBDItem(SolidColorBrush solidColorBrush)
        {
            if (UpdateItems(BDItems, solidColorBrush, true))
            {
                // Saves only when the collection still has the expected layout of CacheCount
                // colors plus three special entries.
                if (BDItems.Count == CacheCount + 3)
                {
                    // Takes indexes 1 to CacheCount, which are the colors after reordering, so the
                    // saved order runs from most recent to least recent.
                    _bdItems = BDItems.ToList().GetRange(1, CacheCount);
                    CacheBDItems();
                }
            }
        }

        //内部颜色
        public void UpdateBGItem(SolidColorBrush solidColorBrush)
        {
            if (UpdateItems(NodeContentItems, solidColorBrush, false))
            {
                if (NodeContentItems.Count == CacheCount + 3)
                {
                    // This follows the same pattern as the border list, but colors are read from
                    // ContentBrush when saved.
                    _contentItems = NodeContentItems.ToList().GetRange(1, CacheCount);
                    CacheBGItems();
                }
            }
        }

        //线颜色
        public void updateLineColorItem(SolidColorBrush solidColorBrush)
        {
            if (UpdateItems(LineColorItems, solidColorBrush, false))
            {
                if (LineColorItems.Count == CacheCount + 3)
                {
                    _lineItems = LineColorItems.ToList().GetRange(1, CacheCount);
                    CacheLineItems();
                }
            }
        }

        //地图背景
        public void UpdateMapColorItem(SolidColorBrush solidColorBrush)
        {
            if (UpdateItems(MapColorItems, solidColorBrush, false))
            {
                if (MapColorItems.Count == CacheCount + 3)
                {
                    _mapItems = MapColorItems.ToList().GetRange(1, CacheCount);
                    CacheMapItems();
                }
            }
        }




        //获取Brush位置
        private int GetIndexOfBrush(ObservableCollection<ColorPickerItem> colorPickerItems, SolidColorBrush brush, bool isBorder)
        {
            // Colors are compared by their Color value, not by brush reference, so a newly created
            // brush with the same color still matches an existing entry.
            if (colorPickerItems != null && brush != null)
            {
                int index = 0;
                foreach (var item in colorPickerItems)
                {
                    if (isBorder)
                    {
                        if (item.BorderBrush != null)
                        {
                            if (item.BorderBrush.Color.Equals(brush.Color))
                            {
                                return index;
                            }
                        }
                    }
                    // This check runs in border mode too, whenever the border check did not
                    // already return.
                    if (item.ContentBrush != null)
                    {
                        if (item.ContentBrush.Color.Equals(brush.Color))
                        {
                            return index;
                        }
                    }
                    index++;
                }
            }
            return -1;
        }


        //缓存颜色
        private void CacheBDItems()
        {
            // A failed write is logged and swallowed. The in-memory lists keep the new order even
            // if configuration was not updated.
            try
            {
                ConfigHelper.UpdateNodeBorderColorCache(GetStringFromColorItems(_bdItems, true));
            }
            catch (Exception ex)
            {
                Logger.LogException("写入颜色缓存报错！", ex);
            }
        }


        private void CacheBGItems()
        {
            try
            {
                ConfigHelper.UpdateNodeBackColorCache(GetStringFromColorItems(_contentItems, false));
            }
            catch (Exception ex)
            {
                Logger.LogException("写入颜色缓存报错！", ex);
            }
        }

        private void CacheMapItems()
        {
            try
            {
                ConfigHelper.UpdateMapBackColorCache(GetStringFromColorItems(_mapItems, false));
            }
            catch (Exception ex)
            {
                Logger.LogException("写入颜色缓存报错！", ex);
            }
        }

        private void CacheLineItems()
        {
            try
            {
                ConfigHelper.UpdateLineColorCache(GetStringFromColorItems(_lineItems, false));
            }
            catch (Exception ex)
            {
                Logger.LogException("写入颜色缓存报错！", ex);
            }
        }

    }








    /// <summary>
    /// 颜色改变
    /// </summary>
    public class ColorPickerItem
    {
        /// <summary>
        /// These three flags mark the special entries. When one is set, both brushes are null, as
        /// set in the static fields above.
        /// </summary>
        public bool IsMoreItem { get; set; }
        public bool IsClearItem { get; set; }
        public bool IsDefaultSkinColor { get; set; }
        /// <summary>
        /// For parsed or newly picked colors, only one of the two brushes is set and the other
        /// stays null. Default palette items use a transparent brush instead of null.
        /// </summary>
        public SolidColorBrush ContentBrush { get; set; }
        public SolidColorBrush BorderBrush { get; set; }
    }
}
