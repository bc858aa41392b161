/*
 * Builders that make WPF elements from compact string arguments. Grids are built from
 * comma-separated pixel lists, and borders, text blocks, images, buttons and stack panels from
 * colour and thickness strings. The extension helpers parse those strings, and a recursive search
 * collects elements through nested StackPanels. Parsing uses int.Parse, ColorConverter and
 * ThicknessConverter, so a malformed string throws instead of being skipped. In the element
 * builders, a null or empty style string leaves the WPF default in place.
 */
using RensaTro.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RensaTro.View.Formula.Latex
{
    public static class ViewUtils
    {
        /// <summary>
        /// Each comma-separated entry becomes one fixed-pixel row or column. For example, ("30,20",
        /// "100,50,50") gives rows of 30 and 20 and columns of 100, 50 and 50. An empty string or a
        /// star value such as "*" makes int.Parse throw.
        /// </summary>
        public static Grid CreateGrid(string strRowHeights, string nColumnWidths)
        {
            Grid grid = new Grid();
            //分割行列
            int[] rowHs = strRowHeights.ToIntArray();
            for (int i = 0; i < rowHs.Length; i++)
            {
                RowDefinition row1 = new RowDefinition();
                row1.Height = new GridLength(rowHs[i]);
                grid.RowDefinitions.Add(row1);
            }

            int[] colWs = nColumnWidths.ToIntArray();
            for (int i = 0; i < colWs.Length; i++)
            {
                ColumnDefinition col1 = new ColumnDefinition();
                col1.Width = new GridLength(colWs[i]);
                grid.ColumnDefinitions.Add(col1);
            }

            return grid;
        }

        /// <summary>
        /// All nRows rows share the height parsed from strRow, and an nRows of 0 or less adds no
        /// rows.
        /// </summary>
        public static Grid CreateGrid(string strRow, int nRows, string nColumnWidths)
        {
            Grid grid = new Grid();
            //分割行列
            int h = int.Parse(strRow);
            for (int i = 0; i < nRows; i++)
            {
                RowDefinition row1 = new RowDefinition();
                row1.Height = new GridLength(h);
                grid.RowDefinitions.Add(row1);
            }

            int[] colWs = nColumnWidths.ToIntArray();
            for (int i = 0; i < colWs.Length; i++)
            {
                ColumnDefinition col1 = new ColumnDefinition();
                col1.Width = new GridLength(colWs[i]);
                grid.ColumnDefinitions.Add(col1);
            }

            return grid;
        }

        /// <summary>
        /// Adds one leading row of height strRow, then nRows copies of the strRowReapeat pattern.
        /// For example, ("40", "20,10", 2, "100") gives rows 40, 20, 10, 20, 10 and one column of
        /// 100.
        /// </summary>
        public static Grid CreateGrid2(string strRow, string strRowReapeat, int nRows, string nColumnWidths)
        {
            Grid grid = new Grid();
            //分割行列
            int h = int.Parse(strRow);

            {
                // The bare block only scopes row1, so the loop below can reuse the name.
                RowDefinition row1 = new RowDefinition();
                row1.Height = new GridLength(h);
                grid.RowDefinitions.Add(row1);
            }

            int[] repeatW = strRowReapeat.ToIntArray();

            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < repeatW.Length; j++)
                {
                    RowDefinition row1 = new RowDefinition();
                    row1.Height = new GridLength(repeatW[j]);
                    grid.RowDefinitions.Add(row1);
                }
            }

            int[] colWs = nColumnWidths.ToIntArray();
            for (int i = 0; i < colWs.Length; i++)
            {
                ColumnDefinition col1 = new ColumnDefinition();
                col1.Width = new GridLength(colWs[i]);
                grid.ColumnDefinitions.Add(col1);
            }

            return grid;
        }


        /// <summary>
        /// Grid clamps a row or column index past the last definition to the last one.
        /// </summary>
        public static void AddChild(this Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        /// <summary>
        /// int.Parse accepts whitespace around a number, so "1, 2" gives [1, 2]. An empty entry
        /// such as "1,,2" throws FormatException, and a null str throws before the split.
        /// </summary>
        public static int[] ToIntArray(this string str, char sep = ',')
        {
            string[] s = str.Split(sep);
            int[] a = new int[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                a[i] = int.Parse(s[i]);
            }
            return a;
        }

        public static Color ToColor(this string str)
        {
            // Accepts any form ColorConverter reads, such as named colours or #RGB, #ARGB, #RRGGBB
            // and #AARRGGBB hex. Unreadable text throws.
            return (Color)ColorConverter.ConvertFromString(str);
        }

        public static Brush ToBrush(this string str)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(str));
        }

        public static Thickness ToThickness(this string str)
        {
            // ThicknessConverter takes one, two or four comma-separated lengths. For example, "5"
            // sets all sides, and "1,2,3,4" sets left, top, right and bottom.
            ThicknessConverter c = new ThicknessConverter();
            return (Thickness)c.ConvertFromString(str);
        }

        public static Thickness ToMargin(this string str)
        {
            // Parses exactly like ToThickness; the separate name only marks the use.
            ThicknessConverter c = new ThicknessConverter();
            return (Thickness)c.ConvertFromString(str);
        }

        /// <summary>
        /// With the defaults, the border is light grey on a transparent background. A null or empty
        /// Thickness leaves BorderThickness at its default of zero, so no border is drawn.
        /// </summary>
        public static Border CreateBorder(string Thickness, string Brush = "#cccccc", string Background = "Transparent")
        {
            Border border = new Border();
            if (!string.IsNullOrEmpty(Thickness))
            {
                border.BorderThickness = Thickness.ToThickness();
            }
            if (!string.IsNullOrEmpty(Brush))
            {
                border.BorderBrush = Brush.ToBrush();
            }
            if (!string.IsNullOrEmpty(Background))
            {
                border.Background = Background.ToBrush();
            }

            return border;
        }

        /// <summary>
        /// Alignment is cast straight to HorizontalAlignment, so the default 1 means Center (0
        /// Left, 2 Right, 3 Stretch). Null text becomes an empty string, and that value goes into
        /// both Text and SrcText.
        /// </summary>
        public static SelectableTextBlock CreateTextBlock(string Text, int FontSize, string Foreground = "#ff000000", bool bTextBlock = false, bool bBold = false, string Background = "Transparent", int Alignment = 1,
            string Margin = null)
        {
            SelectableTextBlock textblock = new SelectableTextBlock();
            if (string.IsNullOrEmpty(Text)) Text = "";
            textblock.Text = Text;
            textblock.SrcText = Text;
            textblock.FontSize = FontSize;
            textblock.HorizontalAlignment = (HorizontalAlignment)Alignment;
            textblock.VerticalAlignment = VerticalAlignment.Center;
            if (bBold) textblock.FontWeight = FontWeights.Bold;

            if (!string.IsNullOrEmpty(Foreground))
            {
                textblock.Foreground = Foreground.ToBrush();
            }
            if (!string.IsNullOrEmpty(Background))
            {
                textblock.Background = Background.ToBrush();
            }

            if (!string.IsNullOrEmpty(Margin))
            {
                textblock.Margin = Margin.ToMargin();
            }

            return textblock;
        }


        public static Image CreateImage(string uriString, UriKind uriKind = UriKind.Absolute, double Scale = 1.0, string Margin = null)
        {
            Image image = new Image();
            Uri uri = new Uri(uriString, uriKind);
            image.Source = new BitmapImage(uri as Uri);

            // The size is the bitmap's width and height in device-independent units times Scale.
            // For example, a 200x100 image at 96 DPI with Scale 0.5 becomes 100x50.
            image.Width = image.Source.Width*Scale;
            image.Height = image.Source.Height * Scale;
            image.VerticalAlignment = VerticalAlignment.Center;
            image.HorizontalAlignment = HorizontalAlignment.Left;

            if (!string.IsNullOrEmpty(Margin))
            {
                image.Margin = Margin.ToMargin();
            }


            return image;
        }

        /// <summary>
        /// With the defaults, the button has black text on a transparent background, with no border
        /// or padding. Text becomes the Content as given.
        /// </summary>
        public static Button CreateButton(string Text, int FontSize, string Foreground = "#ff000000", string Background = "Transparent", string BorderThickness = "0,0,0,0",
            string Padding = "0,0,0,0", string Margin = null)
        {
            Button button = new Button();
            button.Content = Text;
            button.FontSize = FontSize;

            if (!string.IsNullOrEmpty(Foreground))
            {
                button.Foreground = Foreground.ToBrush();
            }
            if (!string.IsNullOrEmpty(BorderThickness))
            {
                button.BorderThickness = BorderThickness.ToThickness();
            }
            if (!string.IsNullOrEmpty(Padding))
            {
                button.Padding = Padding.ToThickness();
            }

            if (!string.IsNullOrEmpty(Background))
            {
                button.Background = Background.ToBrush();
            }

            if (!string.IsNullOrEmpty(Margin))
            {
                button.Margin = Margin.ToMargin();
            }

            return button;
        }

        /// <summary>
        /// Ori is cast to Orientation, so 0 is Horizontal and 1 Vertical. A Width or Height of 0 or
        /// less leaves that size unset, so the panel sizes to its content.
        /// </summary>
        public static StackPanel CreateStackPanel(int Ori, int Width, int Height, string Background = "#00000000", string Margin = null)
        {
            StackPanel panel = new StackPanel();

            if (Width > 0)
            {
                panel.Width = Width;
            }
            if (Height > 0)
            {
                panel.Height = Height;
            }

            if (!string.IsNullOrEmpty(Background))
            {
                panel.Background = Background.ToBrush();
            }

            panel.Orientation = (Orientation)Ori;

            if (!string.IsNullOrEmpty(Margin))
            {
                panel.Margin = Margin.ToMargin();
            }

            return panel;
        }


        /// <summary>
        /// Matches on the runtime type's simple name, so a derived type does not match the name of
        /// its base class. The search descends only into StackPanel children, so matches inside a
        /// Grid or Border within the tree are not found. Results are appended to listChild, which
        /// the caller owns.
        /// </summary>
        public static void GetChildByClassName(this StackPanel root, string clsName,List< UIElement> listChild)
        {
            if (root.GetType().Name == clsName)
            {
                listChild.Add(root);
            }

            if (root.Children.Count == 0)
            {
                return;
            }
            foreach (UIElement child in root.Children)
            {
                if (child.GetType().Name == clsName)
                {
                    listChild.Add(child);
                }
                if (child is StackPanel)
                {
                    GetChildByClassName(child as StackPanel, clsName, listChild);
                }
            }
        }
    }
}
