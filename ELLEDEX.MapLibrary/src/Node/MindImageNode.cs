/*
 * Shows a mind-map node whose content is a bitmap, and manages where that bitmap comes from, how
 * it is drawn and how the user resizes it. Images come from a local file, a server download or a
 * shared background loader. Each is rotated by the node model's ImgRotateAngle and held in
 * ContentImage, and SaveImage writes it back unrotated as a PNG in an Images folder under the
 * user's application data folder. DefaultImage holds the placeholder shown while ContentImage is
 * null. Render draws the border, the image or placeholder, an optional progress indicator fed by
 * UpdateProgress and, when selected, eight resize handles whose frames ConfigResizingAdorner
 * derives from ContentRect. A resize runs as StartResize, then OnResize on each pointer move, then
 * EndResize, which stores the new image size in NodeModel.ImageSize.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Render;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary.Node
{
    /// <summary>
    /// 思维图像节点
    /// </summary>
    public class MindImageNode : MindBaseNode
    {
        private Brush _backColor;
        public Brush BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }
        /// <summary>
        /// Brush of the 2-pixel outer border pen used by Render and RenderInContext.
        /// </summary>
        private Brush _borderColor;
        public Brush BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }
        /// <summary>
        /// Placeholder bitmap drawn whenever ContentImage is null; the loading, lost and failed
        /// states replace it with the loader's bitmaps.
        /// </summary>
        public BitmapSource DefaultImage { get; set; } = null;
        /// <summary>
        /// The real image, already rotated by the node's rotation angle; once it is non-null,
        /// Render stops drawing the placeholder and switches the progress display off.
        /// </summary>
        public BitmapSource ContentImage { get; set; } = null;
        /// <summary>
        /// Set by LoadImageAsync's failure callback; the value Failed makes GetImageLoadedState
        /// false and, while ContentImage is null, makes CanImageReDownLoad true.
        /// </summary>
        public Data.FailedType FailedType { get; set; }
        /// <summary>
        /// One-shot guard: LoadImage() and LoadImageAsync clear it before starting, so a repeated
        /// call does not start a second automatic load.
        /// </summary>
        private bool needLoadImage = true;
        /// <summary>
        /// Whether Render draws the progress indicator; UpdateProgress sets it true only for
        /// percentages strictly between 0 and 100.
        /// </summary>
        private bool needDrawProgress = true;
        /// <summary>
        /// Loading progress stored as a fraction from 0 to 1, reset to 0.01 when a reload starts.
        /// </summary>
        private double progress = 0.01;
        /// <summary>
        /// Side length of the progress square; Render recomputes it on every pass from the node
        /// size.
        /// </summary>
        private double progressDimension = 50;

        /// <summary>
        /// Fill brush handed to the progress drawer.
        /// </summary>
        private SolidColorBrush progressBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BBBBBB"));

        /// <summary>
        /// Shared renderer obtained from NodeRender.GetInstance in the constructor; its
        /// MaterialDrawer does all drawing in Render and RenderInContext, so it must be set before
        /// the first Render.
        /// </summary>
        ELLEDEX.Mind.FormulaLib.Render.NodeRender _render;

        /// <summary>
        /// 添加调整大小逻辑
        /// </summary>
        public VisualAdorner leftTopAdorner;

        public VisualAdorner leftBottomAdorner;
        /// <summary>
        /// The eight handles are created together by initAdorner; a null leftAdorner is the test
        /// used throughout for "handles not created yet".
        /// </summary>
        public VisualAdorner leftAdorner;
        public VisualAdorner rightTopAdorner;
        public VisualAdorner rightBottomAdorner;
        public VisualAdorner rightAdorner;
        public VisualAdorner topAdorner;
        public VisualAdorner bottomAdorner;

        /// <summary>
        /// Side length in pixels of each square resize handle; half of it is the outward inflation
        /// used in ConfigResizingAdorner.
        /// </summary>
        private static double AdornerSize = 10;

        private static Brush adornerColor = Brushes.LightSkyBlue;

        /// <summary>
        /// Smallest width or height of the image area: OnResize ignores moves that go below it, and
        /// AdjustImageSizeWithSameXyRatio raises smaller sizes to MinImageSize + 5.
        /// </summary>
        private static double MinImageSize = 20;

        /// <summary>
        /// 缩放四角热点区域
        /// </summary>
        public Rect LeftEdgeArea { get; private set; }

        /// <summary>
        /// Hit areas of the handles, recomputed by ConfigResizingAdorner and copied into each
        /// adorner's Frame.
        /// </summary>
        public Rect RightEdgeArea { get; private set; }
        public Rect TopEdgeArea { get; private set; }
        public Rect BottomEdgeArea { get; private set; }
        public Rect LeftTopEdgeArea { get; private set; }
        public Rect RightTopEdgeArea { get; private set; }
        public Rect LeftBottomEdgeArea { get; private set; }
        public Rect RightBottomEdgeArea { get; private set; }

        public bool EnableResize = false;
        // 图片是否在显示区域中
        public bool ImageIsInVisualArea { get; set; } = false;

        /// <summary>
        /// Stores the given bitmap as placeholder or as content depending on isDefault, then sizes
        /// the node from NodeModel.ImageSize, falling back to the image size or 250 by 250 and
        /// capping the width at 250. The bitmap's own size is used for the fallback only when
        /// isDefault is false, because only then is ContentImage set.
        /// </summary>
        public MindImageNode(NodeModel nodeModel, Data.SkinInfo skin, BitmapSource image, bool isDefault = true) : base(nodeModel, skin)
        {
            if (isDefault)
            {
                DefaultImage = image;
            }
            else
            {
                ContentImage = image;
            }

            _render = NodeRender.GetInstance();
            Size adjustImageSize = AdjustImageSizeWithSameXyRatio(250);
            Size = CalculateTotalSize(adjustImageSize);

        }

        /// <summary>
        /// Reports true only when a content image exists, its string form lacks the load-failed
        /// placeholder name, and the last load did not end with Failed.
        /// </summary>
        internal bool GetImageLoadedState()
        {
            if(ContentImage == null)
                return false;
            else if(ContentImage.ToString().Contains("img_loadfailed_default"))
                return false;
            else if(FailedType == Data.FailedType.Failed)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 加载图片
        /// </summary>
        private void LoadImage(NodeModel nodeModel)
        {
            // Synchronous download path: fetches bytes from the server together with the node's
            // resource path, then decodes, rotates, freezes and saves them. Nodes without an
            // ImageUrl and empty downloads leave the node unchanged.
            if (!string.IsNullOrEmpty(nodeModel.ImageUrl))
            {
                Business.Model.Adapter.Server.ServerHelp _serverHelp = new Business.Model.Adapter.Server.ServerHelp();
                byte[] imageBytes = _serverHelp.DownloadImage(nodeModel.ImageUrl, ImageUtil.CreateImageResPath(nodeModel.Identifier));
                if(imageBytes != null && imageBytes.Length > 0)
                {
                    // A decoding failure yields null and the method returns, leaving ContentImage
                    // as it was.
                    BitmapSource imageFromPath = ByteArrayToBitmapImage(imageBytes);
                    if (imageFromPath == null)
                        return;
                    BitmapSource rotatedImage = GetRotatedImage(imageFromPath);
                    this.ContentImage = rotatedImage;
                    // Freezing lets the bitmap, built on a worker thread, be used by the UI thread
                    // during Render.
                    if (this.ContentImage.CanFreeze)
                        this.ContentImage.Freeze();
                    // Writes the unrotated pixels to the local image folder so later loads find a
                    // file.
                    this.SaveImage();
                    // Only a node whose MapId matches the map currently shown is redrawn; a node
                    // of another map just keeps its new image.
                    if(Map.MapModel.Identifier.Equals(nodeModel.MapId))
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            Render();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per node on the thread pool. It asks NodeRepository for a local resource path;
        /// if that file decodes, the rotated image becomes ContentImage and is rendered through the
        /// dispatcher, otherwise the server download starts in a separate task. The repository's
        /// needUpdateDataBase leads to SaveImage only when the local file was used.
        /// </summary>
        public async Task LoadImage()
        {
            await Task.Run(() =>
            {
                if (needLoadImage)
                {
                    // Cleared before any work, so a second call made while this one runs does
                    // nothing.
                    needLoadImage = false;
                    var path = NodeRepository.GetImageResPath(NodeModel, out bool needUpdateDataBase);
                    BitmapSource imageFromPath = null;
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Decoding errors are swallowed and treated like a missing file, which
                        // leads to the download below.
                        try
                        {
                            imageFromPath = GetImageFromPath(path);
                            if (imageFromPath != null)
                            {
                                imageFromPath = GetRotatedImage(imageFromPath);
                            }
                        }
                        catch
                        {

                        }
                    }
                    if (imageFromPath == null)
                    {
                        // The download path saves the image itself, so the repository's save
                        // request is dropped here.
                        needUpdateDataBase = false;
                        // Not awaited: the task returned by LoadImage() can complete before the
                        // download finishes.
                        Task.Run(() =>
                        {
                            LoadImage(NodeModel);
                        });
                    }
                    else
                    {
                        ContentImage = imageFromPath;
                        this.Dispatcher.Invoke(() =>
                        {
                            Render();
                        });
                    }
                    if (needUpdateDataBase)
                    {
                        SaveImage();
                    }
                }
            });
        }

        /// <summary>
        /// True from the moment LoadImageAsync hands the node to the image loader until its
        /// completion or failure callback runs.
        /// </summary>
        public bool IsImageDownloading
        {
            get
            {
                return this.isImageDownloading;
            }
        }

        private bool isImageDownloading = false;
        /// <summary>
        /// Loads the image through the shared ImageLoader with progress reporting. Before starting
        /// it resets progress and cancels any pending loader task for this node, then shows the
        /// loading bitmap at 1 percent. Three callbacks follow: progress redraws, completion
        /// installs and saves the new image, and failure installs the lost or failed placeholder.
        /// </summary>
        public void LoadImageAsync(bool forceToReload = false)
        {
            forceToReload = true;
            if (needLoadImage || forceToReload)
            {
                needLoadImage = false;
                if (forceToReload)
                {
                    this.progress = 0.01;
                    // If CancelTask returns false the call ends here, after needLoadImage has
                    // already been cleared; nothing is drawn and no load starts.
                    if (!Data.ImageLoader.GetInstance().CancelTask(NodeModel))
                    {
                        return;
                    }
                }

                // Application.Current can be null during shutdown; the null-conditional then skips
                // the UI update.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    this.DefaultImage = Data.ImageLoader.GetInstance().GetImageLoadingBitmap();
                    this.UpdateProgress(1);
                    Render();
                });

                this.isImageDownloading = true;
                // Size and rotation are captured before loading, so the completion callback can
                // tell whether the user resized or rotated the node while the download ran.
                var currImgSize = NodeModel.ImageSize;
                var curImgRotateAngle = NodeModel.imgRotateAngle;
                Data.ImageLoader.GetInstance().LoadImage4NodeModel(NodeModel, (double progress) =>
                {
                    UpdateProgress(progress);
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        Render();
                    });
                }, (NodeModel node, BitmapImage bitmapImage) =>
                {
                    // needLoadImage stays cleared, so later calls to LoadImage() do nothing for
                    // this node.
                    needLoadImage = false;
                    this.isImageDownloading = false;
                    this.UpdateProgress(100);
                    // Discards results that arrive for a different node model or after the map has
                    // switched to another map model.
                    if (node == NodeModel && Map.MapModel == node.MapModel)
                    {
                        int imgRotateAngle = NodeModel.ImgRotateAngle;
                        BitmapSource newBitmapImage = (BitmapSource)ContentImage;
                        // A fresh bitmap is rotated by the current angle; with no bitmap, the
                        // existing ContentImage is rotated only by the change since loading began,
                        // e.g. 90 at start and 180 now rotates it a further 90.
                        if (bitmapImage != null)
                        {
                            newBitmapImage = GetRotatedImage(bitmapImage);
                        }
                        else if (curImgRotateAngle != imgRotateAngle)
                        {
                            int changedAngle = imgRotateAngle - curImgRotateAngle;
                            newBitmapImage = GetRotatedImage((BitmapSource)ContentImage, changedAngle);
                        }
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            ContentImage = newBitmapImage;
                            var curImgSize2 = NodeModel.ImageSize;
                            // A changed size or angle needs a new node size and a relayout around
                            // this node; otherwise a plain redraw is enough.
                            if (curImgSize2.Key != currImgSize.Key || curImgSize2.Value != currImgSize.Value || curImgRotateAngle != imgRotateAngle)
                            {

                                AdjustImageSize();
                                Map.RenderWithFocusNode(this);
                            }
                            else
                            {
                                Render();
                            }
                        });
                        // Saves the node model inside a data transaction once the synchronous UI
                        // update has finished.
                        DataInstanceManager.DataTransactionChangeAction(() =>
                        {
                            var nodeRepository = new NodeRepository(Map.DatabaseType);
                            nodeRepository.SaveToDatabase(node);
                        });
                    }
                }, (NodeModel nodeModel, Data.FailedType failedType) =>
                {
                    // Failure path: records the failure type, hides the progress by setting it to
                    // 0, and shows the lost bitmap for Lost or the failed bitmap for any other
                    // type.
                    needLoadImage = false;
                    this.isImageDownloading = false;
                    this.FailedType = failedType;
                    this.UpdateProgress(0);
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        if (failedType == Data.FailedType.Lost)
                        {
                            DefaultImage = Data.ImageLoader.GetInstance().GetImageLostBitmap();
                        }
                        else
                        {
                            DefaultImage = Data.ImageLoader.GetInstance().GetImageFailedBitmap();
                        }
                        Render();
                    });
                });
            }
        }

        /// <summary>
        /// 通过图片ID加载图片
        /// </summary>
        internal void LoadImageWithID()
        {
            // Synchronous path: tries the node's own resource file, then the file of SourceImageID
            // when the own file is missing; an image found only under the source ID is marked to
            // be saved under this node's identifier.
            var needSaveImageToTemp = false;
            var needNotifyDownloadingToServer = false;
            // With an image already present nothing is loaded; the method only raises
            // UploadImageEvent.
            if (ContentImage == null)
            {
                var path = ImageUtil.GetImageNodeResFile(NodeModel.Identifier);
                if (!File.Exists(path))
                {
                    if (!string.IsNullOrEmpty(NodeModel.SourceImageID))
                    {
                        path = ImageUtil.GetImageNodeResFile(NodeModel.SourceImageID);
                        needSaveImageToTemp = true;
                    }
                }
                BitmapSource imageFromPath = null;
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        imageFromPath = GetImageFromPath(path);
                        if (imageFromPath != null)
                        {
                            imageFromPath = GetRotatedImage(imageFromPath);
                        }
                    }
                    catch
                    {

                    }
                }
                // Nothing decoded: falls back to the server download, which may set ContentImage
                // itself; imageFromPath stays null, so the search by ID below still runs.
                if (imageFromPath == null)
                {
                    needSaveImageToTemp = false;
                    LoadImage(NodeModel);
                }
                else
                {
                    ContentImage = imageFromPath;
                    Render();
                }

                // Last attempt: a path found by ImageUtil.SearchImageResPathByID; GetImageFromPath
                // shows an error box and returns null when it cannot read the path.
                if (imageFromPath == null)
                {
                    path = ImageUtil.SearchImageResPathByID(NodeModel.Identifier);
                    try
                    {
                        imageFromPath = GetImageFromPath(path);
                        if (imageFromPath != null)
                        {
                            imageFromPath = GetRotatedImage(imageFromPath);
                        }
                    }
                    catch
                    {
                    }
                }

                // Reached with any decoded image, including one from the first attempt, so every
                // successful local read ends in a save and an UploadImageEvent.
                if (imageFromPath != null)
                {
                    needSaveImageToTemp = true;
                    needNotifyDownloadingToServer = true;
                    ContentImage = imageFromPath;
                    Render();
                }
            }
            else
            {
                needNotifyDownloadingToServer = true;
            }
            if (needSaveImageToTemp)
            {
                SaveImage();
            }
            if (needNotifyDownloadingToServer)
            {
                this.UploadImageEvent?.Invoke(NodeModel);
            }
        }

        /// <summary>
        /// True only when there is no content image and the last load failed with Failed; Lost does
        /// not qualify.
        /// </summary>
        public bool CanImageReDownLoad()
        {
            return ContentImage == null && FailedType == Data.FailedType.Failed;
        }

        /// <summary>
        /// OnLoad caching reads the whole file during EndInit, so the file is not kept open, and
        /// Freeze lets the bitmap cross threads. Any error is shown in a message box and null is
        /// returned.
        /// </summary>
        public BitmapImage GetImageFromPath(string imagePath)
        {
            try
            {
                BitmapImage myBitmapImage = new BitmapImage();
                myBitmapImage.BeginInit();
                myBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                myBitmapImage.UriSource = new Uri(imagePath);
                myBitmapImage.EndInit();
                myBitmapImage.Freeze();
                return myBitmapImage;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }
            return null;
        }

        /// <summary>
        /// Decodes from an in-memory stream; any decoding error yields null. The bitmap is not
        /// frozen here, so callers on worker threads freeze or rotate it before use.
        /// </summary>
        public BitmapImage ByteArrayToBitmapImage(byte[] byteArray)
        {
            BitmapImage bmp = null;

            try
            {
                bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = new MemoryStream(byteArray);
                bmp.EndInit();
            }
            catch
            {
                bmp = null;
            }

            return bmp;
        }

        /// <summary>
        /// Creates the eight handles once, each with an empty frame and the shared handle colour,
        /// and tags each with this node so code holding a handle can reach its node. It then
        /// positions the handles and adds them to the map.
        /// </summary>
        private void initAdorner()
        {
            if (leftAdorner == null)
            {
                var rect = new Rect();
                leftTopAdorner = new VisualAdorner(rect, adornerColor);
                leftBottomAdorner = new VisualAdorner(rect, adornerColor);
                leftAdorner = new VisualAdorner(rect, adornerColor);
                rightTopAdorner = new VisualAdorner(rect, adornerColor);
                rightBottomAdorner = new VisualAdorner(rect, adornerColor);
                rightAdorner = new VisualAdorner(rect, adornerColor);
                topAdorner = new VisualAdorner(rect, adornerColor);
                bottomAdorner = new VisualAdorner(rect, adornerColor);

                leftTopAdorner.Tag = this;
                leftBottomAdorner.Tag = this;
                leftAdorner.Tag = this;
                rightTopAdorner.Tag = this;
                rightBottomAdorner.Tag = this;
                rightAdorner.Tag = this;
                topAdorner.Tag = this;
                bottomAdorner.Tag = this;
            }

            // Must follow creation: ConfigResizingAdorner calls back into initAdorner while
            // leftAdorner is still null.
            ConfigResizingAdorner();

            ShowAdorner();
        }

        /// <summary>
        /// Picks the resize cursor for a handle: horizontal for the side handles, vertical for top
        /// and bottom, and the matching diagonal for corners; any other adorner leaves the cursor
        /// unchanged.
        /// </summary>
        public void ChangeCosur(VisualAdorner adorner)
        {
            if (adorner == leftAdorner || adorner == rightAdorner)
                Map.Cursor = Cursors.SizeWE;
            else if (adorner == leftTopAdorner || adorner == rightBottomAdorner)
                Map.Cursor = Cursors.SizeNWSE;
            else if (adorner == leftBottomAdorner || adorner == rightTopAdorner)
                Map.Cursor = Cursors.SizeNESW;
            else if (adorner == bottomAdorner || adorner == topAdorner)
                Map.Cursor = Cursors.SizeNS;
        }

        /// <summary>
        /// Resize state captured by StartResize: the active handle, the pointer start, and the
        /// image area's position and size at that moment.
        /// </summary>
        VisualAdorner _currentAdorner;
        private Point startResizingPoint;
        double _x;
        double _y;
        double _width;
        double _height;
        /// <summary>
        /// When the node belongs to a map, records the node's state before the change in the
        /// modification pool, then stores the handle, the pointer and the starting image rectangle.
        /// Width and height exclude the margin on each side, so they describe the image area rather
        /// than the whole node.
        /// </summary>
        public void StartResize(Point point, VisualAdorner adorner)
        {
            ELLEDEX.Business.Model.Map.MapModel mapModel = NodeModel.MapModel;
            if(NodeModel != null && mapModel != null)
            {
                ELLEDEX.Business.Model.Node.NodeModel oldNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(NodeModel);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(mapModel, new List<NodeModel>() { oldNodeModel });
            }
            _currentAdorner = adorner;
            startResizingPoint = new Point(point.X, point.Y);

            // E.g. a content rectangle 220 wide with margin.X of 10 gives _width 200.
            _width = ContentRect.Size.Width - margin.X * 2;
            _height = ContentRect.Size.Height - margin.Y * 2;
            _x = Location.X;
            _y = Location.Y;
        }

        /// <summary>
        /// Recomputes the size from the start values and the total pointer movement, so each call
        /// is independent of earlier moves. Side handles change one dimension freely. Corner
        /// handles scale height by the width factor, keeping the aspect ratio, and move the origin
        /// so the opposite corner stays put.
        /// </summary>
        public void OnResize(Point point)
        {

            Vector moveDelta = point - startResizingPoint;
            double tempX = _x;
            double tempY = _y;
            double width = _width;
            double height = _height;

            switch (_currentAdorner)
            {
                case VisualAdorner a when a == leftAdorner:
                    width -= moveDelta.X;
                    tempX += moveDelta.X;
                    break;
                case VisualAdorner a when a == rightAdorner:
                    width += moveDelta.X;
                    break;
                // Left-top example: width 200, height 100 and the pointer 20 to the right give
                // width 180, factor 0.9 and height 90, with X plus 20 and Y plus 10, so the
                // bottom-right corner stays fixed. Corners read only the horizontal movement.
                case VisualAdorner a when a == leftTopAdorner:
                    double tempWidth = width - moveDelta.X;
                    double flagLt = 1;

                    // Guards the division; a zero starting width keeps the factor at 1.
                    if (width != 0)
                    {
                        flagLt = tempWidth / width;
                    }
                    width = tempWidth;
                    tempX += moveDelta.X;


                    var nowHeight_Lt = height * flagLt;
                    tempY = tempY + height - nowHeight_Lt;
                    height = nowHeight_Lt;
                    break;
                // Right-bottom: origin unchanged, width grows by the movement and height by the
                // same factor.
                case VisualAdorner a when a == rightBottomAdorner:
                    double tempWidth2 = width + moveDelta.X;
                    double flagRB = 1;

                    if (width != 0)
                    {
                        flagRB = tempWidth2 / width;
                    }
                    width += moveDelta.X;
                    height *= flagRB;
                    break;
                // Left-bottom: X follows the pointer while Y stays, keeping the top-right corner
                // in place.
                case VisualAdorner a when a == leftBottomAdorner:
                    double tempWidth3 = width - moveDelta.X;
                    double flagLB = 1;

                    if (width != 0)
                    {
                        flagLB = tempWidth3 / width;
                    }

                    width = tempWidth3;
                    tempX += moveDelta.X;
                    height *= flagLB;
                    break;
                // Right-top: X stays and Y moves down by the height lost, keeping the bottom-left
                // corner in place.
                case VisualAdorner a when a == rightTopAdorner:
                    double tempWidth4 = width + moveDelta.X;
                    double flagRT = 1;

                    if (width != 0)
                    {
                        flagRT = tempWidth4 / width;
                    }
                    width = tempWidth4;
                    var nowHeight_Rt = height * flagRT;
                    tempY = tempY + height - nowHeight_Rt;
                    height = nowHeight_Rt;
                    break;
                case VisualAdorner a when a == bottomAdorner:
                    height += moveDelta.Y;
                    break;
                case VisualAdorner a when a == topAdorner:
                    height -= moveDelta.Y;
                    tempY += moveDelta.Y;
                    break;
            }

            // A move that would make either side smaller than MinImageSize is ignored, leaving the
            // size from the last accepted move.
            if (width < MinImageSize || height < MinImageSize)
            {
                return;
            }

            // Free layout stores the offset from the starting position through
            // UpdateRelativePositionWithDrag; other layouts set DefaultPosition directly.
            if (Map.MapModel.isFreelayout)
            {
                UpdateRelativePositionWithDrag(new Point(tempX - _x, tempY - _y), new Point(_x, _y));
            }
            else
            {
                DefaultPosition = new Point(tempX, tempY);
            }
            // Adds the margins back around the image size, then repositions the handles and
            // redraws.
            Size = CalculateTotalSize(new Size(width, height));

            initAdorner();
            Render();
        }
        /// <summary>
        /// Truncates the final image area to integers; if it differs from NodeModel.ImageSize, the
        /// new size is stored and saved and the map relayouts around this node. A local-database
        /// modification check then runs at high priority whenever the node has a map model, and the
        /// resize is reported to the usage uploader with fixed labels.
        /// </summary>
        public void EndResize()
        {
            double newWidth = ContentRect.Size.Width - margin.X * 2;
            double newHeight = ContentRect.Size.Height - margin.Y * 2;
            var curImgSize = NodeModel.ImageSize;
            if (curImgSize.Key != newWidth || curImgSize.Value != newHeight)
            {
                NodeModel.ImageSize = new KeyValuePair<int, int>((int)newWidth, (int)newHeight);
                new NodeRepository(Map.DatabaseType).SaveToDatabase(NodeModel);
                Map.RenderWithFocusNode(this);
                if (Map != null && Map.DatabaseType == Constant.Enums.DatabaseType.Local)
                {
                    FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, Map.DatabaseType, ModifyPriority.high);
                }
            }

            ELLEDEX.Business.Model.Map.MapModel mapModel = NodeModel.MapModel;
            if (NodeModel != null && mapModel != null)
            {
                FileModifyCheckManager.GetInstance().CheckFileModifyState(mapModel, Constant.Enums.DatabaseType.Local, ModifyPriority.high);
            }
            Render();
            SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("调整大小", "图片节点", "鼠标左键拖动");
        }

        /// <summary>
        /// Converts a percentage to the stored fraction, e.g. 45 becomes 0.45 and shows the
        /// indicator; 0, 100 and anything outside that range hide it.
        /// </summary>
        void UpdateProgress(double progress)
        {
            this.progress = progress / 100;
            if (progress > 0 && progress < 100)
            {
                needDrawProgress = true;
            }
            else
            {
                needDrawProgress = false;
            }
        }

        /// <summary>
        /// Draws into the node's own visual in this order: hover frame, outer border with image or
        /// placeholder, progress indicator, then selection outline and handles. Nothing is drawn
        /// while DisableRender is set.
        /// </summary>
        public override void Render(bool renderEditor = true)
        {
            if (DisableRender)
            {
                return;
            }
            using (DrawingContext context = RenderOpen())
            {
                var drawSize = ContentRect.Size;
                MaterialDrawer materialDrawer = _render.MaterialDrawer;
                #region Hover边框
                // The hover outline appears only on unselected nodes, because selection draws its
                // own dashed outline.
                if (Hovered && !Selected)
                {
                    var borderWidth = _hoverGap;
                    Brush brush = new SolidColorBrush(Color.FromArgb(130, 68, 192, 255));
                    if (brush.CanFreeze)
                    {
                        brush.Freeze();
                    }
                    Pen hoverBorderPen = new Pen(brush, borderWidth);
                    if (hoverBorderPen.CanFreeze)
                    {
                        hoverBorderPen.Freeze();
                    }
                    Rect borderRect = getBorderRect(borderWidth);
                    context.PushGuidelineSet(GenerateGuidelines(borderRect.Location, borderRect.Size));
                    materialDrawer.DrawRoundedRectangle(borderRect, _BorderRadius, Brushes.Transparent, hoverBorderPen, context);
                }
                #endregion

                #region 主边框
                // The placeholder is used only when there is no content image; a content image
                // also switches the progress indicator off.
                var useImage = ContentImage;
                bool isDarwTips = false;
                if (ContentImage == null)
                {
                    useImage = DefaultImage;
                    isDarwTips = true;
                }
                else
                {
                    needDrawProgress = false;
                }
                var location = Location;
                var imageRect = new Rect(location.X + margin.X,
                    location.Y + margin.Y,
                    drawSize.Width - (2 * margin.X),
                    drawSize.Height - (2 * margin.Y));
                SolidColorBrush edgeBackground = null;
                // Placeholder sizing: the grey area keeps a 5-pixel inset on each side. A larger
                // placeholder shrinks with its ratio kept: an area of 200 by 100 and a 300 by 300
                // placeholder leave 190 by 90, and 190/90 exceeds 1, so it becomes 90 by 90 at
                // offset (55,5). Smaller placeholders keep their natural size and are centred.
                if(isDarwTips)
                {
                    edgeBackground = new SolidColorBrush(Color.FromArgb(255, 232, 232, 232));
                                        if (useImage.Width > imageRect.Width - 10 || useImage.Height > imageRect.Height - 10)
                    {
                        double tempHeight = 0;
                        double tempWidth = 0;
                        if ((imageRect.Width - 10) / (imageRect.Height - 10) > (useImage.Width / useImage.Height))
                        {
                            tempHeight = imageRect.Height - 10;
                            tempWidth = tempHeight * (useImage.Width / useImage.Height);
                        }
                        else
                        {
                            tempWidth = imageRect.Width - 10;
                            tempHeight = tempWidth * (useImage.Height / useImage.Width);
                        }

                        tempWidth = Math.Round(tempWidth);
                        tempHeight = Math.Round(tempHeight);
                        imageRect = new Rect(imageRect.X + Math.Round((imageRect.Width - tempWidth) / 2),
                        imageRect.Y + Math.Round((imageRect.Height - tempHeight) / 2),
                        tempWidth, tempHeight);
                    }
                    else
                    {
                        var imgHeight = useImage.Height;
                        var imageWidth = useImage.Width;
                        imageRect = new Rect(imageRect.X + Math.Round((imageRect.Width - imageWidth) / 2),
                            imageRect.Y + Math.Round((imageRect.Height - imgHeight) / 2),
                            imageWidth, imgHeight);
                    }
                }
                if(edgeBackground != null) {
                    if (edgeBackground.CanFreeze)
                    {
                        edgeBackground.Freeze();
                    }
                }
                Pen borderPen = new Pen(BorderColor, 2);
                if (borderPen.CanFreeze)
                {
                    borderPen.Freeze();
                }
                materialDrawer.DrawRoundedRectangle(new Rect(location, drawSize), _BorderRadius, edgeBackground, borderPen, context);
                #endregion

                if (useImage != null)
                {
                    materialDrawer.DrawImage(useImage, imageRect, context);
                    // Text is added over the load-failed placeholder, recognised by its name in
                    // the bitmap's string form.
                    if(ContentImage == null && DefaultImage.ToString().Contains("img_loadfailed_default"))
                    {
                        materialDrawer.DrawText(imageRect, context);
                    }
                }

                if (needDrawProgress)
                {
                    // Below 200 on the shorter side, the progress display scales down with it: a
                    // 100 by 150 node gives factor 0.5, a 25-pixel square and font size 8.
                    var fontSize = 16;
                    if (drawSize.Width < 200 || drawSize.Height < 200)
                    {
                        double minLength = Math.Min(drawSize.Width, drawSize.Height);
                        var gapMultiple = minLength / 200;
                        progressDimension = 50 * gapMultiple;
                        fontSize = (int)(16 * gapMultiple);
                    }
                    else
                    {
                        progressDimension = 50;
                    }
                    if (progressDimension < 15)
                    {
                        // Squares under 15 pixels are not drawn; returning here also ends this
                        // drawing pass before the selection outline and base.Render.
                        return;
                    }
                    var testFT = new FormattedText("加载中", System.Globalization.CultureInfo.CurrentUICulture,
                           FlowDirection.LeftToRight, new Typeface("Arial"), fontSize,
                           new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BBBBBB")));
                    var originalFTSize = new Size(testFT.Width, testFT.Height);
                    bool progressTextCanShow = true;

                    var pGap = 5;
                    // Text goes below the square only if square, 10-pixel gap, text height and 5
                    // more fit within the node height and the font is larger than 4; the square
                    // then moves up so square, gap and text are centred as one block.
                    if (progressDimension + 10 + originalFTSize.Height + pGap < drawSize.Height && fontSize > 4)
                    {
                        progressTextCanShow = true;
                    }
                    else
                    {
                        progressTextCanShow = false;
                    }
                    var x = (drawSize.Width - progressDimension) / 2;
                    var y = (drawSize.Height - progressDimension) / 2;
                    if (progressTextCanShow)
                    {
                        y = (drawSize.Height - (progressDimension + 10 + originalFTSize.Height)) / 2;
                    }

                    materialDrawer.DrawRoundedRectangle(new Rect(new Point(location.X + x, location.Y + y), new Size(50, 50)), _BorderRadius, Brushes.Transparent, borderPen, context);
                    Rect progressRect = new Rect(new Point(location.X + x, location.Y + y), new Size(progressDimension, progressDimension));
                    // The drawer receives the stored fraction, not the percentage.
                    materialDrawer.DrawProgress(progressRect, progress, progressBrush, context);
                    if (progressTextCanShow)
                    {
                        materialDrawer.DrawProgressText(progressRect, testFT, context);
                    }
                }

                #region 选取
                // Handles are repositioned from the current ContentRect before drawing so they
                // follow size changes; the outline dash is 3 on, 6 off.
                if (Selected)
                {
                    ConfigResizingAdorner();

                    Rect rect = ContentRect;
                    context.PushGuidelineSet(GenerateGuidelines(rect.Location, rect.Size));
                    Pen rectPen = new Pen(adornerColor, 1);
                    rectPen.DashStyle = new DashStyle(new System.Collections.Generic.List<double> { 3, 6 }, 2);
                    if (rectPen.CanFreeze)
                    {
                        rectPen.Freeze();
                    }
                    Brush rectBrush = Brushes.Transparent;
                    materialDrawer.DrawRoundedRectangle(rect, _BorderRadius, rectBrush, rectPen, context);

                    RenderAdorner();
                }
                #endregion
                context.Close();
            }
            base.Render();
        }

        /// <summary>
        /// A left click on a node without a content image retries loading when the placeholder is
        /// the load-failed or warning bitmap, recognised by name.
        /// </summary>
        public override void OnClick()
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (ContentImage == null)
                {
                    var defaultImgName = DefaultImage.ToString();
                    if (defaultImgName.Contains("img_loadfailed_default") || defaultImgName.Contains("notice_warn_icon@2x"))
                        LoadImageAsync(true);//重新加载图片
                }
            }
        }

        /// <summary>
        /// Draws only the border and the image or placeholder into a caller's context, with no
        /// hover, progress or selection. It shifts right by the fold button width when the fold
        /// button sits on the right and uses a fixed corner radius of 5.
        /// </summary>
        public override void RenderInContext(DrawingContext context, bool bShapeShadow = true, bool renderFoldBtn = true)
        {
            var drawSize = ContentRect.Size;
            MaterialDrawer materialDrawer = _render.MaterialDrawer;

            #region 主边框
            var useImage = ContentImage;
            bool isDarwTips = false;
            if (ContentImage == null)
            {
                useImage = DefaultImage;
                isDarwTips = true;
            }
            var location = Location;
            if (this.FoldBtnPosition == FoldBtnPosition.Right)
            {
                location = new Point(Location.X + foldBtnSize, Location.Y);
            }

            var imageRect = new Rect(location.X + margin.X,
                location.Y + margin.Y,
                drawSize.Width - (2 * margin.X),
                drawSize.Height - (2 * margin.Y));
            SolidColorBrush edgeBackground = null;
            if (isDarwTips)
            {
                edgeBackground = new SolidColorBrush(Color.FromArgb(255, 232, 232, 232));
                if (useImage.Width > imageRect.Width - 10 || useImage.Height > imageRect.Height - 10)
                {
                    double tempHeight = 0;
                    double tempWidth = 0;
                    if ((imageRect.Width - 10) / (imageRect.Height - 10) > (useImage.Width / useImage.Height))
                    {
                        tempHeight = imageRect.Height - 10;
                        tempWidth = tempHeight * (useImage.Width / useImage.Height);
                    }
                    else
                    {
                        tempWidth = imageRect.Width - 10;
                        tempHeight = tempWidth * (useImage.Height / useImage.Width);
                    }

                    tempWidth = Math.Round(tempWidth);
                    tempHeight = Math.Round(tempHeight);
                    imageRect = new Rect(imageRect.X + Math.Round((imageRect.Width - tempWidth) / 2),
                    imageRect.Y + Math.Round((imageRect.Height - tempHeight) / 2),
                    tempWidth, tempHeight);
                }
                else
                {
                    var imgHeight = useImage.Height;
                    var imageWidth = useImage.Width;
                    imageRect = new Rect(imageRect.X + Math.Round((imageRect.Width - imageWidth) / 2),
                        imageRect.Y + Math.Round((imageRect.Height - imgHeight) / 2),
                        imageWidth, imgHeight);
                }
            }

            Pen borderPen = new Pen(BorderColor, 2);
            materialDrawer.DrawRoundedRectangle(new Rect(location, drawSize), 5, edgeBackground, borderPen, context);
            if (useImage != null)
            { 
                materialDrawer.DrawImage(useImage, imageRect, context);
            }
            #endregion
            base.RenderInContext(context, bShapeShadow);
        }

        /// <summary>
        /// 皮肤改变
        /// </summary>
        /// <param name="skinInfo"></param>
        public override void SetSkinInfo(Data.SkinInfo skinInfo, PageLayoutType oldPageLayoutType, PageLayoutType newPageLayoutType, SkinChangeMode skinChange)
        {
            // Applies the skin inside one data transaction and pushes it down the subtree and into
            // bracket nodes. In colour mode the root numbers its children 0, 1, 2 in order, while
            // other nodes give every child their own colour number.
            this.Skin = skinInfo;
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                // Switching to a skin first drops this node's custom skin settings.
                if(skinChange == SkinChangeMode.UseSkin && this.HasCustomSkinInfo())
                {
                    this.ClearCustomSkinInfo();
                }
                if (skinInfo.isColorMode && this.ChildNodes.Count > 0)
                {
                    if (this.IsRootNode())
                    {
                        for (int index = 0; index < this.ChildNodes.Count; index++)
                        {
                            this.ChildNodes[index].MainNodeColorNumber = index;
                        }
                    }
                    else
                    {
                        foreach (var childNode in this.ChildNodes)
                        {
                            childNode.MainNodeColorNumber = this.MainNodeColorNumber;
                        }
                    }

                }
                foreach (var childNode in this.ChildNodes)
                {
                    childNode.SetSkinInfo(skinInfo, oldPageLayoutType, newPageLayoutType, skinChange);
                }
                if (this.Brackets != null && this.Brackets.Any())
                {
                    foreach (var bracket in this.Brackets)
                    {
                        bracket.BracketNode.SetSkinInfo(skinInfo, oldPageLayoutType, newPageLayoutType, skinChange);
                    }
                }
            });
        }

        /// <summary>
        /// Recomputes Size from NodeModel.ImageSize with a width cap of 250, the same way the
        /// constructor does.
        /// </summary>
        public void AdjustImageSize()
        {
            Size adjustImageSize = AdjustImageSizeWithSameXyRatio(250);
            Size = CalculateTotalSize(adjustImageSize);
        }

        /// <summary>
        /// Returns NodeModel.ImageSize unchanged when both sides reach MinImageSize. Otherwise it
        /// takes the content image's size, or 250 by 250, raises a side below MinImageSize to
        /// MinImageSize + 5 keeping the ratio, and caps the width at maxWidth (1000 by 500 becomes
        /// 250 by 125). It then writes the truncated result to NodeModel.ImageSize and, with a map
        /// attached, saves it and requests a modification check.
        /// </summary>
        Size AdjustImageSizeWithSameXyRatio(int maxWidth)
        {
            // Snapshot taken before ImageSize changes, so the modification pool can compare old
            // and new.
            NodeModel oldNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(NodeModel);
            double newW = NodeModel.ImageSize.Key;
            double newH = NodeModel.ImageSize.Value;
            if (newH < MinImageSize || newW < MinImageSize)
            {
                if (ContentImage != null)
                {
                    newW = ContentImage.Width;
                    newH = ContentImage.Height;
                }
                else
                {
                    newW = 250;
                    newH = 250;
                }
                if (newH < MinImageSize || newW < MinImageSize)
                {
                    double scale = newW / newH;
                    if (newH < MinImageSize || newH < newW && newW < MinImageSize)
                    {
                        newH = MinImageSize + 5;
                        newW = Math.Round(newH * scale);
                    }
                    else
                    {
                        newW = MinImageSize + 5;
                        newH = Math.Round(newW / scale);
                    }
                }
                var ratio = newH / newW;
                if (newW > maxWidth)
                {
                    newW = maxWidth;
                    newH = newW * ratio;
                }
                NodeModel.ImageSize = new KeyValuePair<int, int>((int)newW, (int)newH);
                if(Map != null)
                {
                    FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { oldNodeModel });
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        this.SaveData();
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, Map.DatabaseType, ModifyPriority.high);
                    });
                }
                return new Size(newW, newH);
            }
            else
            {
                return new Size(newW, newH);
            }
        }

        /// <summary>
        /// 选中状态
        /// </summary>
        public override void Select()
        {
            // Handles are created and shown only when the node is on a map and has a parent.
            base.Select();
            if (Map != null && this.Parent != null)
            {
                initAdorner();
                Render();
            }
        }

        public override void UnSelect()
        {
            base.UnSelect();
            // Handles leave the map before the redraw, so no stale handles remain.
            HideAdorner();
            Render();
        }

        public override void Hover()
        {
            // The redraw is needed because Render reads Hovered to decide on the hover frame.
            base.Hover();
            Render();
        }

        public override void UnHover()
        {
            base.UnHover();
            Render();
        }

        // 画线锚点：开始点
        public override Point GetDrawLineStartPoint()
        {
            // RightMap starts lines at the bottom centre; BaseMap and FishBone at the right
            // middle; any other layout passes (0,0) to MakePoint.
            double x = 0, y = 0;
            if (Map.MapModel.LayoutType == PageLayoutType.RightMap)
            {
                x = Width / 2 + Location.X;
                y = Location.Y + Height;
            }
            else if (Map.MapModel.LayoutType == PageLayoutType.BaseMap || Map.MapModel.LayoutType == PageLayoutType.FishBone)
            {
                x = Location.X + Width;
                y = Location.Y + Height / 2;
            }
            return MakePoint(x, y);
        }

        // 画线锚点：结束点
        public override Point GetDrawLineEndPoint()
        {
            // Counterpart of the start point: top centre for RightMap, left middle for BaseMap and
            // FishBone, (0,0) otherwise.
            double x = 0, y = 0;
            if (Map.MapModel.LayoutType == PageLayoutType.RightMap)
            {
                x = Width / 2 + Location.X;
                y = Location.Y;
            }
            else if (Map.MapModel.LayoutType == PageLayoutType.BaseMap || Map.MapModel.LayoutType == PageLayoutType.FishBone)
            {
                x = Location.X;
                y = Location.Y + Height / 2;
            }
            return MakePoint(x, y);
        }

        /// <summary>
        /// 获取图片路径
        /// </summary>
        /// <returns></returns>
        string getImagePath()
        {
            // Returns the first entry in the images folder whose full path contains the node
            // identifier as a substring, or null when the folder does not exist.
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RensaTro\\1.0.0.0\\Images";
            if (Directory.Exists(path))
            {
                var imgFilePath = Directory.GetFileSystemEntries(path).FirstOrDefault(p => p.Contains(NodeModel.Identifier));
                return imgFilePath;
            }

            return null;
        }

        /// <summary>
        /// 获取旋转后的图片源
        /// </summary>
        public BitmapSource GetRotatedImage(BitmapSource item, int changedAngle)
        {
            // Normalises the angle, e.g. -90 becomes 270; zero returns the input unchanged.
            if (changedAngle != 0)
            {
                var ang = (changedAngle + 360) % 360;
                return RotateImage(item, ang);
            }
            else
            {
                return item;
            }
        }


        /// <summary>
        /// 获取旋转后的图片源
        /// </summary>
        public BitmapSource GetRotatedImage(BitmapSource item)
        {
            // Uses the node model's stored angle; the result is either a frozen rotated bitmap or
            // the input itself.
            if (NodeModel.ImgRotateAngle != 0)
            {
                var ang = (NodeModel.ImgRotateAngle + 360) % 360;
                return RotateImage(item, ang);
            }
            else
            {
                return item;
            }
        }

        /// <summary>
        /// 旋转图片
        /// </summary>
        /// <param name="item"></param>
        /// <param name="Angle"></param>
        /// <returns></returns>
        public BitmapSource RotateImage(BitmapSource item, int Angle)
        {
            // Wraps the source in a TransformedBitmap rotated by the angle and freezes it; frozen
            // sources are cloned first. On failure the error is logged and the input, cloned if it
            // was frozen, is returned unrotated.
            try
            {
                if (item.IsFrozen)
                {
                    item = item.Clone();
                }
                BitmapSource src = item;
                var tb = new TransformedBitmap();
                tb.BeginInit();
                tb.Source = src;
                RotateTransform rt = new RotateTransform(Angle);
                tb.Transform = rt;
                tb.EndInit();
                src = tb;
                if (src.CanFreeze)
                {
                    src.Freeze();
                }
                return src;
            }
            catch (Exception error)
            {
                Logger.LogException("生成旋转后图片出错！", error);
            }

            return item;

        }

        /// <summary>
        /// 保存图片
        /// </summary>
        public void SaveImage()
        {
            // Writes ContentImage as the node identifier plus .png in the images folder, creating
            // the folder first. The stored rotation is undone so the file holds unrotated pixels,
            // matching loaders that rotate after reading: an angle of 90 or 450 is undone by 270.
            // The repository compressor is tried with 2 as its limit, and if it yields no bytes or
            // throws, the image is PNG-encoded directly.
            try
            {
                string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RensaTro\\1.0.0.0\\Images";
                string filePath = path + "\\" + NodeModel.Identifier + ".png";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                
                if(ContentImage == null)
                {return;}

                // Works on a copy so rotation and encoding do not touch the displayed bitmap.
                var imageData = ContentImage.CloneCurrentValue();
                try
                {
                    if (NodeModel.ImgRotateAngle != 0)
                    {
                        var ang = (360 - NodeModel.ImgRotateAngle % 360) % 360;
                        imageData = RotateImage(imageData, ang);
                    }
                    var bytesCompress = NodeRepository.CompressBitmapSourceToLessNumMB(imageData, 2);

                    if (bytesCompress != null && bytesCompress.Length > 0)
                    {
                        SaveByteIntoFile(bytesCompress, filePath);
                        // 保存
                        return;
                    }
                }
                catch(Exception ex)
                {
                    Logger.LogException("保存图片出错！", ex);
                }
                // Fallback reached when compression yields nothing or throws.
                SaveBitmapImageIntoFile(imageData, filePath);

            }
            catch(Exception ex)
            {
                Logger.LogException("保存图片出错！", ex);
            }
        }

        /// <summary>
        /// PNG encoder for a .png extension in any letter case, JPEG for anything else.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapEncoder GetBitmapEncoder(string filePath)
        {
            var extension = System.IO.Path.GetExtension(filePath);
            if (extension.ToLower().Equals(".png"))
            {
                return new PngBitmapEncoder();
            }
            else
            {
                return new JpegBitmapEncoder();
            }
        }

        /// <summary>
        /// 删除图片
        /// </summary>
        public void DeleteImage()
        {
            // Deletes the first folder entry whose path contains the identifier; errors are logged
            // and not rethrown.
            try
            {
                string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\RensaTro\\1.0.0.0\\Images";
                if (Directory.Exists(path))
                {
                    var imgFilePath = Directory.GetFileSystemEntries(path).FirstOrDefault(p => p.Contains(NodeModel.Identifier));
                    if (!string.IsNullOrEmpty(imgFilePath))
                        File.Delete(imgFilePath);
                }
            }
            catch(Exception ex)
            {
                Logger.LogException("删除图片出错！", ex);
            }
        }

        /// <summary>
        /// 保存图片源至文件
        /// </summary>
        /// <param name="bitmapImage"></param>
        /// <param name="filePath"></param>
        private void SaveBitmapImageIntoFile(BitmapSource bitmapImage, string filePath)
        {
            // Always encodes one PNG frame, whatever the file extension; write errors are logged
            // and not rethrown.
            System.Windows.Media.Imaging.BitmapEncoder bitmapEncoder = new PngBitmapEncoder();

            bitmapEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapImage));
            try
            {
                using (var fileStream = new System.IO.FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    bitmapEncoder.Save(fileStream);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("保存图片至本地时出错！", ex);
            }
        }

        private void SaveByteIntoFile(byte[] buffer, string filePath)
        {
            try
            {
                // FileMode.Create replaces an existing file; write errors are swallowed.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lays out the eight handle frames around ContentRect, creating the handles first if
        /// needed; creation runs this method again through initAdorner, so the early return avoids
        /// doing the layout twice.
        /// </summary>
        public void ConfigResizingAdorner()
        {
            if (this.leftAdorner == null)
            {
                this.initAdorner();
                return;
            }
            // Inflating by half a handle on each side centres every handle on an edge of the
            // content rectangle. A ContentRect at (100,100) sized 200 by 100 becomes (95,95) sized
            // 210 by 110 with GapX 100 and GapY 50, so the top handle spans x 195 to 205 around
            // the midpoint 200 and the left handle sits at (95,145).
            var margin = AdornerSize / 2;
            var rect = Rect.Inflate(ContentRect, new Size(margin, margin));
            Size AdornerSizeSize = new Size(AdornerSize, AdornerSize);
            var GapX = Math.Round((rect.Width - AdornerSize) / 2);
            var GapY = Math.Round((rect.Height - AdornerSize) / 2);
            LeftTopEdgeArea = new Rect(rect.Location, AdornerSizeSize);
            RightTopEdgeArea = new Rect(new Point(rect.X + rect.Width - AdornerSize, rect.Y), AdornerSizeSize);

            LeftBottomEdgeArea = new Rect(new Point(rect.X, rect.Y + rect.Height - AdornerSize), AdornerSizeSize);
            RightBottomEdgeArea = new Rect(new Point(rect.X + rect.Width - AdornerSize, rect.Y + rect.Height - AdornerSize), AdornerSizeSize);

            LeftEdgeArea = new Rect(new Point(rect.X, rect.Y + GapY), AdornerSizeSize);
            RightEdgeArea = new Rect(new Point(rect.X + rect.Width - AdornerSize, rect.Y + GapY), AdornerSizeSize);

            TopEdgeArea = new Rect(new Point(rect.X + GapX, rect.Y), AdornerSizeSize);
            BottomEdgeArea = new Rect(new Point(rect.X + GapX, rect.Y + rect.Height - AdornerSize), AdornerSizeSize);

            this.leftAdorner.Frame = LeftEdgeArea;
            this.leftTopAdorner.Frame = LeftTopEdgeArea;
            this.leftBottomAdorner.Frame = LeftBottomEdgeArea;
            this.rightAdorner.Frame = RightEdgeArea;
            this.rightTopAdorner.Frame = RightTopEdgeArea;
            this.rightBottomAdorner.Frame = RightBottomEdgeArea;
            this.topAdorner.Frame = TopEdgeArea;
            this.bottomAdorner.Frame = BottomEdgeArea;
        }

        /// <summary>
        /// 显示调整大小热点区域
        /// </summary>
        public void ShowAdorner()
        {
            // The presence of leftAdorner stands for all eight, so repeated calls do not add the
            // handles twice.
            if (Map != null && leftAdorner != null && !Map.ContainVisualCtrl(leftAdorner))
            {
                Map.AddVisualCtrl(leftAdorner);
                Map.AddVisualCtrl(leftTopAdorner);
                Map.AddVisualCtrl(leftBottomAdorner);
                Map.AddVisualCtrl(rightAdorner);
                Map.AddVisualCtrl(rightTopAdorner);
                Map.AddVisualCtrl(rightBottomAdorner);
                Map.AddVisualCtrl(topAdorner);
                Map.AddVisualCtrl(bottomAdorner);
            }
        }

        /// <summary>
        /// 隐藏调整大小热点区域
        /// </summary>
        public void HideAdorner()
        {
            // Removes all eight without checking whether they were added.
            if (Map != null && leftAdorner != null)
            {
                Map.RemoveVisualCtrl(leftAdorner);
                Map.RemoveVisualCtrl(leftTopAdorner);
                Map.RemoveVisualCtrl(leftBottomAdorner);
                Map.RemoveVisualCtrl(rightAdorner);
                Map.RemoveVisualCtrl(rightTopAdorner);
                Map.RemoveVisualCtrl(rightBottomAdorner);
                Map.RemoveVisualCtrl(topAdorner);
                Map.RemoveVisualCtrl(bottomAdorner);
            }
        }

        /// <summary>
        /// Needs the handles to exist; Render calls ConfigResizingAdorner first, which creates
        /// them.
        /// </summary>
        public void RenderAdorner()
        {
            leftAdorner.Render();
            leftTopAdorner.Render();
            leftBottomAdorner.Render();
            rightAdorner.Render();
            rightTopAdorner.Render();
            rightBottomAdorner.Render();
            topAdorner.Render();
            bottomAdorner.Render();
        }

        /// <summary>
        /// Raised by LoadImageWithID with the node model once an image is available for the node.
        /// </summary>
        public delegate void UploadImageDelegate(NodeModel NodeModel);
        public UploadImageDelegate UploadImageEvent;
    }
}
