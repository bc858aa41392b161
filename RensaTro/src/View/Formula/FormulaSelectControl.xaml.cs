/*
 * Rebuilds a column of buttons for the current page, each showing its number and either plain text
 * or a rendered formula, then measures the control and returns its pixel size. LoadData starts the
 * shown list at page one and hands that size back through its ref arguments. ResponseHotkey either
 * picks the item with that number on the current page or turns the page and reports the new size
 * through UpdateSize. latexItems and pageIndex are the state that all three methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib.Controls;
using MM.UI.Commons.Tip;

namespace RensaTro.View.Formula
{
    /// <summary>
    /// The list inside the formula suggestion popup. Suggestions are shown nine to a page, so
    /// Ctrl+1 to Ctrl+9 pick one on the page shown and PageUp/PageDown (hotkeys 10 and 11) turn
    /// pages. A picked suggestion goes to the map through AssociateEvent.
    /// </summary>
    public partial class FormulaSelectControl : UserControl
    {
        /// <summary>
        /// Receives the measured size after a page turn, so the host can resize the popup to fit
        /// the new page.
        /// </summary>
        public delegate void UpdateSizeHandle(int width, int height);

        public UpdateSizeHandle UpdateSize;

        public delegate void AssociateFormCloseHandle();

        /// <summary>
        /// Raised by the close button; closing the popup is left to whoever set it.
        /// </summary>
        public AssociateFormCloseHandle AssociateFormClose;

        public delegate MindMessageResult CustomMessageBoxHandle(string title, string message, string button1, string button2, string button3);

        public CustomMessageBoxHandle CustomMessageBox;

        private const int PageSize = 9;

        /// <summary>
        /// LoadData replaces this reference with the caller's list, so later changes to that list
        /// show on the next page drawn.
        /// </summary>
        public List<Associate> latexItems = new List<Associate>();

        private int pageIndex;

        public FormulaSelectControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The incoming width and height are not read; ShowPage overwrites them with the measured
        /// size of the first page.
        /// </summary>
        public void LoadData(List<Associate> datas, ref int width, ref int height, bool isStudentVersion)
        {
            latexItems = datas;
            pageIndex = 0;
            ShowPage(out width, out height);
        }

        public void ResponseHotkey(int hotkey)
        {
            if (hotkey == 10 || hotkey == 11)
            {
                // Hotkey 10 gives the previous page and hotkey 11 the next.
                int page = pageIndex + (hotkey == 10 ? -1 : 1);
                // A turn past either end changes nothing and reports no size. For example, with 20
                // items the pages are 0 to 2, and from page 2 the next page would start at 27,
                // which is not below 20.
                if (page < 0 || page * PageSize >= latexItems.Count)
                {
                    return;
                }
                pageIndex = page;
                ShowPage(out int width, out int height);
                UpdateSize?.Invoke(width, height);
                return;
            }
            // Maps a number on the page to a list index. On page 1, hotkey 3 gives 9 + 3 - 1 = 11.
            // On a last page holding 3 items, hotkey 5 points past the end and is dropped.
            int index = pageIndex * PageSize + hotkey - 1;
            if (index < latexItems.Count)
            {
                Select(latexItems[index]);
            }
        }

        private void ShowPage(out int width, out int height)
        {
            itemPanel.Children.Clear();
            // Numbering restarts at 1 on each page, so the number shown matches the hotkey.
            int number = 1;
            foreach (var item in latexItems.Skip(pageIndex * PageSize).Take(PageSize))
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(new TextBlock { Text = number + ". ", VerticalAlignment = VerticalAlignment.Center });
                // Non-empty textData wins; otherwise the latex is rendered as a formula.
                if (string.IsNullOrEmpty(item.textData))
                {
                    row.Children.Add(new FormulaControl { Formula = item.latex });
                }
                else
                {
                    row.Children.Add(new TextBlock { Text = item.textData, VerticalAlignment = VerticalAlignment.Center });
                }
                var button = new Button
                {
                    Content = row,
                    Tag = item,
                    Background = System.Windows.Media.Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Focusable = false
                };
                // The handler reads the item back from the button's Tag.
                button.Click += (sender, e) => Select((Associate)((Button)sender).Tag);
                itemPanel.Children.Add(button);
                number++;
            }
            // Rounds up. 20 items give (20 + 8) / 9 = 3 pages, and no items give 0.
            int pageCount = (latexItems.Count + PageSize - 1) / PageSize;
            // The page counter, such as "2/3", shows only when there is more than one page.
            pageText.Text = pageCount > 1 ? (pageIndex + 1) + "/" + pageCount : "";

            // Measuring with unbounded space gives the content's natural size; Ceiling rounds it
            // up to whole pixels.
            Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            width = (int)Math.Ceiling(DesiredSize.Width);
            height = (int)Math.Ceiling(DesiredSize.Height);
        }

        private void Select(Associate associate)
        {
            // Only publishes the item; the popup is not closed here.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AssociateEvent>().Publish(associate);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            AssociateFormClose?.Invoke();
        }
    }
}
