/*
 * A shared popup of four border-shape buttons. Each click raises BtnClickEvent with one
 * MMBorderType. Orientation comes from the inner panel, and Size reports the fixed footprint for
 * that orientation.
 */
using ELLEDEX.Constant.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace ELLEDEX.MapLibrary.Other.Customize
{
    public partial class FlowChartPopup : Popup
    {
        /// <summary>
        /// Created when the type is first used. ShowInPosition and Close act on this instance
        /// whichever instance they are called on.
        /// </summary>
        public static FlowChartPopup SharedInstance = new FlowChartPopup();

        public FlowChartPopup()
        {
            this.InitializeComponent();
        }

        public delegate void BtnClickHandler(MMBorderType border);
        /// <summary>
        /// Assigned with = in ShowInPosition, so only the most recent handler is called.
        /// </summary>
        public event BtnClickHandler BtnClickEvent;

        public Size Size
        {
            get
            {
                // Horizontal gives 102x27; any other orientation swaps the dimensions to 27x102.
                Size size = new Size();
                if (Orient == Orientation.Horizontal)
                {
                    size = new Size()
                    {
                        Width = 102,
                        Height = 27
                    };
                }
                else
                {
                    size = new Size()
                    {
                        Width = 27,
                        Height = 102
                    };
                }

                return size;
            }
        }

        public void ShowInPosition(ELLEDEX.MapLibrary.Map.MindMap map, Point position, BtnClickHandler eventHandler)
        {
            // The handler is stored on the instance the method is called on, while placement and
            // opening act on SharedInstance.
            this.BtnClickEvent = eventHandler;
            SharedInstance.PlacementTarget = map;
            // Places the popup at the point relative to the map, with a zero-size rectangle as the
            // anchor.
            SharedInstance.PlacementRectangle = new Rect(position, new Size());
            SharedInstance.IsOpen = true;
        }

        public void Close()
        {
            SharedInstance.IsOpen = false;
        }

        public Orientation Orient
        {
            get
            {
                return flowChartPopup.Orientation;
            }
        }

        /// <summary>
        /// Setting the panel orientation also changes what Orient and Size report.
        /// </summary>
        public void SetPopOrient(Orientation orient)
        {
            flowChartPopup.Orientation = orient;
        }

        private void BtnCapsule_Click(object sender, RoutedEventArgs e)
        {
            BtnClickEvent?.Invoke(MMBorderType.Capsule);
        }

        private void BtnRect_Click(object sender, RoutedEventArgs e)
        {
            BtnClickEvent?.Invoke(MMBorderType.Rectangle);
        }

        private void BtnDiamond_Click(object sender, RoutedEventArgs e)
        {
            BtnClickEvent?.Invoke(MMBorderType.Diamond);
        }

        private void BtnDoc_Click(object sender, RoutedEventArgs e)
        {
            BtnClickEvent?.Invoke(MMBorderType.Doc);
        }
    }
}
