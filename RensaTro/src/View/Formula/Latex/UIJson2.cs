/*
 * Three UI descriptions, built either through constructors or from JSON: a text block, an image
 * and a stack panel. PanelJson keeps its children in a list, and its CreateView builds them
 * recursively in insertion order, so nested panels become nested StackPanels. Each element is
 * finally produced by a ViewUtils factory from the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace RensaTro.View.Formula.Latex
{
    public class TextBoxJson : UIJson
    {
        public string Text;
        public int FontSize = -1;
        public string Foreground = "#ff000000";
        public bool TextBlock = true;
        public bool Bold = false;
        public string Background = "Transparent";
        public int Alignment;

        public TextBoxJson(
            string Text = null,
            int FontSize = -1,
            string Foreground = "#ff000000",
            bool TextBlock = true,
            bool Bold = false,
            string Background = "Transparent",
            int Alignment = 0,
            string Margin = "0,0,0,0")
        {
            this.Text = Text;
            this.FontSize = FontSize;
            this.Foreground = Foreground;
            this.TextBlock = TextBlock;
            this.Bold = Bold;
            this.Background = Background;
            this.Alignment = Alignment;
            this.Margin = Margin;
        }

        /// <summary>
        /// The explicit casts from JToken throw when an int or bool key is missing. Margin is not
        /// read, so it keeps the constructor's value.
        /// </summary>
        public override bool InitFromJObject(JObject jObject)
        {
            Text = (string)jObject["Text"];
            FontSize = (int)jObject["FontSize"];
            Foreground = (string)jObject["Foreground"];
            TextBlock = (bool)jObject["TextBlock"];
            Bold = (bool)jObject["Bold"];
            Background = (string)jObject["Background"];
            Alignment = (int)jObject["Alignment"];
            return true;
        }

        public override UIElement CreateView()
        {
            return ViewUtils.CreateTextBlock(Text, FontSize, Foreground, TextBlock, Bold, Background, Alignment, Margin);
        }
    }

    public class ImageJson : UIJson
    {
        public string URI;
        public int Kind = 1;
        public double Scale = 1.0;

        public ImageJson(
            string URI = null,
            int Kind = 1,
            double Scale=1.0,
            String Margin = "0,0,0,0")
        {
            this.URI = URI;
            this.Kind = Kind;
            this.Scale = Scale;
            this.Margin = Margin;
        }

        public override bool InitFromJObject(JObject jObject)
        {
            URI = (string)jObject["URI"];
            Kind = (int)jObject["Kind"];
            Scale = (double)jObject["Scale"];
            Margin = (string)jObject["Margin"];
            return true;
        }

        public override UIElement CreateView()
        {
            // Kind is cast directly to UriKind; the default of 1 is UriKind.Absolute, which
            // matches pack URIs.
            return ViewUtils.CreateImage(URI, (UriKind)Kind, Scale, Margin);
        }
    }

    public class PanelJson : UIJson
    {
        public int Width;
        public int Height;
        public int Orientation = 1;
        public string Background = "Transparent";
        /// <summary>
        /// Children are not part of the JSON that InitFromJObject reads; they can only be added
        /// through AddUIJson.
        /// </summary>
        protected List<UIJson> ChildRen = new List<UIJson>();

        public PanelJson(
            int Orientation = 1,
            int Width = -1,
            int Height = -1,
            string Background = "Transparent",
            string Margin = "0,0,0,0")
        {
            this.Orientation = Orientation;
            this.Width = Width;
            this.Height = Height;
            this.Background = Background;
            this.Margin = Margin;

        }

        /// <summary>
        /// Like TextBoxJson, this leaves Margin and the child list unchanged.
        /// </summary>
        public override bool InitFromJObject(JObject jObject)
        {
            Orientation = (int)jObject["Orientation"];
            Width = (int)jObject["Width"];
            Height = (int)jObject["Height"];
            Background = (string)jObject["Background"];
            return true;
        }

        public void AddUIJson(UIJson json)
        {
            ChildRen.Add(json);
        }

        public override UIElement CreateView()
        {
            StackPanel panel = ViewUtils.CreateStackPanel(Orientation, Width, Height, Background, Margin);

            foreach (var child in ChildRen)
            {
                // Children are created together with the parent, so a PanelJson must be fully
                // populated before CreateView is called.
                UIElement ui = child.CreateView();
                panel.Children.Add(ui);
            }
            return panel;
        }
    }
}
