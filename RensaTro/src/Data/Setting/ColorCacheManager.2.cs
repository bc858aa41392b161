/*
 * Keeps four recent-color lists of five colors each, for node background, node border, line and
 * map background, in the single instance that GetInstance returns. The constructor reads each list
 * from ConfigHelper as a comma-separated string and falls back to a fixed red, orange, yellow,
 * green and blue set when fewer than five colors parse. Each public collection holds the five
 * colors followed by the shared clear and more entries. An update call moves the picked color to
 * the front, or inserts it and drops the fifth color, then copies the first five into the matching
 * private list and writes them back through ConfigHelper as a string.
 */
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace RensaTro.Data.Setting
{
    public class ColorCacheManager
    {
        /// <summary>
        /// Set on the first GetInstance call and reused after that, so the config is read once per
        /// process.
        /// </summary>
        private static ColorCacheManager _instance;

        /// <summary>
        /// Each of these four collections holds five colors at indexes 0 to 4, then the clear entry
        /// at 5 and the more entry at 6.
        /// </summary>
        public ObservableCollection<ColorPickerItem> BGItems { get; set; }
        public ObservableCollection<ColorPickerItem> BDItems { get; set; }

        public ObservableCollection<ColorPickerItem> MapColorItems { get; set; }

        public ObservableCollection<ColorPickerItem> LineColorItems { get; set; }


        /// <summary>
        /// Colors kept per list, used for parsing, for serializing and in the CacheCount + 2
        /// checks; RemoveAt(4) and GetRange(0, 5) below use the literal value and so assume it is
        /// 5.
        /// </summary>
        private static int CacheCount = 5;
        /// <summary>
        /// The private lists hold the last five colors taken from the matching public collection,
        /// and only they are serialized back to the config.
        /// </summary>
        private List<ColorPickerItem> _bgItems = new List<ColorPickerItem>();
        private List<ColorPickerItem> _bdItems = new List<ColorPickerItem>();

        private List<ColorPickerItem> _lineItems = new List<ColorPickerItem>();

        private List<ColorPickerItem> _mapItems = new List<ColorPickerItem>();


        /// <summary>
        /// One shared instance is appended to all four collections; with both brushes null it is
        /// never matched by GetIndexOfBrush.
        /// </summary>
        private static ColorPickerItem _clearItem = new ColorPickerItem
        {
            BorderBrush = null,
            ContentBrush = null,
            IsClearItem = true
        };


        /// <summary>
        /// Shared like the clear entry and skipped by GetIndexOfBrush for the same reason.
        /// </summary>
        private static ColorPickerItem _moreItem = new ColorPickerItem
        {
            BorderBrush = null,
            ContentBrush = null,
            IsMoreItem = true
        };

        /// <summary>
        /// Reads the config right away, so the lists are filled before GetInstance returns.
        /// </summary>
        private ColorCacheManager()
        {
            InitColorData();
        }

        public static ColorCacheManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ColorCacheManager();
            }

            return _instance;
        }

        /// <summary>
        /// A list that comes back with fewer than five entries (no cached string, too few values,
        /// or one value that fails to parse) is replaced as a whole by the defaults.
        /// </summary>
        private void InitColorData()
        {
            var bgCache = ConfigHelper.GetNodeBackColorCache();
            var bdCache = ConfigHelper.GetNodeBorderColorCache();
            var lineCache = ConfigHelper.GetLineColorCache();
            var mapBackCache = ConfigHelper.GetMapBackColorCache();
            _bgItems = GetItemFromString(bgCache, false);
            if (_bgItems.Count < CacheCount)
            {
                _bgItems = LoadDefaultBGItem();
            }

            // Passing true puts the parsed colors in BorderBrush instead of ContentBrush.
            _bdItems = GetItemFromString(bdCache, true);
            if (_bdItems.Count < CacheCount)
            {
                _bdItems = LoadDefaultBDItem();
            }

            _lineItems = GetItemFromString(lineCache, false);
            if (_lineItems.Count < CacheCount)
            {
                // The line and map lists reuse the background defaults, so their colors sit in
                // ContentBrush with a transparent border.
                _lineItems = LoadDefaultBGItem();
            }


            _mapItems = GetItemFromString(mapBackCache, false);
            if (_mapItems.Count < CacheCount)
            {
                _mapItems = LoadDefaultBGItem();
            }

            // The colors go in first and the two entries are appended after them, which keeps the
            // fifth color at index 4 for UpdateItems.
            MapColorItems = new ObservableCollection<ColorPickerItem>(_mapItems);
            MapColorItems.Add(_clearItem);
            MapColorItems.Add(_moreItem);
            BGItems = new ObservableCollection<ColorPickerItem>(_bgItems);
            BGItems.Add(_clearItem);
            BGItems.Add(_moreItem);

            BDItems = new ObservableCollection<ColorPickerItem>(_bdItems);
            BDItems.Add(_clearItem);
            BDItems.Add(_moreItem);

            LineColorItems = new ObservableCollection<ColorPickerItem>(_lineItems);
            LineColorItems.Add(_clearItem);
            LineColorItems.Add(_moreItem);
        }

        /// <summary>
        /// Five fill colors, each with a transparent border.
        /// </summary>
        private List<ColorPickerItem> LoadDefaultBGItem()
        {
            return new List<ColorPickerItem>
            {
                new ColorPickerItem
                {
                    ContentBrush = Brushes.Red,
                    BorderBrush = Brushes.Transparent
                },
                new ColorPickerItem
                {
                    ContentBrush = Brushes.Orange,
                    BorderBrush = Brushes.Transparent
                },
                new ColorPickerItem
                {
                    ContentBrush = Brushes.Yellow,
                    BorderBrush = Brushes.Transparent
                },
                new ColorPickerItem
                {
                    ContentBrush = Brushes.Green,
                    BorderBrush = Brushes.Transparent
                },
                new ColorPickerItem
                {
                    ContentBrush = Brushes.Blue,
                    BorderBrush = Brushes.Transparent
                }
            };
        }

        /// <summary>
        /// Border counterpart of the defaults: colored borders, transparent fill.
        /// </summary>
        private List<ColorPickerItem> LoadDefaultBDItem()
        {
            return new List<ColorPickerItem>
            {
                new ColorPickerItem
                {
                    BorderBrush = Brushes.Red,
                    ContentBrush = Brushes.Transparent
                },
                new ColorPickerItem
                {
                    BorderBrush = Brushes.Orange,
                    ContentBrush = Brushes.Transparent
                },
                new ColorPickerItem
                {
                    BorderBrush = Brushes.Yellow,
                    ContentBrush = Brushes.Transparent
                },
                new ColorPickerItem
                {
                    BorderBrush = Brushes.Green,
                    ContentBrush = Brushes.Transparent
                },
                new ColorPickerItem
                {
                    BorderBrush = Brushes.Blue,
                    ContentBrush = Brushes.Transparent
                }
            };
        }


        /// <summary>
        /// Splits the string on commas and builds one entry per value, placing the brush in
        /// BorderBrush or ContentBrush by isBorder. An empty or null string, or fewer than five
        /// values, yields an empty list, which InitColorData then replaces with defaults. An
        /// exception inside the loop is logged, and the entries built so far, fewer than five, are
        /// returned.
        /// </summary>
        private List<ColorPickerItem> GetItemFromString(string cache, bool isBorder)
        {
            List<ColorPickerItem> items = new List<ColorPickerItem>();
            try
            {
                if (!string.IsNullOrEmpty(cache))
                {
                    var cacheList = cache.Split(',').ToList();
                    if (cacheList.Count < CacheCount)
                    {
                        return items;
                    }

                    // Values past the fifth are ignored; a string of seven values keeps the first
                    // five.
                    cacheList = cacheList.GetRange(0, CacheCount);
                    foreach (var item in cacheList)
                    {
                        SolidColorBrush solidColorBrush = Utils.BrushFromArgbStr(item);
                        if (solidColorBrush != null)
                        {
                            if (isBorder)
                            {
                                var colorPickerItem = new ColorPickerItem
                                {
                                    ContentBrush = null,
                                    BorderBrush = solidColorBrush
                                };
                                items.Add(colorPickerItem);
                            }
                            else
                            {
                                var colorPickerItem = new ColorPickerItem
                                {
                                    ContentBrush = solidColorBrush,
                                    BorderBrush = null
                                };

                                items.Add(colorPickerItem);
                            }
                        }
                        else
                        {
                            // One value that BrushFromArgbStr cannot turn into a brush discards
                            // the whole list rather than keeping a partial one.
                            return new List<ColorPickerItem>();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("读取颜色缓存报错！", e);
            }


            return items;
        }


        /// <summary>
        /// Joins the chosen brush of each entry into one comma-separated string. It returns an
        /// empty string unless the list holds exactly five entries and every brush converts to a
        /// non-empty value; for colors c1 to c5 the result is "c1,c2,c3,c4,c5".
        /// </summary>
        private string GetStringFromColorItems(List<ColorPickerItem> items, bool isBorder)
        {
            string result = "";
            try
            {
                if (items.Count == CacheCount)
                {
                    int index = 0;
                    foreach (var colorPickerItem in items)
                    {
                        string argbStr = "";
                        if (isBorder)
                        {
                            argbStr = Utils.BrushToArgbStr(colorPickerItem.BorderBrush);
                        }
                        else
                        {
                            argbStr = Utils.BrushToArgbStr(colorPickerItem.ContentBrush);
                        }

                        if (!string.IsNullOrEmpty(argbStr))
                        {
                            result += argbStr;
                            // A comma follows each value but the fifth (index 4), so there is no
                            // trailing comma.
                            if (index < (CacheCount - 1))
                            {
                                result += ",";
                            }
                        }
                        else
                        {
                            // A single unconvertible brush makes the whole result empty, and that
                            // empty string is what gets written to the config.
                            return "";
                        }

                        index++;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("写入颜色缓存报错！", e);
            }


            return result;
        }


        /// <summary>
        /// Returns false only for a null brush. A color already in the list is moved to the front.
        /// A new color replaces the fifth color and goes in at the front. With
        /// [R,O,Y,G,B,clear,more], picking G gives [G,R,O,Y,B,clear,more] and picking purple gives
        /// [P,R,O,Y,G,clear,more]; either way the count stays at seven.
        /// </summary>
        private bool UpdateItems(ObservableCollection<ColorPickerItem> colorPickerItems, SolidColorBrush brush,
            bool isBorder)
        {
            if (brush == null)
            {
                return false;
            }

            int index = GetIndexOfBrush(colorPickerItems, brush, isBorder);
            ColorPickerItem item = null;
            if (index < 0)
            {
                if (isBorder)
                {
                    item = (new ColorPickerItem
                    {
                        ContentBrush = null,
                        BorderBrush = brush
                    });
                }
                else
                {
                    item = (new ColorPickerItem
                    {
                        ContentBrush = brush,
                        BorderBrush = null
                    });
                }


                // Index 4 is the last color because clear and more sit at 5 and 6; removing it
                // keeps five colors ahead of those two entries.
                colorPickerItems.RemoveAt(4);
            }
            else
            {
                item = colorPickerItems[index];
                // Remove followed by Insert(0, item) shows up to bound views as one removal and
                // one addition.
                colorPickerItems.Remove(item);
            }

            if (item != null)
            {
                colorPickerItems.Insert(0, item);
                return true;
            }


            return false;
        }


        /// <summary>
        /// The four Update methods share one pattern: reorder the public collection, then, if it
        /// still holds five colors plus the two extra entries, copy its first five into the private
        /// list and persist them. The count check keeps GetRange(0, 5) from taking the clear or
        /// more entry into the saved colors.
        /// </summary>
        public void UpdateBDItem(SolidColorBrush solidColorBrush)
        {
            if (UpdateItems(BDItems, solidColorBrush, true))
            {
                if (BDItems.Count == (CacheCount + 2))
                {
                    _bdItems = BDItems.ToList().GetRange(0, 5);
                    CacheBDItems();
                }
            }
        }


        public void UpdateBGItem(SolidColorBrush solidColorBrush)
        {
            if (UpdateItems(BGItems, solidColorBrush, false))
            {
                if (BGItems.Count == (CacheCount + 2))
                {
                    _bgItems = BGItems.ToList().GetRange(0, 5);
                    CacheBGItems();
                }
            }
        }

        public void updateLineColorItem(SolidColorBrush solidColorBrush)
        {
            if (UpdateItems(LineColorItems, solidColorBrush, false))
            {
                if (LineColorItems.Count == (CacheCount + 2))
                {
                    _lineItems = LineColorItems.ToList().GetRange(0, 5);
                    CacheLineItems();
                }
            }
        }


        public void UpdateMapColorItem(SolidColorBrush solidColorBrush)
        {
            if (UpdateItems(MapColorItems, solidColorBrush, false))
            {
                if (MapColorItems.Count == (CacheCount + 2))
                {
                    _mapItems = MapColorItems.ToList().GetRange(0, 5);
                    CacheMapItems();
                }
            }
        }


        /// <summary>
        /// Compares Color values, not brush references, and returns the first match or -1. In
        /// border mode an entry matches on either its BorderBrush or its ContentBrush, since the
        /// ContentBrush check runs for both modes. The clear and more entries have null brushes and
        /// never match.
        /// </summary>
        private int GetIndexOfBrush(ObservableCollection<ColorPickerItem> colorPickerItems, SolidColorBrush brush,
            bool isBorder)
        {
            if (colorPickerItems != null && brush != null)
            {
                int i = 0;
                foreach (var colorPickerItem in colorPickerItems)
                {
                    if (isBorder)
                    {
                        if (colorPickerItem.BorderBrush != null)
                        {
                            if (colorPickerItem.BorderBrush.Color.Equals(brush.Color))
                            {
                                return i;
                            }
                        }
                    }

                    if (colorPickerItem.ContentBrush != null)
                    {
                        if (colorPickerItem.ContentBrush.Color.Equals(brush.Color))
                        {
                            return i;
                        }
                    }

                    i++;
                }
            }

            return -1;
        }


        /// <summary>
        /// Exceptions from the config write are logged rather than thrown, so the in-memory lists
        /// stay updated even if saving fails.
        /// </summary>
        private void CacheBDItems()
        {
            try
            {
                ConfigHelper.UpdateNodeBorderColorCache(GetStringFromColorItems(_bdItems, true));
            }
            catch (Exception e)
            {
                Logger.LogException("写入颜色缓存报错！", e);
            }
        }

        /// <summary>
        /// Writes the background list by its fill colors.
        /// </summary>
        private void CacheBGItems()
        {
            try
            {
                ConfigHelper.UpdateNodeBackColorCache(GetStringFromColorItems(_bgItems, false));
            }
            catch (Exception e)
            {
                Logger.LogException("写入颜色缓存报错！", e);
            }
        }


        /// <summary>
        /// Writes the map background list by its fill colors.
        /// </summary>
        private void CacheMapItems()
        {
            try
            {
                ConfigHelper.UpdateMapBackColorCache(GetStringFromColorItems(_mapItems, false));
            }
            catch (Exception e)
            {
                Logger.LogException("写入颜色缓存报错！", e);
            }
        }


        /// <summary>
        /// Writes the line color list by its fill colors.
        /// </summary>
        private void CacheLineItems()
        {
            try
            {
                ConfigHelper.UpdateLineColorCache(GetStringFromColorItems(_lineItems, false));
            }
            catch (Exception e)
            {
                Logger.LogException("写入颜色缓存报错！", e);
            }
        }
    }
}
