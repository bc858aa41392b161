/*
 * Pops up one shared window beside a mind-map node's text editor so the user can link the current
 * text to another node found by search or to a URI. ShowWithNode stores the node and any existing
 * link, places the window, prefills the input and shows it. Each edit of the input rebuilds the
 * suggestions, or enables confirm when the text is a URI. Picking or clicking a suggestion, or
 * confirming, calls a LinkBind overload and then HideAssociate, which resets state for the next
 * use. ShowWithNode must run first, since the handlers read AssociateNode.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Mind.FormulaLib.Visuals;
using MM.UI.Commons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ELLEDEX.MapLibrary.Node;

namespace RensaTro.View.Other
{
    /// <summary>
    /// LinkNodeAssociateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LinkNodeAssociateWindow : Window
    {
        /// <summary>
        /// Node whose editor receives the link; set by ShowWithNode and read by the input handler
        /// and both LinkBind overloads.
        /// </summary>
        private MindNormalNode AssociateNode;
        /// <summary>
        /// Link already on the text when the window opened, or null; non-null makes LinkBind edit
        /// that link instead of adding one. Cleared by HideAssociate.
        /// </summary>
        private LinkModel sourceLinkModel;
        private static LinkNodeAssociateWindow _instance;
        /// <summary>
        /// Creates the window on first call and returns the same instance afterwards, so its fields
        /// carry over between uses until HideAssociate resets them.
        /// </summary>
        public static LinkNodeAssociateWindow GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LinkNodeAssociateWindow();
            }
            return _instance;
        }
        /// <summary>
        /// The list box is bound to this collection, so clearing or adding here updates the visible
        /// suggestions directly.
        /// </summary>
        private ObservableCollection<LinkAssociateModel> linkAssociateModels = new ObservableCollection<LinkAssociateModel>();
        public LinkNodeAssociateWindow()
        {
            InitializeComponent();
            linkAssociateListBox.ItemsSource = linkAssociateModels;
            linkInputBox.TextChanged += LinkInputBox_TextChanged;
            linkAssociateListBox.SelectionChanged += LinkAssociateListBox_SelectionChanged;
        }
        /// <summary>
        /// Hides and resets the popup whenever it loses activation.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HideAssociate();
        }

        /// <summary>
        /// Selection also changes to null when the list is cleared, so the null check stops a bind
        /// in that case.
        /// </summary>
        private void LinkAssociateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LinkAssociateModel selectedModel = linkAssociateListBox.SelectedItem as LinkAssociateModel;
            if (selectedModel != null)
            {
                string inputText = linkInputBox.Text;
                LinkBind(inputText, selectedModel);
                HideAssociate();
            }
        }

        /// <summary>
        /// Returns early for a null node or one without a map, since placement needs the map to
        /// convert coordinates.
        /// </summary>
        public void ShowWithNode(MindNormalNode node, LinkModel linkModel)
        {
            if (node == null)
            {
                return;
            }
            if (node.Map == null)
            {
                return;
            }
            sourceLinkModel = linkModel;
            ConfirmButton.IsEnabled = false;
            AssociateNode = node;
            var editRect = AssociateNode.GetEditArea();
            var point = AssociateNode.Map.ConvertMapPointToScreen(editRect.Location);
            // Keeps the window inside the work area: with a 1920-wide area, a 400-wide window and
            // point.X 1700, 2100 exceeds 1920, so Left becomes 1520.
            if (point.X + this.Width > SystemParameters.WorkArea.Width)
            {
                Left = SystemParameters.WorkArea.Width - this.Width;
            }
            else
            {
                Left = point.X;
            }
            // Goes 5 units below the edit area, or 5 units above it when the space below would run
            // past the bottom of the work area.
            if (point.Y + AssociateNode.Height + this.Height + 5 > SystemParameters.WorkArea.Height)
            {
                Top = point.Y - this.Height - 5;
            }
            else
            {
                Top = point.Y + editRect.Height + 5;
            }
            var editor = node.TextEditor;
            // With a table active, the active cell's editor holds the selection and replaces the
            // node editor; both LinkBind overloads repeat this choice.
            VisualTable visualTable = editor.ActiveVisual as VisualTable;
            if (visualTable != null)
            {
                editor = visualTable.ActiveCell.Editor;
            }
            var focusRange = editor.GetSelectionRange();
            if (focusRange.Length > 0)//选中部分文字
            {
                string selectText = editor.GetText().Substring(focusRange.Location, focusRange.Length);
                // An existing link's path, or else its URI, replaces the selected text as the
                // prefill.
                if (sourceLinkModel != null)
                {
                    if (!string.IsNullOrEmpty(sourceLinkModel.LinkPath))
                    {
                        selectText = sourceLinkModel.LinkPath;
                    }
                    else if (!string.IsNullOrEmpty(sourceLinkModel.LinkUri))
                    {
                        selectText = sourceLinkModel.LinkUri;
                    }
                }
                // Line breaks are dropped so the value can be searched or checked as a URI.
                selectText = selectText.Replace("\r", "").Replace("\n", "");
                linkInputBox.Text = selectText;
                linkInputBox.SelectionStart = linkInputBox.Text.Length;
            }
            if (sourceLinkModel != null)
            {
                string path = sourceLinkModel.LinkPath;
                if (!string.IsNullOrEmpty(path))
                {
                    var showPath = LinkNodeManager.GetInstance().GetBriefLinkPath(path);
                    ExistLinkNodePathTextBlock.Text = showPath;
                }
                else
                {
                    ExistLinkNodePathTextBlock.Text = sourceLinkModel.LinkUri;
                }
                ExistLinkStackPanel.Visibility = Visibility.Visible;
            }
            else
            {
                ExistLinkStackPanel.Visibility = Visibility.Collapsed;
            }
            Show();
            Topmost = true;
            Keyboard.Focus(linkInputBox);
        }
        public void HideAssociate()
        {
            Hide();
            sourceLinkModel = null;
            ConfirmButton.IsEnabled = false;
            linkInputBox.Text = string.Empty;
        }

        /// <summary>
        /// Every change disables confirm and rebuilds the suggestions; empty input leaves the list
        /// empty and shows the no-match tip.
        /// </summary>
        private void LinkInputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConfirmButton.IsEnabled = false;
            string searchStr = linkInputBox.Text;
            if (string.IsNullOrEmpty(searchStr))
            {
                linkAssociateModels.Clear();
            }
            else
            {
                linkAssociateModels.Clear();
                if (searchStr.LastOrDefault().Equals('。'))
                {
                    searchStr = searchStr.Remove(searchStr.Length - 1);
                    searchStr = searchStr.Insert(searchStr.Length, ".");
                    linkInputBox.Text = searchStr;
                    linkInputBox.SelectionStart = linkInputBox.Text.Length;
                    return;
                }
                // URI text can only be confirmed; any other text is searched against node texts
                // together with the associated node's model.
                if (LinkNodeManager.GetInstance().CheckTargetStringIsUri(searchStr))
                {
                    ConfirmButton.IsEnabled = true;
                }
                else
                {
                    var sourceModel = AssociateNode.NodeModel;
                    var matchModels = LinkNodeManager.GetInstance().SearchNodeTextMatchedNodes(searchStr, sourceModel);
                    foreach (var model in matchModels)
                    {
                        linkAssociateModels.Add(model);
                    }
                }
            }
            if (linkAssociateModels.Count > 0)
            {
                linkAssociateListBox.Visibility = Visibility.Visible;
                noAssociateTips.Visibility = Visibility.Collapsed;
            }
            else
            {
                linkAssociateListBox.Visibility = Visibility.Collapsed;
                noAssociateTips.Visibility = Visibility.Visible;
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var linkAssociateModel = (sender as TextBlock).DataContext as LinkAssociateModel;
            if (linkAssociateModel != null)
            {
                string inputText = linkInputBox.Text;
                LinkBind(inputText, linkAssociateModel);
                HideAssociate();
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            string url = linkInputBox.Text;
            // Non-URI text is ignored, but the window still hides.
            if (LinkNodeManager.GetInstance().CheckTargetStringIsUri(url))
            {
                // The URL serves as both the fallback link name and the target; a selection in the
                // editor replaces the name.
                LinkBind(url, url);
            }
            HideAssociate();
        }

        /// <summary>
        /// Builds a link to the chosen node and applies it to the node editor or active table cell;
        /// the link text is the selected text if any, otherwise the typed input.
        /// </summary>
        private void LinkBind(string inputText, LinkAssociateModel linkAssociateModel)
        {
            if (linkAssociateModel == null)
            {
                return;
            }
            var editor = AssociateNode.TextEditor;
            VisualTable visualTable = editor.ActiveVisual as VisualTable;
            if (visualTable != null)
            {
                editor = visualTable.ActiveCell.Editor;
            }
            var focusRange = editor.GetSelectionRange();
            string linkNameContent = inputText;
            if (focusRange.Length > 0)//选中部分文字
            {
                linkNameContent = editor.GetText().Substring(focusRange.Location, focusRange.Length);
            }
            var insertRange = new Range(0, 0);
            var linkModel = LinkNodeManager.GetInstance().GenerateNodeLinkForSourceNode(insertRange, linkNameContent, linkAssociateModel.NodeModel);
            if (AssociateNode != null)
            {
                // An existing link is updated through LinkEdit; otherwise LinkBind adds a new one,
                // told whether the node is in editing mode.
                if (sourceLinkModel != null)
                {
                    editor.LinkEdit(linkModel);
                }
                else
                {
                    editor.LinkBind(linkModel, AssociateNode.IsEditing);
                }
            }
        }

        /// <summary>
        /// Same steps as the node overload, but the link model is generated for a URL target.
        /// </summary>
        private void LinkBind(string inputText, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            var editor = AssociateNode.TextEditor;
            VisualTable visualTable = editor.ActiveVisual as VisualTable;
            if (visualTable != null)
            {
                editor = visualTable.ActiveCell.Editor;
            }
            var focusRange = editor.GetSelectionRange();
            string linkNameContent = inputText;
            if (focusRange.Length > 0)//选中部分文字
            {
                linkNameContent = editor.GetText().Substring(focusRange.Location, focusRange.Length);
            }
            var insertRange = new Range(0, 0);
            var linkModel = LinkNodeManager.GetInstance().GenerateNodeLinkForUrl(insertRange, linkNameContent, url);
            if (AssociateNode != null)
            {
                if (sourceLinkModel != null)
                {
                    editor.LinkEdit(linkModel);
                }
                else
                {
                    editor.LinkBind(linkModel, AssociateNode.IsEditing);
                }
            }
        }
    }
}
