/*
 * Builds a grouped icon picker from the shared icon resource list and announces the icon the user
 * picks. On load, each resource key is split on underscores: the second part names an
 * IconVisualKindEnum group and the third names the image. The groups become IconKind entries with
 * a localized label and are bound to lbImages. IsIconOrClip decides which kinds are kept. A
 * mouse-up on an image recovers its key from the image source and publishes the kind and image
 * name through the event aggregator.
 */
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Helper;
using MM.UI.Commons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.RightView
{
    public partial class IconSelectPage : UserControl
    {
        public static readonly DependencyProperty ImageSizesWidthProperty =
            DependencyProperty.Register("ImageSizesWidth", typeof(int), typeof(IconSelectPage), new PropertyMetadata(0));

        public static readonly DependencyProperty ImageSizesHeightProperty =
            DependencyProperty.Register("ImageSizesHeight", typeof(int), typeof(IconSelectPage), new PropertyMetadata(0));

        public IconSelectPage()
        {
            this.InitializeComponent();
            // Building the list in Loaded means an IsIconOrClip value set after construction is
            // already in place when the groups are filtered.
            this.Loaded += IconSelectPage_Loaded;
        }

        public int ImageSizesWidth
        {
            get { return (int)GetValue(ImageSizesWidthProperty); }
            set { SetValue(ImageSizesWidthProperty, value); }
        }

        public int ImageSizesHeight
        {
            get { return (int)GetValue(ImageSizesHeightProperty); }
            set { SetValue(ImageSizesHeightProperty, value); }
        }

        /// <summary>
        /// When true, only kinds that VisualRankKindHelper.IsSpecialVisualRankKind accepts are
        /// listed, and when false only the others; it is read once, at load.
        /// </summary>
        public bool IsIconOrClip
        {
            get;
            set;
        }

        public List<IconKind> AllIconKind
        {
            get;
            set;
        } = new List<IconKind>();

        private void IconSelectPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Groups keys by their second underscore part, so key "a_Mood_3" falls in group "Mood"
            // and gives image name "3" below. Every key needs at least three parts for this
            // indexing to succeed.
            var groups = StaticIconResourceHelper.Instance.OrderResourceList.GroupBy(v => v.Key.Split('_')[1]);
            foreach (var group in groups)
            {
                // The parse ignores case, so group "mood" still maps to IconVisualKindEnum.Mood; a
                // group name that matches no member throws.
                var kind = (IconVisualKindEnum)Enum.Parse(typeof(IconVisualKindEnum), group.Key, true);
                if (IsIconOrClip == VisualRankKindHelper.IsSpecialVisualRankKind(kind))
                {
                    // Name keeps the raw group text and Description the localized label; kinds
                    // with no case in IconKindToText get an empty description.
                    var iconKind = new IconKind { Name = group.Key, Description = IconKindToText(kind) };
                    var images = new List<Tuple<IconVisualKindEnum, string, ImageSource>>();
                    foreach (var item in group)
                    {
                        var image = new Tuple<IconVisualKindEnum, string, ImageSource>(kind, item.Key.Split('_')[2], item.Value);
                        images.Add(image);
                    }
                    iconKind.Images = images;
                    AllIconKind.Add(iconKind);
                }
            }
            lbImages.ItemsSource = AllIconKind;
        }

        /// <summary>
        /// Looks up each listed kind in LanguageHelper under a key equal to its member name; any
        /// other kind yields string.Empty.
        /// </summary>
        private string IconKindToText(IconVisualKindEnum kind)
        {
            switch (kind)
            {
                case IconVisualKindEnum.Schedule:
                    return LanguageHelper.GetValue("Schedule");
                case IconVisualKindEnum.Label:
                    return LanguageHelper.GetValue("Label");
                case IconVisualKindEnum.Priority:
                    return LanguageHelper.GetValue("Priority");
                case IconVisualKindEnum.Mood:
                    return LanguageHelper.GetValue("Mood");
                case IconVisualKindEnum.Banner:
                    return LanguageHelper.GetValue("Banner");
                case IconVisualKindEnum.Star:
                    return LanguageHelper.GetValue("Star");
                case IconVisualKindEnum.Portrait:
                    return LanguageHelper.GetValue("Portrait");
                case IconVisualKindEnum.Arrow:
                    return LanguageHelper.GetValue("Arrow");
                case IconVisualKindEnum.Academic:
                    return LanguageHelper.GetValue("Academic");
                case IconVisualKindEnum.SocialContact:
                    return LanguageHelper.GetValue("SocialContact");
                case IconVisualKindEnum.Symbol:
                    return LanguageHelper.GetValue("Symbol");
                case IconVisualKindEnum.Month:
                    return LanguageHelper.GetValue("Month");
                case IconVisualKindEnum.Week:
                    return LanguageHelper.GetValue("Week");
                case IconVisualKindEnum.Business:
                    return LanguageHelper.GetValue("Business");
                case IconVisualKindEnum.Educate:
                    return LanguageHelper.GetValue("Educate");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Runs the load step in reverse: the clicked image's source gives back its resource key,
        /// which is split the same way, so part 1 is the kind and part 2 the image name.
        /// </summary>
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if (image != null && image.Source != null)
            {
                string[] keyParts = StaticIconResourceHelper.Instance.GetKeyByImageSource(image.Source).Split('_');
                IconVisualKindEnum kind;
                // Unlike the load path, this parse is case-sensitive and does not throw; if the
                // kind does not parse, nothing is published.
                if (Enum.TryParse(keyParts[1], out kind))
                {
                    // Subscribers receive the pair (kind, image name), for example (Mood, "3") for
                    // key "a_Mood_3".
                    EventAggregatorRepository.GetInstance().eventAggregator
                        .GetEvent<IconVisualSelectedEvent>()
                        .Publish(new KeyValuePair<IconVisualKindEnum, string>(kind, keyParts[2]));
                }
            }
        }

        /// <summary>
        /// One picker group: the raw kind name, its localized label, and one tuple per image
        /// holding the kind, the image name and the image source.
        /// </summary>
        public class IconKind
        {
            public string Name
            {
                get;
                set;
            }

            public string Description
            {
                get;
                set;
            }

            public List<Tuple<IconVisualKindEnum, string, ImageSource>> Images
            {
                get;
                set;
            } = new List<Tuple<IconVisualKindEnum, string, ImageSource>>();
        }
    }
}
