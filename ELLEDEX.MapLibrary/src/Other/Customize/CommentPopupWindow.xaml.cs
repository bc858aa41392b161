/*
 * A window for editing one piece of text. The static PopupWindow creates it with the starting text
 * and a callback, shows it, and stores the given node on it. Confirm passes the text box's current
 * contents to the callback and closes the window; cancel closes it without calling back.
 */
using HandyControl.Tools;
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Effects;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.Constant.Enums;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Infrastructure;
using MM.UI.Commons;
using ELLEDEX.Business.Model;

namespace ELLEDEX.MapLibrary.Other.Customize
{
    public partial class CommentPopupWindow : Window
    {
        public Action<string> callBack { get; set; }
        public string ContentText { get; set; }
        public MindNormalNode normalNode { get; set; }

        /// <summary>
        /// Copies ContentText into the text box before showing, so ContentText must be set first;
        /// later changes to it don't reach the box.
        /// </summary>
        public void OpenWindow()
        {
            ContentTb.Text = ContentText;
            Show();
        }

        public CommentPopupWindow()
        {
            InitializeComponent();
        }

        public static void PopupWindow(string text,MindNormalNode mindNormalNode,Action<string> callback)
        {
            CommentPopupWindow popupWindow = new CommentPopupWindow()
            {
                callBack = callback,
                ContentText = text
            };
            popupWindow.OpenWindow();
            // The node is assigned after the window is already shown, so nothing run while showing
            // can see it.
            popupWindow.normalNode = mindNormalNode;
        }
        private void confirmBt_Click(object sender, RoutedEventArgs e)
        {
            // Passes the edited text, not the original ContentText; a null callback just skips the
            // call, and the window still closes.
            callBack?.Invoke(ContentTb.Text);
            Close();
        }
        private void cancelBt_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
