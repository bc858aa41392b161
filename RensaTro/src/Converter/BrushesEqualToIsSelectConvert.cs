/*
 * Multi-binding converter that decides whether a colour picker item is shown as selected. It
 * expects exactly two values, the ColorPickerItem and the current colour; any other count, or a
 * first value that is not an item, yields false. Default-skin and clear items always count as
 * selected, while more-items never do.
 */
using RensaTro.Data.Setting;
using System;
using System.Linq;
using System.Windows.Data;

namespace RensaTro.Converter
{
    public class BrushesEqualToIsSelectConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Count() == 2)
            {
                if (values.First() is ColorPickerItem item)
                {
                    if (item.IsDefaultSkinColor)
                    {
                        return true;
                    }
                    else if (item.IsClearItem)
                    {
                        return true;
                    }
                    else if (!item.IsMoreItem)
                    {
                        if (item.ContentBrush != null)
                        {
                            // Color.ToString gives "#AARRGGBB", so opaque red becomes "#ffff0000"
                            // and matches a second value whose text is the same in any letter
                            // case.
                            var hex = item.ContentBrush.Color.ToString().ToLower();
                            if (values.Last() != null && hex == values.Last().ToString().ToLower())
                            {
                                return true;
                            }
                        }

                        // The border colour is compared as well, so a match on either brush
                        // selects the item.
                        if (item.BorderBrush != null)
                        {
                            var hex = item.BorderBrush.Color.ToString().ToLower();
                            if (values.Last() != null && hex == values.Last().ToString().ToLower())
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back is unsupported, so only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
