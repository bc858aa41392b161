/*
 * Builds one help section: a bold title row with a leading icon, an optional hand-built
 * explanation panel for two specific section IDs, and an optional table of the section's entries.
 * The constructor assembles the title through a PanelJson tree, then calls CreateStackPanel, then
 * picks a table class by the section's Style when the shared LatexHelp store has entries for this
 * ID. AddToView adds the pieces to a host panel in that same order. GetHeight and UpdatePosition
 * read layout results, so they give meaningful values only after the host has been measured and
 * arranged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RensaTro.Data.Formula;

namespace RensaTro.View.Formula.Latex
{
    public class LatexHelpSubItemView : LatexHelpBaseView
    {
        /// <summary>
        /// Pack URI prefix for help images inside the application assembly; every ImageJson here
        /// pairs it with Kind 1, which becomes UriKind.Absolute when cast.
        /// </summary>
        public static readonly string HelpPath = "pack://application:,,,/RensaTro;component/Resource/Img/Help/";
        /// <summary>
        /// Bottom margin under the title and explanation panels; TableMargin leaves one unit more
        /// below the table.
        /// </summary>
        public static readonly string Margin = "0,0,0,14";
        public static readonly string TableMargin = "0,0,0,15";
        
        public static readonly int DefaultFontSize = 15;

        public static readonly string ImageMarginH = "0,0,4,0";
        public static readonly string ImageMargin = "4,0,4,0";

        public static readonly string TextKeyColor = "#F5EFC1";
        public static readonly string TextKeyUnderlineColor = "#B7A419";

        /// <summary>
        /// Placeholder shown in both cells of the blank slot that pads a two-per-row table with an
        /// odd number of entries.
        /// </summary>
        public static readonly string TextItemEmpty = "-";

        public readonly StackPanel Panel;
        public readonly StackPanel Title;
        public readonly LatexHelpTableView Table;
        public readonly LatexHelpSubItem Data;
        

        public LatexHelpSubItemView(LatexHelpSubItem item)
        {
            Data = item;
            ID = item.ID;

            // Entries are fetched here only to decide whether a table is needed; each table class
            // fetches them again itself.
            var items = LatexHelp.ShareInstance().getItems(item.ID);

            // Title
            PanelJson panelJson = new PanelJson(0, -1, -1);
            panelJson.Margin = Margin;
            panelJson.AddUIJson(new ImageJson(HelpPath + "pop_point_icon.png", 1, 1.0, ImageMarginH));
            var text = new TextBoxJson(
                item.Title,
                DefaultFontSize,
                "#ff000000",
                true,
                false,
                "Transparent");
            {
                // Bold is passed as false to the constructor above and switched on here, so only
                // the title text is bold.
                text.Bold = true;
            }
            panelJson.AddUIJson(text);

            // The cast holds because PanelJson.CreateView returns the StackPanel made by
            // ViewUtils.CreateStackPanel.
            Title = (StackPanel) panelJson.CreateView();

            // Null for every section except IDs 61 and 60; AddToView and GetHeight check for that.
            Panel = CreateStackPanel(item);

            // Table
            if (items.Count > 0)
            {
                // Style 1 selects the two-entries-per-row layout; any other value falls back to
                // the three-column layout. With no entries, Table stays null.
                if (Data.Style == 1)
                {
                    Table = new LatexHelpTableView1(item);
                }
                else
                {
                    Table = new LatexHelpTableView2(item);
                }
            }
        }

        /// <summary>
        /// Returns a hand-composed row of text and key images for section 61, a stack of three
        /// lines for section 60, and null for any other ID. Images and text appear in the order
        /// they are added, because PanelJson.CreateView adds children in list order.
        /// </summary>
        protected StackPanel CreateStackPanel(LatexHelpSubItem item)
        {
            if (item.ID==61)
            {
                PanelJson panelJson = new PanelJson(0, -1, -1);
                panelJson.Margin = Margin;
                panelJson.AddUIJson(new ImageJson(HelpPath + "superscript_1.png", 1, 1.0, ImageMarginH));
                panelJson.AddUIJson(new TextBoxJson(
                    "表示上标，快捷键",
                        DefaultFontSize,
                        "#ff000000",
                        true,
                        false,
                        "Transparent"));//“^”

                panelJson.AddUIJson(new ImageJson(HelpPath + "superscript_2.png", 1, 1.0, ImageMargin));
                panelJson.AddUIJson(new TextBoxJson(
                    "；",
                        DefaultFontSize,
                        "#ff000000",
                        true,
                        false,
                        "Transparent"));//“；”
                panelJson.AddUIJson(new ImageJson(HelpPath + "superscript_3.png", 1, 1.0, ImageMargin));
                panelJson.AddUIJson(new TextBoxJson(
                    "表示下标，快捷键",
                        DefaultFontSize,
                        "#ff000000",
                        true,
                        false,
                        "Transparent"));//“_”

                panelJson.AddUIJson(new ImageJson(HelpPath + "superscript_4.png", 1, 1.0, ImageMargin));
                StackPanel view = (StackPanel) panelJson.CreateView();
                // Left alignment keeps the row from taking the default stretch across the host's
                // width.
                view.HorizontalAlignment = HorizontalAlignment.Left;
                return view;
            }
            else if (item.ID == 60)//模式下面的解释
            {

                // The outer panel gets three children: the panelC1 row, the panelC2 row and a
                // final text line.
                PanelJson panelJson = new PanelJson(1, -1, -1);
                panelJson.Margin = Margin;

                PanelJson panelC1 = new PanelJson(0, -1, -1);
                panelC1.Margin = Margin;
                panelC1.AddUIJson(new TextBoxJson(
                        "快捷键",
                        DefaultFontSize,
                        "#ff000000",
                        true,
                        false,
                        "Transparent"));
                panelC1.AddUIJson(new ImageJson(HelpPath + "formula_1.png", 1, 1.0, ImageMargin));//【·】
                panelC1.AddUIJson(new TextBoxJson(
                    "开启公式模式；",
                    DefaultFontSize,
                    "#ff000000",
                    true,
                    false,
                    "Transparent"));
                panelC1.AddUIJson(new ImageJson(HelpPath + "formula_2.png", 1, 1.0, ImageMargin));//【ESC】
                panelC1.AddUIJson(new TextBoxJson(
                    "退出公式模式",
                    DefaultFontSize,
                    "#ff000000",
                    true,
                    false,
                    "Transparent"));
                panelJson.AddUIJson(panelC1);

                PanelJson panelC2 = new PanelJson(0, -1, -1);
                panelC2.Margin = Margin;
                panelC2.AddUIJson(new TextBoxJson(
                    "画布右侧点击开启/关闭按钮",
                    DefaultFontSize,
                    "#ff000000",
                    true,
                    false,
                    "Transparent"));
                panelC2.AddUIJson(new ImageJson(HelpPath + "formula_3.png", 1, 1.0, ImageMargin));
                panelJson.AddUIJson(panelC2);
                
                TextBoxJson textBoxJson = new TextBoxJson(
                    "菜单—编辑—公式模式—打开/关闭",
                    DefaultFontSize,
                    "#ff000000",
                    true,
                    false,
                    "Transparent");
                
                panelJson.AddUIJson(textBoxJson);
                StackPanel panel3 = (StackPanel)panelJson.CreateView();
                panel3.HorizontalAlignment = HorizontalAlignment.Left;
                return panel3;
            }
            return null;
        }

        public override void AddToView(StackPanel panel)
        {
            // The title, the explanation panel and the table's grid all become direct children of
            // the same host panel, in that order.
            panel.Children.Add(Title);
            if (Panel != null)
            {
                panel.Children.Add(Panel);
            }
            if (Table != null)
            {
                Table.AddToView(panel);
            }
        }

        public override System.Windows.Point UpdatePosition(System.Windows.Media.Visual panel)
        {
            // TransformToAncestor throws if the given visual is not an ancestor of Title, so the
            // caller must pass a container this section has already been added to.
            GeneralTransform transform = Title.TransformToAncestor(panel);
            // The title's top-left corner in the ancestor's coordinates is stored as the section's
            // position.
            this.Position = transform.Transform(new Point(0, 0));

            return Position;
        }

        public override double GetHeight()
        {
            // Sums ActualHeight values, which stay zero until layout has run; margins are not
            // included.
            double height = Title.ActualHeight;
            if (Panel != null)
            {
                height += Panel.ActualHeight;
            }
            if (Table != null)
            {
                height += Table.Table.ActualHeight;
            }
            return height;
        }

        public override LatexHelpBaseView GetView(long ID)
        {
            // A sub-item answers only for its own ID and returns null otherwise, so a caller can
            // try other views.
            if (ID == Data.ID)
            {
                return this;
            }
            return null;
        }
    }
}
