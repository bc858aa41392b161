/*
 * A borderless, transparent popup that shows association suggestions just above a node being
 * edited in a map, through one lazily created shared instance. ShowForm loads the list into
 * AssociateView, which reports its content size through W and H, places the window above the
 * node's edit area on screen, adds a 20-pixel margin to the size and shows it without taking
 * focus. HideForm hides the window and empties the view's items, and IsActived reads those items
 * to decide whether the popup counts as active. CanAssociate reads false for half a second after
 * each hotkey.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Tracker;

namespace RensaTro.View.Formula
{
    /// <summary>
    ///  公式关联窗口
    /// </summary>
    public partial class FormulaAssociateWindow : Window
    {
        public delegate void UpdateAssociateState(bool state);

        public UpdateAssociateState UpdateAssociate;
        public delegate void DelRegHotKey();
        public DelRegHotKey RegHotKey;

        /// <summary>
        /// GWL_EXSTYLE selects the extended window style for Get/SetWindowLong, and
        /// WS_EX_NOACTIVATE in that style stops the window from being activated when clicked.
        /// </summary>
        public const int GWL_EXSTYLE = -20; //设置窗口为不获取焦点
        public const int WS_EX_NOACTIVATE = 0x08000000;
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr window, int index, int value);       
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr window, int index);

        /// <summary>
        /// Created on the first GetInstance call and returned on every later call.
        /// </summary>
        private static FormulaAssociateWindow _instance;

        /// <summary>
        /// 激活状态的节点
        /// </summary>
        private MindNormalNode ActiveNode;

        /// <summary>
        /// ORs the flag into the current extended style so the other style bits stay set; it needs
        /// a real handle, so it is called only after Show.
        /// </summary>
        private static void SetWindowNoFocus(IntPtr hwnd)
        {            
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        }

        /// <summary>
        /// true only sets the flag; false also hides the popup and empties its items before
        /// clearing the flag.
        /// </summary>
        public void SetAssociateState(bool state)
        {
            if (state)//打开状态
            {
                this.IsAssociateOpened = true;
            }
            else
            {
                this.HideForm();
                this.IsAssociateOpened = false;
            }
        }

        /// <summary>
        /// The default of true is replaced in the constructor by the value stored in the config.
        /// </summary>
        public bool IsAssociateOpened { set; get; } = true;

        public bool CanAssociate { set; get; } = true;

        private Point lastLocation;

        public FormulaAssociateWindow()
        {
            InitializeComponent();
            // Lets the view resize the window whenever its content size changes.
            AssociateView.UpdateSize += UpdateFormSize;
            
            ShowInTaskbar = false; // 不显示在任务栏
            AllowsTransparency = true; // 设置透明效果
            // Starts at zero size and hidden, so nothing appears until ShowForm sizes and shows
            // it.
            Width = 0;
            Height = 0;
            Background = Brushes.Transparent;
            Hide();

            this.IsAssociateOpened=ConfigHelper.GetAssociateState();//获取配置文件状态
        }

        public static FormulaAssociateWindow GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FormulaAssociateWindow();
            }
            return _instance;
        }

        public Boolean IsActived()
        {
            // Being visible is not enough: an empty item list, as HideForm leaves it, counts as
            // inactive.
            if (this.Visibility == Visibility.Visible && AssociateView.latexItems.Count > 0)
                return true;
            else
                return false;
        }

        public void UpdateFormSize(int width, int height)
        {
            // For example, content of 200 x 80 gives a window of 220 x 100.
            this.Width = width + 20; //留出边距
            this.Height = height + 20;
        }

        public void ShowForm(MindNormalNode node, List<Associate> datas,bool isStudentVersion)
        {
            if (node == null) return;

            int W = 0, H = 0;
            // W and H come back from LoadData as the content size used for placement below.
            AssociateView.LoadData(datas, ref W, ref H,isStudentVersion);
            ActiveNode = node;
            // Data and ActiveNode are already set at this point, but without a map the window is
            // neither moved nor shown.
            if(node.Map==null) return;
            var map = node.Map;
            var point = map.ConvertMapPointToScreen(ActiveNode.GetEditArea().Location);
            lastLocation = new Point(point.X, point.Y);
            // The top edge goes H + 8 above the edit area's top-left screen point, and the left
            // edge 10 to its left; for example, point (300, 500) with H = 80 gives top 412 and
            // left 290.
            double top=point.Y - H - 8;
            double left=point.X - 10;
            Point showPosition=new Point((int)left,(int)top);
            // For example, with a work area width of 1920, W = 300 and left 1700, the sum 2000 is
            // too wide, so Left becomes 1615.
            if (showPosition.X + W > System.Windows.SystemParameters.WorkArea.Width)
            {
                
                    this.Left = System.Windows.SystemParameters.WorkArea.Width- W-5; //留出边距
            }
            else
            {
                this.Left = showPosition.X;
            }
            
            this.Top = showPosition.Y;
            if (this.Width != W + 20) this.Width = W + 20;
            if (this.Height != H + 20) this.Height = H + 20;
            this.Topmost = true;
            // ShowActivated false together with the no-activate style lets the popup appear
            // without taking focus from the window that has it.
            this.ShowActivated = false;
            this.Show(); 
            SetWindowNoFocus(new WindowInteropHelper(this).Handle);
        }

        public void HideForm()
        {
            this.Hide();

            // An empty list makes IsActived return false until ShowForm loads new data.
            AssociateView.latexItems = new List<Associate>();
        }

        /// <summary>
        /// 打断联想一段时间
        /// </summary>
        public void BreakAssociate()
        {
            // Runs on a pool thread so the caller is not blocked while CanAssociate is false for
            // about 500 ms.
            Task.Run(() => 
            {
                CanAssociate = false;
                System.Threading.Thread.Sleep(500);
                CanAssociate = true;
            });
        }

        public void OnResponseHotkey(int hotkey)
        {
            // The view handles the key first; then suggestions are paused.
            AssociateView.ResponseHotkey(hotkey);
            BreakAssociate();
        }
    }
}
