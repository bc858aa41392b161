/*
 * Code-behind for the top toolbar grid. Most click handlers first record a tracking event with
 * three labels through the TrackManager singleton, then raise a parameterless event for the host
 * window to act on. The alignment menu is built in code each time it opens, while the new-file,
 * export and more-tools menus are declared on their elements and only positioned and opened here.
 * Menu items and shape buttons carry their choice in Tag, which the handlers convert back to an
 * enum value or a uid string. EnableAlign and EnableEqual let the host set which alignment
 * features can be used.
 */
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Other;
using MM.UI.Commons.Util;
using ELLEDEX.Tracker.Manager;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RensaTro.View.TopMenu
{
	/// <summary>
	/// TopToolBar.xaml 的交互逻辑
	/// </summary>
	public partial class TopToolBar : Grid
	{
		/// <summary>
		/// Set only by EnableEqual and read when the alignment menu is built, so a change takes
		/// effect the next time that menu opens, not on a menu already shown.
		/// </summary>
		private bool _equalSpaceEnable;
		/// <summary>
		/// Shared signature for the parameterless toolbar commands; each event below is raised with
		/// ?.Invoke, so with no subscriber the click only records its tracking event.
		/// </summary>
		public delegate void DeleWork();

		public event DeleWork NewMapCommand;

		public event DeleWork NewFlowchartCommand;

		public event DeleWork NewFolderCommand;

		public event DeleWork UndoCommand;

		public event DeleWork RedoCommand;

		public event DeleWork ExportPDFCommand;

		public event DeleWork ScreenShotCommand;

		public event DeleWork ExportMKRCommand;

		public event DeleWork PrintCommand;

		public event DeleWork FeedCommand;

		public event DeleWork ShareCommand;

		public event DeleWork HelpCommand;

		public event DeleWork SurveyCommand;

		public event DeleWork AutosyncCommand;

		public event DeleWork NewConnectorCommand;

		/// <summary>
		/// Receives the alignment chosen in the alignment menu, converted back from the int held in
		/// the item's Tag.
		/// </summary>
		public delegate void DeleAlignment(NodesPosAlign align);

		public event DeleAlignment SetNodesPosAlignment;

		public delegate void DeleSpaceSame(NodesSpace space);

		public event DeleSpaceSame SetNodesSpace;

		/// <summary>
		/// uid is the Tag text of the clicked shape button, or null when the sender is not an
		/// IconButton or has no Tag.
		/// </summary>
		public delegate void DeleSetCurrentTool(string uid);

		public event DeleSetCurrentTool SetCurrentTool;


		public TopToolBar()
		{
			InitializeComponent();
		}


		public UIElement CurrentSelectItem { get; set; }

		

		/// <summary>
		/// Records the tracking event before raising the command, so the event is logged even when
		/// nothing is subscribed.
		/// </summary>
		private void NewMapBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "新建思维导图", "工具栏-新建思维导图图标");
			NewMapCommand?.Invoke();
		}

		private void NewFolderBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "新建文件夹", "工具栏-新建思维导图图标-更多-新建文件夹");
			NewFolderCommand?.Invoke();
		}

		private void UndoBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "撤销", "工具栏-撤销");
			UndoCommand?.Invoke();
		}

		private void RedoBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "重做", "工具栏-重做");
			RedoCommand?.Invoke();
		}

		private void ScreenShotBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导出", "截图", "工具栏-导出-更多-截图");
			ScreenShotCommand?.Invoke();
		}

		private void PrintBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导出", "打印", "工具栏-打印");
			PrintCommand?.Invoke();
		}

		private void FeedBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "意见反馈", "工具栏-更多-意见反馈");
			FeedCommand?.Invoke();
		}

		/// <summary>
		/// Raises its command without recording a tracking event, as SyncBtn_Click does too.
		/// </summary>
		private void ShareBtn_Click(object sender, RoutedEventArgs e)
		{
			ShareCommand?.Invoke();
		}

		private void HelpBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "帮助页面", "工具栏-更多-帮助页面");
			HelpCommand?.Invoke();
		}

		private void SurveyBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "问卷调查", "工具栏-更多-问卷调查");
			SurveyCommand?.Invoke();
		}

		private void SyncBtn_Click(object sender, RoutedEventArgs e)
		{
			AutosyncCommand?.Invoke();
		}


		private void tbSyncTime_Loaded(object sender, RoutedEventArgs e)
		{
			System.Threading.Tasks.Task.Run(() =>
			{
				System.Threading.Thread.Sleep(1800);
			});
		}


		private void tbSyncTime_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void tbSyncTime_MouseDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
		}

		private void tbSyncTime_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
		}

		private void ScreenShotBtn_Checked(object sender, RoutedEventArgs e)
		{
		}

		private void ExportPDF_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导出", "导出为PDF", "工具栏-导出-更多-PDF");
			ExportPDFCommand?.Invoke();
		}


		private void Exportmkr_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导出", "导出为MKR文件", "工具栏-导出-更多-MKR");
			ExportMKRCommand?.Invoke();
		}

		/// <summary>
		/// Reaches the same NewMapCommand as NewMapBtn_Click; only the third tracking label
		/// differs, so records from the two entry points can be told apart.
		/// </summary>
		private void Item_NewMindMap_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "新建思维导图", "工具栏-新建思维导图图标-更多-新建思维导图");
			NewMapCommand?.Invoke();
		}

		private void Item_NewFlowChart_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "新建流程图", "工具栏-新建思维导图图标-更多-新建流程图");
			NewFlowchartCommand?.Invoke();
		}



		/// <summary>
		/// Opens the context menu attached to moreNewFileBd below it, shifted 20 units left; if no
		/// menu is attached the click does nothing.
		/// </summary>
		private void moreNewFileBd_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (moreNewFileBd.ContextMenu != null)
			{
				moreNewFileBd.ContextMenu.PlacementTarget = moreNewFileBd;
				moreNewFileBd.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				moreNewFileBd.ContextMenu.HorizontalOffset = -20;
				moreNewFileBd.ContextMenu.Style = null;
				moreNewFileBd.ContextMenu.IsOpen = true;
			}
		}

		private void ConnectBtn_Click(object sender, RoutedEventArgs e)
		{
			TrackManager.Instance.RecordEvent("导图基本使用", "节点关联", "工具栏-节点关联");
			NewConnectorCommand?.Invoke();
		}


		/// <summary>
		/// Only stores the flag; the two equal-spacing items copy it into their IsEnabled when
		/// MoreAlignBtn builds its menu.
		/// </summary>
		public void EnableEqual(bool isEnabled)
		{
			_equalSpaceEnable = isEnabled;
		}

		/// <summary>
		/// Keeps both alignment buttons in the same enabled state and recolours polygon to match: a
		/// fixed ARGB colour when enabled, the system inactive caption brush when disabled.
		/// </summary>
		public void EnableAlign(bool isEnabled)
		{
			AlignPickBtn.IsEnabled = isEnabled;
			MoreAlignBtn.IsEnabled = isEnabled;

			if (isEnabled)
			{
				polygon.Fill = new SolidColorBrush(ColorUtil.ARGBHexToColor("#FF555B68"));
			}
			else
			{
				polygon.Fill = SystemColors.InactiveCaptionBrush;
			}
		}

		private void MoreAlignBtn_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Checks only AlignPickBtn, which matches MoreAlignBtn because EnableAlign always sets
			// both to the same value.
			if (!AlignPickBtn.IsEnabled)
			{
				return;
			}

			TrackManager.Instance.RecordEvent("流程图基本使用", "对齐", "工具栏-对齐");

			// A new menu is built on every open and assigned to AlignPickBtn, replacing the
			// earlier one, so the equal-spacing items always reflect the current
			// _equalSpaceEnable.
			var contextMenu = new ContextMenu();
			contextMenu.Style = null;
			// Item_NodesPosAlign_Click casts the item's Tag straight to int, so the enum is passed
			// here as an int and the Tag must hold a boxed int.
			contextMenu.Items.Add(WPFUtil.CreateMenuItem("左对齐", Item_NodesPosAlign_Click,
				(int)NodesPosAlign.Left, "icon_layoutAlign_Left", 13));
			contextMenu.Items.Add(WPFUtil.CreateMenuItem("水平居中对齐", Item_NodesPosAlign_Click,
				(int)NodesPosAlign.HorizonalCenter, "icon_layoutAlign_HC", 13));
			contextMenu.Items.Add(WPFUtil.CreateMenuItem("右对齐", Item_NodesPosAlign_Click,
				(int)NodesPosAlign.Right, "icon_layoutAlign_Right", 13));
			contextMenu.Items.Add(WPFUtil.CreateMenuItem("顶部对齐", Item_NodesPosAlign_Click,
				(int)NodesPosAlign.Top, "icon_layoutAlign_Top", 13));
			contextMenu.Items.Add(WPFUtil.CreateMenuItem("垂直居中对齐", Item_NodesPosAlign_Click,
				(int)NodesPosAlign.VerticalCenter, "icon_layoutAlign_VC", 13));
			contextMenu.Items.Add(WPFUtil.CreateMenuItem("底部对齐", Item_NodesPosAlign_Click,
				(int)NodesPosAlign.Bottom, "icon_layoutAlign_Bottom", 13));
			// Splits the six position alignments, which are always enabled here, from the two
			// equal-spacing items, which follow _equalSpaceEnable.
			contextMenu.Items.Add(new Separator());
			var itemV = WPFUtil.CreateMenuItem("垂直等距", Item_NodesSpaceSame_Click,
				(int)NodesSpace.V, "icon_layoutAlign_equalSpaceV", 13);
			itemV.IsEnabled = _equalSpaceEnable;
			contextMenu.Items.Add(itemV);
			var itemH = WPFUtil.CreateMenuItem("水平等距", Item_NodesSpaceSame_Click,
				(int)NodesSpace.H, "icon_layoutAlign_equalSpaceH", 13);
			itemH.IsEnabled = _equalSpaceEnable;
			contextMenu.Items.Add(itemH);
			// Opens directly below AlignPickBtn with no horizontal offset, unlike the other
			// toolbar menus, which shift 20 units left.
			contextMenu.PlacementTarget = AlignPickBtn;
			contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			contextMenu.HorizontalOffset = 0;
			AlignPickBtn.ContextMenu = contextMenu;
			AlignPickBtn.ContextMenu.Style = null;
			contextMenu.IsOpen = true;
		}

		private void Item_NodesPosAlign_Click(object sender, EventArgs e)
		{
			// The as-cast followed by an unboxing cast throws if the sender is not a MenuItem or
			// its Tag is not a boxed int.
			var tag = (int)(sender as MenuItem).Tag;

			SetNodesPosAlignment?.Invoke((NodesPosAlign)tag);
		}

		private void Item_NodesSpaceSame_Click(object sender, EventArgs e)
		{
			// Same cast rule as Item_NodesPosAlign_Click, here for the NodesSpace values V and H.
			var tag = (int)(sender as MenuItem).Tag;

			SetNodesSpace?.Invoke((NodesSpace)tag);
		}

		private void MoreExportBtn_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Same pattern as the new-file menu: position the attached menu below the button, 20
			// units left, then open it.
			if (MoreExportBtn.ContextMenu != null)
			{
				MoreExportBtn.ContextMenu.PlacementTarget = MoreExportBtn;
				MoreExportBtn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				MoreExportBtn.ContextMenu.HorizontalOffset = -20;
				MoreExportBtn.ContextMenu.Style = null;
				MoreExportBtn.ContextMenu.IsOpen = true;
			}

		}
		/// <summary>
		/// Records a tracking event only for the four listed uids; any other uid, null included,
		/// skips tracking but is still passed on. For example, Tag "chart_diamond" logs one event
		/// and then raises SetCurrentTool("chart_diamond").
		/// </summary>
		private void Shape_Click(object sender, RoutedEventArgs e)
		{
			var uid = (sender as IconButton)?.Tag?.ToString();

			switch (uid)
			{
				case "chart_rect":
					TrackManager.Instance.RecordEvent("流程图基本使用", "矩形", "工具栏-矩形");
					break;
				case "chart_capsule":
					TrackManager.Instance.RecordEvent("流程图基本使用", "椭圆", "工具栏-椭圆");
					break;
				case "chart_diamond":
					TrackManager.Instance.RecordEvent("流程图基本使用", "菱形", "工具栏-菱形");
					break;
				case "chart_doc":
					TrackManager.Instance.RecordEvent("流程图基本使用", "标注", "工具栏-标注");
					break;
			}

			SetCurrentTool?.Invoke(uid);
		}
		private void MoreToolBtn_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Takes the menu from MoreToolBorder rather than from the sender and places it against
			// that border.
			if (MoreToolBorder.ContextMenu != null)
			{
				MoreToolBorder.ContextMenu.PlacementTarget = MoreToolBorder;
				MoreToolBorder.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				MoreToolBorder.ContextMenu.HorizontalOffset = -20;
				MoreToolBorder.ContextMenu.Style = null;
				MoreToolBorder.ContextMenu.IsOpen = true;
			}

		}
	}
}
