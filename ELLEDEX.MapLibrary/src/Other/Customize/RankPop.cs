/*
 * Shows one reused popup at an offset from the main window, or from the map when there is no main
 * window, filled with the icons of the given kind. Clicking an icon closes the popup and passes
 * that icon's name to the callback. Each call rebuilds the content, so the click handlers and the
 * highlighted icon always come from that call's arguments.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Other.Customize
{
    /// <summary>
    /// Popup listing the icons of one kind at a point of the main window; a click hands the icon's
    /// name back and closes it. The current icon is marked.
    /// </summary>
    public class RankPop : Popup
    {
        private static RankPop sharedInstance;

        public static void ShowInPosition(ELLEDEX.MapLibrary.Map.MindMap map, Point position, IconVisualKindEnum kind, string selectedName, Action<string> selected)
        {
            if (sharedInstance == null)
            {
                // StaysOpen false closes the popup on any click outside it. Relative placement
                // makes the offsets set below count from the target's top-left corner.
                sharedInstance = new RankPop { StaysOpen = false, AllowsTransparency = true, Placement = PlacementMode.Relative };
            }
            var panel = new WrapPanel { MaxWidth = 200, Margin = new Thickness(4) };
            foreach (var icon in StaticIconResourceHelper.Instance.CategorifyByVisualRankKind(kind))
            {
                string name = icon.Key;
                var item = new Border
                {
                    Child = new Image { Source = icon.Value, Width = 20, Height = 20 },
                    Padding = new Thickness(3),
                    Background = name == selectedName ? Brushes.LightSkyBlue : Brushes.Transparent
                };
                item.MouseLeftButtonUp += (s, e) =>
                {
                    // The popup closes before the callback runs, so a callback that opens the
                    // popup again for another kind leaves it open.
                    sharedInstance.IsOpen = false;
                    selected?.Invoke(name);
                };
                panel.Children.Add(item);
            }
            sharedInstance.Child = new Border { Child = panel, Background = Brushes.White, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1) };
            sharedInstance.PlacementTarget = Application.Current?.MainWindow ?? (UIElement)map;
            sharedInstance.HorizontalOffset = position.X;
            sharedInstance.VerticalOffset = position.Y;
            sharedInstance.IsOpen = true;
        }
    }
}
