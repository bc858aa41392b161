/*
 * A dialog that shows four catalogs of LaTeX entries from FormulaDataProcessor and lets the user
 * toggle which ones belong to a formula group. ShowWithComplete wraps each catalog entry in a
 * LatexModel, marks the ones whose Latex already appears in the group, and opens the window
 * modally. Each left click on an item flips its IsAdded flag and its place in latexModels, then
 * refreshes that item's list box so the converters redraw the check image. Confirm turns the
 * chosen models into new FormulaItemModels and passes them to the handler. The two converters map
 * a model to its image resource path and its checked state to a visibility.
 */
using ELLEDEX.Business.Model.Formula;
using RensaTro.Data.Formula;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace RensaTro.View.Formula
{
    /// <summary>
    /// FormulaListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FormulaListWindow : Window
    {
        /// <summary>
        /// Holds the chosen entries in the order they were marked. Entries already in the group
        /// come first, by category (template, symbol, Greek, function), and later clicks are added
        /// at the end.
        /// </summary>
        List<LatexModel> latexModels = new List<LatexModel>();

        /// <summary>
        /// One collection per list box. Each catalog entry gets its own LatexModel, which is placed
        /// in exactly one of these collections.
        /// </summary>
        ObservableCollection<LatexModel> templateLatexModels = new ObservableCollection<LatexModel>();
        ObservableCollection<LatexModel> symbolLatexModels = new ObservableCollection<LatexModel>();
        ObservableCollection<LatexModel> greekLatexModels = new ObservableCollection<LatexModel>();
        ObservableCollection<LatexModel> functionLatexModels = new ObservableCollection<LatexModel>();

        public delegate void FormulaSelectComplete(List<FormulaItemModel> list);

        /// <summary>
        /// Set by ShowWithComplete and called only from the confirm button, and only when something
        /// is selected.
        /// </summary>
        private FormulaSelectComplete selectHandler;

        public FormulaListWindow()
        {
            InitializeComponent();
            // Each list box's ItemContainerStyle must already exist at this point, because an
            // EventSetter is added to it to route item presses to the toggle handler.
            SetupContainerStyle(templateListBox);
            SetupContainerStyle(symbolListBox);
            SetupContainerStyle(greekListBox);
            SetupContainerStyle(functionListBox);

            this.PreviewMouseWheel += FormulaListWindow_PreviewMouseWheel;
        }

        private void FormulaListWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls the outer scroll viewer by half the wheel delta and clamps the result to the
            // scrollable range. A standard notch of 120 moves it 60 units. Marking the event
            // handled keeps the inner list boxes from scrolling on their own.
            double dValue = Math.Abs(e.Delta / 2.0);
            double offset = 0.0;
            if (e.Delta > 0)
            {
                offset = Math.Max(0, scrollViewer.VerticalOffset - dValue);
            }
            else
            {
                offset = Math.Min(scrollViewer.ScrollableHeight, scrollViewer.VerticalOffset + dValue);
            }
            if (offset != scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(offset);
            }
            e.Handled = true;
        }

        private void SetupContainerStyle(ListBox listBox)
        {
            listBox.ItemContainerStyle.Setters.Add(new EventSetter(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(F_PreviewMouseLeftButtonDown)));
        }

        public void ShowWithComplete(FormulaGroupModel formulaGroupModel, FormulaSelectComplete handler)
        {
            // Without a group, the method returns and the window is never shown.
            if (formulaGroupModel == null)
            {
                return;
            }
            selectHandler = handler;
            List<FormulaItemModel> formulaItemModels = formulaGroupModel.FormulaItemModels;

            FormulaDataProcessor.GetInstance().TemplateItemModels.ForEach(templateItem => {
                LatexModel latexModel = new LatexModel();
                latexModel.SourceName = templateItem.SourceName;
                latexModel.Latex = templateItem.Latex;
                latexModel.Key = templateItem.Key;
                // An entry counts as already added when its Latex string exactly equals the Latex
                // of any item in the group. The first match marks it and adds it to latexModels
                // once.
                foreach (var subModel in formulaItemModels)
                {
                    if (subModel.Latex.Equals(templateItem.Latex))
                    {
                        latexModel.IsAdded = true;
                        latexModels.Add(latexModel);
                        break;
                    }
                }
                templateLatexModels.Add(latexModel);
            });

            FormulaDataProcessor.GetInstance().SymbolItemModels.ForEach(symbolItem => {
                LatexModel latexModel = new LatexModel();
                latexModel.SourceName = symbolItem.SourceName;
                latexModel.Latex = symbolItem.Latex;
                latexModel.Key = symbolItem.Key;
                foreach (var subModel in formulaItemModels)
                {
                    if (subModel.Latex.Equals(symbolItem.Latex))
                    {
                        latexModel.IsAdded = true;
                        latexModels.Add(latexModel);
                        break;
                    }
                }
                symbolLatexModels.Add(latexModel);
            });

            FormulaDataProcessor.GetInstance().GreekItemModels.ForEach(greekItem => {
                LatexModel latexModel = new LatexModel();
                latexModel.SourceName = greekItem.SourceName;
                latexModel.Latex = greekItem.Latex;
                latexModel.Key = greekItem.Key;
                foreach (var subModel in formulaItemModels)
                {
                    if (subModel.Latex.Equals(greekItem.Latex))
                    {
                        latexModel.IsAdded = true;
                        latexModels.Add(latexModel);
                        break;
                    }
                }
                greekLatexModels.Add(latexModel);
            });

            FormulaDataProcessor.GetInstance().FunctionItemModels.ForEach(functionItem => {
                LatexModel latexModel = new LatexModel();
                latexModel.SourceName = functionItem.SourceName;
                latexModel.Latex = functionItem.Latex;
                latexModel.Key = functionItem.Key;
                foreach (var subModel in formulaItemModels)
                {
                    if (subModel.Latex.Equals(functionItem.Latex))
                    {
                        latexModel.IsAdded = true;
                        latexModels.Add(latexModel);
                        break;
                    }
                }
                functionLatexModels.Add(latexModel);
            });

            templateListBox.ItemsSource = templateLatexModels;
            symbolListBox.ItemsSource = symbolLatexModels;
            greekListBox.ItemsSource = greekLatexModels;
            functionListBox.ItemsSource = functionLatexModels;

            // Blocks until the window closes. The handler is called during that time, from the
            // confirm button.
            this.ShowDialog();
        }

        private void F_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = (sender as ListBoxItem);
            LatexModel latexModel = listBoxItem.DataContext as LatexModel;

            if (listBoxItem == null || latexModel == null)
            {
                return;
            }

            // A model counts as selected if it is in latexModels or is flagged IsAdded. Clicking a
            // selected model removes it and clears the flag. Clicking an unselected one adds it
            // and sets the flag.
            if (latexModels.Contains(latexModel) || latexModel.IsAdded)
            {
                latexModels.Remove(latexModel);
                latexModel.IsAdded = false;
            }
            else
            {
                latexModels.Add(latexModel);
                latexModel.IsAdded = true;
            }
            // Only the list box holding the model is refreshed, so its converters run again and
            // show or hide the check image.
            if (templateLatexModels.Contains(latexModel))
            {
                templateListBox.Items.Refresh();
            }
            else if (symbolLatexModels.Contains(latexModel))
            {
                symbolListBox.Items.Refresh();
            }
            else if (greekLatexModels.Contains(latexModel))
            {
                greekListBox.Items.Refresh();
            }
            else if (functionLatexModels.Contains(latexModel))
            {
                functionListBox.Items.Refresh();
            }
        }

        private void SymbolBtn_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the window closes without calling the handler, so the caller
            // gets no result.
            if (latexModels != null && latexModels.Any())
            {
                List<FormulaItemModel> result = new List<FormulaItemModel>();
                latexModels.ForEach(latexModel =>
                {
                    FormulaItemModel itemModel = new FormulaItemModel();
                    // Every confirmed entry gets a new GUID identifier, including entries that
                    // were already in the group.
                    itemModel.Identifier = Guid.NewGuid().ToString();
                    itemModel.SourceName = latexModel.SourceName;
                    itemModel.Latex = latexModel.Latex;
                    itemModel.Key = latexModel.Key;
                    result.Add(itemModel);
                });
                selectHandler(result);
            }
            Close();
        }
    }

    /// <summary>
    /// Builds a resource path under FormulaKeyboard from the model's SourceName. The first
    /// substring match wins, in the order template, symbol, greekAlphabet, function. Anything else
    /// goes to Others. For example, "symbol_a.png" maps to
    /// "/RensaTro;component/Resource/Img/FormulaKeyboard/Symbol/symbol_a.png".
    /// </summary>
    public class LatexSourcImgPathConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LatexModel model = value as LatexModel;
            var sourceName = model.SourceName;
            var directoryPath = "/RensaTro;component/Resource/Img/FormulaKeyboard/";
            var filePathStr = string.Empty;
            if (sourceName.Contains("template"))
            {
                filePathStr = string.Format("{0}Template/{1}", directoryPath, sourceName);
            }
            else if (sourceName.Contains("symbol"))
            {
                filePathStr = string.Format("{0}Symbol/{1}", directoryPath, sourceName);
            }
            else if (sourceName.Contains("greekAlphabet"))
            {
                filePathStr = string.Format("{0}Greek/{1}", directoryPath, sourceName);
            }
            else if (sourceName.Contains("function"))
            {
                filePathStr = string.Format("{0}Function/{1}", directoryPath, sourceName);
            }
            else
            {
                filePathStr = string.Format("{0}Others/{1}", directoryPath, sourceName);
            }
            return filePathStr;
        }

        /// <summary>
        /// The binding is one-way, so converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns Visible when the bound model's IsAdded equals true and Collapsed otherwise. The
    /// dialog refreshes the list box after each toggle so this runs again.
    /// </summary>
    public class LatexCheckImgVisibleConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            LatexModel model = value as LatexModel;
            if (model.IsAdded == true)
            {
                return System.Windows.Visibility.Visible;
            }
            else
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The binding is one-way, so converting back is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
