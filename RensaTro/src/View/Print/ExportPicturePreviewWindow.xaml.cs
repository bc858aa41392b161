/*
 * Renders one mind-map node into a bitmap, shows it in a crop tool, and then either saves it to an
 * image file the user picks or copies it to the clipboard. The preview is rebuilt whenever the
 * transparency option or export quality changes. Each rebuild clears the current image and forces
 * garbage collection before drawing again. Cropping runs through a FinishCroppingEvent
 * subscription made on load, which replaces the crop tool's image with the selected region. Mid
 * and high quality are gated on VIP status or an available trial, whose state is re-read after a
 * trial is used or refused.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CroppingImageLibrary.Services;
using Microsoft.Win32;
using RensaTro.Data;
using RensaTro.View.Print.CutImage;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.PrintScreenshot;
using MM.UI.Commons;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Graphics = System.Drawing.Graphics;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace RensaTro.View.Print
{
    public partial class ExportPicturePreviewWindow : Window
    {
        private readonly MindMap _mindMap;
        private readonly MindBaseNode _mindBaseNode;
        /// <summary>
        /// Not initialised, so it starts at the enum's default value; it is changed only by
        /// QualityBtn_Click and passed to DrawingVisualUtils on every render.
        /// </summary>
        private ImageExportQuality _imageExportQuality;
        private readonly string _defFileName;
        /// <summary>
        /// Mirrors the transparency checkbox so that a later quality change re-renders with the
        /// same background.
        /// </summary>
        private bool IsTransparentBackground;
        /// <summary>
        /// True while a mid-quality trial is still available; refreshed by LoadVipTrailInfo.
        /// </summary>
        private bool _trial;
        private readonly bool _isPasteToClipboard;

        public ExportPicturePreviewWindow(MindBaseNode mindBaseNode, string defFileName, bool IsPasteToClipboard)
        {
            InitializeComponent();
            _mindBaseNode = mindBaseNode;
            _mindMap = mindBaseNode.Map;
            // The ".png" suffix makes the default file name in the save dialog match its first
            // filter.
            _defFileName = defFileName + ".png";
            _isPasteToClipboard = IsPasteToClipboard;
            // Runs after InitializeComponent because it sets the visibility of the named trial and
            // VIP badges.
            LoadVipTrailInfo();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //加载所有的图片
            _mindMap.RootNode.LoadAllNodeImage();
            // The first preview always uses the normal background, matching the checkbox's initial
            // unchecked handling.
            CropTool.SetImage(GeneratePreviewPicture(false));
            // ResetCropLayer is what applies a finished crop, so cropping does nothing until this
            // subscription exists.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FinishCroppingEvent>().Subscribe(ResetCropLayer);
        }

        //导出图片至指定路径
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Failures from the dialog, the encoder or the file write are logged and not rethrown,
            // so the window stays open.
            try
            {
                // With no image in the crop tool, neither saving nor copying happens.
                if (CropTool.SourceImage.Source != null)
                {
                    if (!_isPasteToClipboard)
                    {
                        var saveFileDialog = new SaveFileDialog
                        {
                            AddExtension = true,
                            Filter = LanguageHelper.GetValue("ImageFile") + "(*.png)|*.png"
                        };
                        // With a transparent background only the PNG filter is offered; the JPEG
                        // and BMP filters are appended only when the checkbox is unchecked.
                        if (CB_Transparent.IsChecked == false)
                        {
                            saveFileDialog.Filter = saveFileDialog.Filter + "|" + LanguageHelper.GetValue("ImageFile") +
                                                    "(*.jpg)|*.jpg";
                            saveFileDialog.Filter = saveFileDialog.Filter + "|" + LanguageHelper.GetValue("ImageFile") +
                                                    "(*.jpeg)|*.jpeg";
                            saveFileDialog.Filter = saveFileDialog.Filter + "|" + LanguageHelper.GetValue("ImageFile") +
                                                    "(*.bmp)|*.bmp";
                        }
                        saveFileDialog.FilterIndex = 0;
                        saveFileDialog.FileName = _defFileName;
                        saveFileDialog.RestoreDirectory = true;

                        if (saveFileDialog.ShowDialog() == true)
                        {
                            // The encoder follows the chosen file's extension, and the frame is
                            // the crop tool's current image, so any crop already applied is what
                            // gets written.
                            var encoder = GetBitmapEncoder(saveFileDialog.FileName);
                            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)CropTool.SourceImage.Source));
                            using (var fs = new FileStream(saveFileDialog.FileName, FileMode.Create))
                            {
                                encoder.Save(fs);
                            }
                            if (File.Exists(saveFileDialog.FileName))
                            {
                                Utils.OpenFile(saveFileDialog.FileName);
                                if (_trial)
                                {
                                    // A trial use is recorded only after a successful save with
                                    // mid quality selected by a non-VIP user. LoadVipTrailInfo
                                    // then updates _trial and the badges, and the mid button is
                                    // checked again.
                                    if (midBtn.IsChecked == true && !User.Instance.IsVIP)
                                    {
                                        VIPFunctionManager.GetInstance().TrialVIPFunction(VIPFunctionIDs.ImageMidQualityID);
                                        LoadVipTrailInfo();
                                        midBtn.IsChecked = true;
                                    }
                                } 
                            }
                        }
                    }
                    else
                    {
                        // The clipboard path copies the current (possibly cropped) image, shows a
                        // timed message and closes without a dialog.
                        Clipboard.SetImage((BitmapSource)CropTool.SourceImage.Source);
                        MMMessageBox.Show(LanguageHelper.GetValue("ScreenShotSuccess"), 1500);
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("截图保存失败！", ex);
            }
        }

        /// <summary>
        /// Handles FinishCroppingEvent: when the flag is true, the selected area is cut before the
        /// layer is reset. The reset happens in both cases.
        /// </summary>
        private void ResetCropLayer(bool isFonish)
        {
            if (isFonish)
            {
                CropImage();
            }
            CropTool.CropService.ResetCropLayer(isFonish);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private RenderTargetBitmap GeneratePreviewPicture(bool IsTransparentBackground)
        {
            // Detaching the old bitmap from the image control and updating layout means it is no
            // longer referenced by the control when the collections run, before a new, possibly
            // large, bitmap is rendered.
            CropTool.SourceImage.Source = null;
            CropTool.SourceImage.UpdateLayout();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // The transparent case passes an explicit Transparent brush; the other overload uses
            // the map's own background.
            var visual = IsTransparentBackground
                ? _mindMap.GetNodeDrawingVisual(_mindBaseNode, Brushes.Transparent, false)
                : _mindMap.GetNodeDrawingVisual(_mindBaseNode, false);
            return DrawingVisualUtils.DrawingVisualToBitmap(visual, _imageExportQuality);
        }

        private void CropImage()
        {
            if (CropTool.CropService.IsVisible)
            {
                // The absolute crop rectangle is truncated to integers. It is still in on-screen
                // units; CutImage converts it to pixels.
                var cropArea = CropTool.CropService.GetCroppedArea();
                var rectangle = new Rectangle((int)cropArea.CroppedRectAbsolute.X,
                    (int)cropArea.CroppedRectAbsolute.Y, (int)cropArea.CroppedRectAbsolute.Width,
                    (int)cropArea.CroppedRectAbsolute.Height);
                // A zero width or height means no area was selected, so a prompt is shown and the
                // image is left unchanged.
                if (rectangle.Width == 0 || rectangle.Height == 0)
                {
                    MMMessageBox.Show("请您先框选区域", 1500);
                    return;
                }
                // The cut result becomes the new source, so a second crop works on the
                // already-cropped image.
                CropTool.SourceImage.Source = CutImage((BitmapSource) CropTool.SourceImage.Source,
                    new Int32Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
            }
        }

        #region 私有方法

        #region 获取图片编码器

        /// <summary>
        ///     获取图片编码器
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private BitmapEncoder GetBitmapEncoder(String filePath)
        {
            // The comparison is done in lower case; a missing or unknown extension falls back to
            // PNG.
            var extension = Path.GetExtension(filePath).ToLower();
            if (extension.Equals(".png"))
            {
                return new PngBitmapEncoder();
            }
            if (extension.Equals(".jpg"))
            {
                return new JpegBitmapEncoder();
            }
            if (extension.Equals(".bmp"))
            {
                return new BmpBitmapEncoder();
            }
            if (extension.Equals(".jpeg"))
            {
                return new JpegBitmapEncoder();
            }
            return new PngBitmapEncoder();
        }

        #endregion

        #region 图片裁剪

        public BitmapSource CutImage(BitmapSource bitmapSource, Int32Rect cut)
        {
            // Converts the displayed crop rectangle to bitmap pixels. Width and Height are in
            // 96-dpi units, so the ratio is first rescaled by dpi/96. Example: a 2000-pixel-wide
            // image at 192 dpi has Width 1000; shown 500 wide, the ratio is 2, then 2 × 192/96 =
            // 4, so a cut X of 50 becomes pixel 200.
            var actualRatioX = bitmapSource.Width / CropTool.SourceImage.ActualWidth;
            var actualRatioY = bitmapSource.Height / CropTool.SourceImage.ActualHeight;

            //获取图片的真实dpi
            if (bitmapSource.DpiX != 0 && bitmapSource.DpiY != 0)
            {
                actualRatioX = bitmapSource.DpiX / 96 * actualRatioX;
                actualRatioY = bitmapSource.DpiY / 96 * actualRatioY;
            }
            cut = new Int32Rect((int)(cut.X * actualRatioX)
                , (int)(cut.Y * actualRatioY)
                , (int)(cut.Width * actualRatioX)
                , (int)(cut.Height * actualRatioY));
            // Bytes per row come from the source format, e.g. 32 bits × 300 pixels / 8 = 1200. The
            // copied bytes are then labelled Pbgra32, the format RenderTargetBitmap produces.
            var stride = bitmapSource.Format.BitsPerPixel * cut.Width / 8;
            var data = new byte[cut.Height * stride];
            bitmapSource.CopyPixels(cut, data, stride, 0);
            return BitmapSource.Create(cut.Width, cut.Height, 0, 0, PixelFormats.Pbgra32, null, data, stride);
        }

        #endregion
        #endregion

        #region 图片品质

        /// <summary>
        /// Each quality shows either its trial badge or its VIP badge. Only the mid-quality result
        /// is kept in _trial, because QualityBtn_Click has no trial path for high quality.
        /// </summary>
        private void LoadVipTrailInfo()
        {
            _trial = VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageMidQualityID);
            if(_trial)
            {
                MidTrialBD.Visibility = Visibility.Visible;
                MidVipBD.Visibility = Visibility.Collapsed;
            }
            else
            {
                MidTrialBD.Visibility = Visibility.Collapsed;
                MidVipBD.Visibility = Visibility.Visible;
            }

            if (VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageHighQualityID))
            {
                HighTrialBD.Visibility = Visibility.Visible;
                HighVipBD.Visibility = Visibility.Collapsed;
            }
            else
            {
                HighTrialBD.Visibility = Visibility.Collapsed;
                HighVipBD.Visibility = Visibility.Visible;
            }
        }

        #endregion


        #region 事件响应

        private void Crop_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the crop overlay; CropImage only acts while it is visible.
            CropTool.CropService.IsVisible = !CropTool.CropService.IsVisible;
        }

        private void CB_Transparent_Checked(object sender, RoutedEventArgs e)
        {
            IsTransparentBackground = true;
            // Besides re-rendering, this state also limits the save dialog to PNG.
            CropTool.SetImage(GeneratePreviewPicture(IsTransparentBackground));
        }

        private void CB_Transparent_Unchecked(object sender, RoutedEventArgs e)
        {
            IsTransparentBackground = false;
            CropTool.SetImage(GeneratePreviewPicture(IsTransparentBackground));
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging this border.
            DragMove();
        }

        private void QualityBtn_Click(object sender, RoutedEventArgs e)
        {
            // Normal quality re-renders only when it actually changes; mid and high re-render on
            // every allowed click.
            if (sender.Equals(normalBtn))
            {
                if (_imageExportQuality != ImageExportQuality.Normal)
                {
                    _imageExportQuality = ImageExportQuality.Normal;
                    CropTool.SetImage(GeneratePreviewPicture(IsTransparentBackground));
                }
            }
            else if (sender.Equals(midBtn))
            {
                if (User.Instance.IsVIP)
                {
                    _imageExportQuality = ImageExportQuality.Mid;
                    CropTool.SetImage(GeneratePreviewPicture(IsTransparentBackground));
                }
                else
                {
                    // Selecting mid quality on a trial does not use it up; the trial is recorded
                    // only when an export is saved.
                    if (_trial)
                    {
                        _imageExportQuality = ImageExportQuality.Mid;
                        CropTool.SetImage(GeneratePreviewPicture(IsTransparentBackground));
                    }
                    else
                    {
                        // A refused request leaves _imageExportQuality as it was. Only the toggle
                        // selection moves back to normal and the badges are refreshed.
                        VIPTipManager.ShowTip(false, VIPFunctionIDs.ImageMidQualityID, "该功能仅对会员开放");
                        normalBtn.IsChecked = true;
                        LoadVipTrailInfo();
                    }
                }
  
            }
            else if (sender.Equals(highBtn))
            {
                if (User.Instance.IsVIP)
                {
                    _imageExportQuality = ImageExportQuality.High;
                    CropTool.SetImage(GeneratePreviewPicture(IsTransparentBackground));
                }
                else
                {
                    // High quality has no trial path here: non-VIP users are always refused.
                    VIPTipManager.ShowTip(false, VIPFunctionIDs.ImageHighQualityID, "该功能仅对会员开放");
                    normalBtn.IsChecked = true;
                    LoadVipTrailInfo();
                }
      
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Releases the displayed bitmap and forces collection on close, the same way each
            // preview rebuild does.
            CropTool.SourceImage.Source = null;
            CropTool.SourceImage.UpdateLayout();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #endregion
    }
}
