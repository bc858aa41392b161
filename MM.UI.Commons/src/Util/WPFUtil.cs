using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MM.UI.Commons.Util
{
    public static class WPFUtil
    {
        /// <summary>
        /// The editions, numbered as in the AppType setting of App.config.
        /// </summary>
        public enum AppType
        {
            RensaTro,
            Local,
            StudentVersion,
            VersionFree,
        }

        /// <summary>
        /// The edition named by App.config's AppType setting; a missing setting reads as 0.
        /// </summary>
        public static AppType CurrentAppType()
        {
            return (AppType)Convert.ToInt32(ConfigurationManager.AppSettings["AppType"]);
        }

        /// <summary>
        /// A context menu entry. tag is kept in Tag for a handler shared by several entries; icon
        /// names an application resource, a Geometry or an ImageSource, drawn iconSize wide.
        /// </summary>
        public static MenuItem CreateMenuItem(string header, RoutedEventHandler click = null, object tag = null, string icon = null, double iconSize = 16)
        {
            var item = new MenuItem { Header = header, Tag = tag };
            if (click != null)
                item.Click += click;
            object resource = icon == null ? null : Application.Current?.TryFindResource(icon);
            if (resource is Geometry geometry)
                item.Icon = new Path { Data = geometry, Fill = Brushes.DimGray, Stretch = Stretch.Uniform, Width = iconSize, Height = iconSize };
            else if (resource is ImageSource image)
                item.Icon = new Image { Source = image, Width = iconSize, Height = iconSize };
            return item;
        }
    }
}
