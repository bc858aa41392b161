/*
 * Turns a mind map node and all its descendants into a paginated WPF FlowDocument, then previews
 * and prints it. InitPrintDoc sizes the pages from the chosen printer paper. LoadTextModeData
 * fills the blocks, building each paragraph from the node's text, styled runs, inline formulas,
 * tables, links and images. LoadXps paginates the result and writes it in the background into an
 * in-memory XPS package for the DocumentViewer. PrintDocument then prints all pages or a page
 * range from the paginator that LoadXps creates, and does nothing if LoadXps has not run.
 * AddContent stores the node's style lists in fields; AnasysText reads them and fills typeBlocks,
 * which AddText resets on every call.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Mind.FormulaLib.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace ELLEDEX.MapLibrary.PrintScreenshot
{
    public class MapPrintDocument
    {
        private MindMap _map;
        public delegate void ChangeStateDelegate(bool visible);
        public delegate void SendInfoDelegate(string info);
        /// <summary>
        /// Plain public delegate fields, not events: assigning one replaces any earlier handler,
        /// and each is invoked only when set. It receives true while preview pages are being
        /// written and false once the viewer has its document.
        /// </summary>
        public ChangeStateDelegate LoadingVisibleChanged;
        /// <summary>
        /// Receives true when printing starts and false only after a successful print.
        /// </summary>
        public ChangeStateDelegate PrintStateChanged;
        /// <summary>
        /// Receives the preview progress text, once for each newly reached page number.
        /// </summary>
        public SendInfoDelegate UpdateProgress;
        private FlowDocument flowDocument;
        private PageMediaSize currPageSize;
        /// <summary>
        /// Set only by LoadXps; PrintDocument checks it to tell whether a preview has been built.
        /// </summary>
        private DocumentPaginator DocumentPaginator;
        private FlowDocumentPaginator flowDocumentPaginator;
        private DocumentViewer documentViewer;
        private XpsDocument xpsDoc;
        /// <summary>
        /// Highest page number the XPS writer has reported so far; the completion handler compares
        /// it with pageCount.
        /// </summary>
        private int loadingNum;
        private int pageCount;
        /// <summary>
        /// Shared by every instance as the base font of every paragraph.
        /// </summary>
        private static FontFamily font = new FontFamily("等线");
        private delegate void PrintCallBack(bool success);

        public MapPrintDocument(MindMap map)
        {
            _map = map;
            this.flowDocument = new FlowDocument();
        }

        /// <summary>
        /// Reads the values set by InitPrintDoc; after landscape selection width and height are
        /// already swapped.
        /// </summary>
        public Size PageSize => new Size(this.flowDocument.PageWidth, this.flowDocument.PageHeight);

        /// <summary>
        /// Kept by PrintDocument so PrintTask can read its page range, queue and ticket.
        /// </summary>
        private PrintDialog _PrintDialog;

        /// <summary>
        /// 初始化打印文档
        /// </summary>
        public void InitPrintDoc(PrintDialog printDialog)
        {
            // The media sizes come from the queue's capabilities, so only sizes the selected
            // printer supports can match the ticket's paper name.
            var capabilities = printDialog.PrintQueue.GetPrintCapabilities();
            //获取PageMediaSizeCapability对象
            var mediaSizes = capabilities.PageMediaSizeCapability;
            //找到与选择的页面尺寸匹配的元素
            currPageSize = mediaSizes.FirstOrDefault(p => p.PageMediaSizeName == printDialog.PrintTicket.PageMediaSize.PageMediaSizeName);
            if (currPageSize == null)
            {
                //打印纸张未指定，采用A4纸打印
                currPageSize = mediaSizes.FirstOrDefault(p => p.PageMediaSizeName == PageMediaSizeName.ISOA4);
            }
            // Left, top and right padding are 80 units and the bottom is 60; they are subtracted
            // from the page size when the text is laid out.
            this.flowDocument.PagePadding = new Thickness(80, 80, 80, 60);
            // PageMediaSize reports width and height in 1/96-inch units, the same units WPF layout
            // uses. For ISO A4 (210 × 297 mm) that is about 793.7 × 1122.5.
            double width = (double)currPageSize.Width;
            double height = (double)currPageSize.Height;
            this.flowDocument.PageWidth = width;
            this.flowDocument.PageHeight = height;
            // Media sizes are always given for portrait, so landscape swaps them. With A4 the page
            // becomes about 1122.5 wide and 793.7 high.
            if (printDialog.PrintTicket.PageOrientation == PageOrientation.Landscape)
            {
                this.flowDocument.PageWidth = height;
                this.flowDocument.PageHeight = width;
            }
            // Setting the column width to the whole page width keeps the FlowDocument to one
            // column; without it, a wide page would be split into several columns.
            this.flowDocument.ColumnWidth = this.flowDocument.PageWidth;
        }

        /// <summary>
        /// Paginates the text document and writes it in the background into an in-memory XPS
        /// package; the viewer gets it when every page is written. Returns the page count.
        /// </summary>
        public int LoadXps(DocumentViewer docViewer)
        {
            this.documentViewer = docViewer;
            this.flowDocumentPaginator = new FlowDocumentPaginator(this.flowDocument);
            this.DocumentPaginator = this.flowDocumentPaginator;
            // This count is both the denominator of the progress text and the value the completion
            // handler waits for.
            this.pageCount = this.flowDocumentPaginator.PageCount;
            this.loadingNum = 0;
            this.LoadingVisibleChanged?.Invoke(true);

            // The package lives only in memory; nothing is written to disk.
            Package package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
            Uri uri = new Uri("pack://PrintPreviewDocument.xps");
            // The pack URI is fixed, and PackageStore.AddPackage throws if the URI is already
            // registered. Removing it first lets each preview replace the previous one.
            PackageStore.RemovePackage(uri);
            // Registering the package lets the XPS document resolve its own pack URIs when
            // GetFixedDocumentSequence reads it back.
            PackageStore.AddPackage(uri, package);
            this.xpsDoc = new XpsDocument(package, CompressionOption.SuperFast, uri.AbsoluteUri);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(this.xpsDoc);
            writer.WritingProgressChanged += Writer_WritingProgressChanged;
            writer.WritingCompleted += Writer_WritingCompleted;
            // WriteAsync returns at once. Pages are serialized later on the dispatcher, and the
            // two handlers above report progress and hand over the result, so the caller gets the
            // page count before the preview exists.
            writer.WriteAsync(this.DocumentPaginator);
            return this.pageCount;
        }

        private void Writer_WritingProgressChanged(object sender, System.Windows.Documents.Serialization.WritingProgressChangedEventArgs e)
        {
            // Progress events can repeat a page number, so only a higher number updates the text.
            // With pageCount 12, reaching page 3 sends "3/12".
            if (this.loadingNum < e.Number)
            {
                this.loadingNum = e.Number;
                var info = "正在加载 " + this.loadingNum + "/" + this.pageCount + " 页";
                this.UpdateProgress?.Invoke(info);
            }
        }

        private void Writer_WritingCompleted(object sender, System.Windows.Documents.Serialization.WritingCompletedEventArgs e)
        {
            try
            {
                // The document reaches the viewer, and the loading indicator is hidden, only when
                // at least one page exists and the last reported page equals the page count read
                // in LoadXps.
                if (this.pageCount == 0 || this.loadingNum != this.pageCount)
                {
                    return;
                }
                var documentSequence = this.xpsDoc.GetFixedDocumentSequence();
                this.documentViewer.Document = documentSequence;
                this.LoadingVisibleChanged?.Invoke(false);
            }
            catch (Exception e2)
            {
                Logger.LogWarn("生成预览异常终止", e2);
            }
            // Reached after the viewer assignment or after a logged exception, but not after the
            // early return above.
            this.xpsDoc.Close();
        }

        /// <summary>
        /// Runs synchronously on the calling thread despite its name. It reports true to the
        /// callback when printing finishes and false when any exception is thrown; with no dialog
        /// stored it never calls the callback.
        /// </summary>
        private void PrintTask(PrintCallBack printCallback)
        {
            if (this._PrintDialog != null)
            {
                try
                {
                    if (this._PrintDialog.PageRangeSelection == PageRangeSelection.AllPages)
                    {
                        // With all pages selected the paginator goes straight to the dialog, and
                        // "userpages" is the job description shown in the print queue.
                        this._PrintDialog.PrintDocument(this.DocumentPaginator, "userpages");
                    }
                    else
                    {
                        // The URI is made by joining day of year, hour, minute and second with no
                        // separators. A second call within the same second builds the same URI;
                        // AddPackage then throws and the catch reports failure.
                        var uniqueId = DateTime.Now.DayOfYear.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString();
                        var temPackUri = "pack://temp" + uniqueId + ".xps";

                        MemoryStream stream = new MemoryStream();

                        var tempPackage = System.IO.Packaging.Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
                        PackageStore.AddPackage(new Uri(temPackUri), tempPackage);

                        XpsDocument xpsDocument = new XpsDocument(tempPackage, CompressionOption.SuperFast, temPackUri);
                        var documentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                        // The whole document is written synchronously into a temporary XPS package
                        // so single pages can be fetched from its fixed document sequence by
                        // index.
                        documentWriter.Write(this.DocumentPaginator);

                        var documentSequence = xpsDocument.GetFixedDocumentSequence();

                        var dialogXpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(this._PrintDialog.PrintQueue);
                        var dialogCollator = (VisualsToXpsDocument)dialogXpsDocumentWriter.CreateVisualsCollator();
                        // PageFrom and PageTo are 1-based and inclusive, while GetPage is 0-based.
                        // Pages 2 to 4 give indexes 1, 2 and 3.
                        for (int i = this._PrintDialog.PageRange.PageFrom - 1; i < this._PrintDialog.PageRange.PageTo; i++)
                        {
                            var documentVisual = documentSequence.DocumentPaginator.GetPage(i).Visual;
                            // Each page visual is wrapped in a fresh container, and removed from
                            // it after writing, so it is attached to this wrapper only while the
                            // collator writes it.
                            var appendix = new ContainerVisual();
                            appendix.Children.Add(documentVisual);
                            dialogCollator.Write(appendix, this._PrintDialog.PrintTicket);
                            appendix.Children.Remove(documentVisual);
                        }
                        // Ends the batch so the collected pages are sent to the printer as one
                        // job.
                        dialogCollator.EndBatchWrite();
                        xpsDocument.Close();
                        stream.Close();
                        stream.Dispose();
                    }
                }
                catch
                {
                    printCallback?.Invoke(false);
                    return;
                }
                printCallback?.Invoke(true);
            }
        }

        public void PrintDocument(PrintDialog printDialog)
        {
            _PrintDialog = printDialog;
            // The paginator is created by LoadXps, so printing has to follow a preview.
            if (this.DocumentPaginator == null)
            {
                return;
            }
            this.PrintStateChanged?.Invoke(true);

            PrintTask(new PrintCallBack(success=>
            {
                // After a failure PrintStateChanged(false) is never raised, so the printing state
                // the caller shows stays on.
                if(success)
                    this.PrintStateChanged?.Invoke(false);
            }));
        }

        /// <summary>
        /// 加载文本流文档内容
        /// </summary>
        public async Task LoadTextModeData(FrameworkElement ele, MindBaseNode node)
        {
            // Clearing first lets the same instance be reloaded for another node without keeping
            // old content.
            this.flowDocument.Blocks.Clear();
            ele.Cursor = Cursors.Wait;
            Paragraph paragraph = new Paragraph();
            // Returns with the blocks already cleared and the wait cursor still set on the
            // element.
            if (node == null)
            {
                return;
            }
            this.SetParagraphStyle(paragraph, node);
            // The root's content is read as a normal node; its paragraph comes first and the
            // dividing line follows it.
            this.AddContent(paragraph, node as MindNormalNode);
            this.flowDocument.Blocks.Add(paragraph);
            AddDividingLine();
            // Awaited because image nodes may have to load their pictures; the normal cursor
            // returns only after the whole subtree is added.
            await this.AddChildNodeToFlowDocument(node);
            ele.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Draws a black bar one unit high as wide as the current column width, so InitPrintDoc
        /// must run first for the bar to match the page.
        /// </summary>
        public void AddDividingLine()
        {
            Paragraph paragraph = new Paragraph();
            InlineUIContainer inlineUIContainer = new InlineUIContainer();
            Border borderCtrl = new Border();
            borderCtrl.Background = new SolidColorBrush(Colors.Black);
            borderCtrl.Width = flowDocument.ColumnWidth;
            borderCtrl.Height = 1;
            inlineUIContainer.Child = borderCtrl;
            paragraph.Inlines.Add(inlineUIContainer);
            this.flowDocument.Blocks.Add(paragraph);
        }

        /// <summary>
        /// 设置段落样式
        /// </summary>
        private void SetParagraphStyle(Paragraph para, MindBaseNode node)
        {
            para.FontFamily = font;
            para.TextAlignment = TextAlignment.Left;
            // The level chooses font size, weight and indent, and the path text is put before the
            // node text with a trailing space.
            var level = node.GetNodeLevel();
            var path = node.GetNodePath();
            if (!string.IsNullOrEmpty(path))
            {
                path = path + " ";
            }
            switch (level)
            {
                //节点级别为0
                case 0:
                    {
                        para.FontSize = 32;
                        para.FontWeight = FontWeights.Bold;
                        break;
                    }
                //节点级别为1
                case 1:
                    {
                        var run = new Run(path)
                        {
                            FontSize = 24,
                            BaselineAlignment = BaselineAlignment.Center
                        };
                        para.Inlines.Add(run);

                        // The path run and the paragraph share a size so the number and the
                        // heading text line up.
                        para.FontSize = 24;
                        para.FontWeight = FontWeights.Bold;
                        para.Padding = new Thickness(3, 8, 3, 3);
                        para.Margin = new Thickness(0, 14.4, 0, 24);
                        break;
                    }
                //节点级别为2
                case 2:
                    {
                        Run run = new Run(path)
                        {
                            FontSize = 18,
                            BaselineAlignment = BaselineAlignment.Center
                        };
                        para.Inlines.Add(run);

                        para.FontSize = 18;
                        para.FontWeight = FontWeights.Bold;
                        para.Padding = new Thickness(3, 8, 3, 3);
                        // The indent grows by 20 for each level below 1, so level 2 is indented by
                        // 20 and level 3 by 40.
                        para.Margin = new Thickness(20 * (level - 1), 10.8, 0, 18);
                        break;
                    }
                //节点级别为3
                case 3:
                    {
                        Run run = new Run(path)
                        {
                            FontSize = 16,
                            BaselineAlignment = BaselineAlignment.Center
                        };
                        para.Inlines.Add(run);

                        para.FontSize = 16;
                        para.FontWeight = FontWeights.Bold;
                        para.Padding = new Thickness(3, 8, 3, 3);
                        para.Margin = new Thickness(20 * (level - 1), 12, 0, 15);
                        break;
                    }
                // Covers level 4 and deeper, and any level the cases above do not list. Level 5 is
                // indented by 80; a paragraph with a path prefix is bold and spaced more widely
                // than one without.
                default:
                    {
                        para.FontSize = 15;
                        para.LineHeight = 20;
                        if (!string.IsNullOrEmpty(path))
                        {
                            Run run = new Run(path)
                            {
                                FontSize = 15,
                                BaselineAlignment = BaselineAlignment.Center
                            };
                            para.Inlines.Add(run);
                            para.FontWeight = FontWeights.Bold;
                            para.Margin = new Thickness(20 * (level - 1), 10, 0, 10);
                        }
                        else
                        {
                            para.Margin = new Thickness(20 * (level - 1), 5, 0, 5);
                        }
                        break;
                    }
            }
            // Applied after the level styles so note nodes always end up normal weight and italic,
            // even at heading levels.
            if (node.NodeModel.NodeType == MMNodeType.NOTE)
            {
                para.FontWeight = FontWeights.Normal;
                para.FontStyle = FontStyles.Italic;
            }
            var color = node.NodeModel.TextColor;
            if (!string.IsNullOrEmpty(color))
            {
                // The paragraph color comes from an RGBA string, while run colors in AddText use
                // ARGB strings.
                para.Foreground = Utils.BrushFromRgbaStr(color);
            }
        }

        /// <summary>
        /// 加载节点内容
        /// </summary>
        private void AddContent(Paragraph paragraph, MindNormalNode node)
        {
            // Text is split around formulas, tables and links, each keyed by its character
            // position in the node text. The plain parts between them become styled runs through
            // AddText, and each part's absolute range tells AnasysText which style models apply.
            var text = node.NodeModel.Text;
            var formulas = node.NodeModel.FormulaModels;
            var tables = node.NodeModel.TableInfos;
            var links = node.NodeModel.LinkModels;
            // Stored in fields because AnasysText, called from AddText, reads them for every
            // character of every run this node produces.
            this.attributeList = node.NodeModel.TextAttributeModels;
            this.foregroundList = node.NodeModel.FgColorModels;
            this.backgroundList = node.NodeModel.BgColorModels;
            this.markLineList = node.NodeModel.MarkLineModels;
            int lastEnd = 0;
            // Keyed by position, so two objects at the same position make Dictionary.Add throw and
            // stop this node's content.
            Dictionary<int, object> objectDic = new Dictionary<int, object>();
            if (formulas?.Count > 0)
            {
                foreach (var formula in formulas)
                {
                    objectDic.Add(formula.formulaLocation, formula);
                }
            }
            if (tables?.Count > 0)
            {
                foreach (var table in tables)
                {
                    objectDic.Add(table.loc, table);
                }
            }
            if (links?.Count > 0)
            {
                foreach (var link in links)
                {
                    objectDic.Add(link.LinkRange.Location, link);
                }
            }
            if (objectDic.Count > 0)
            {
                // Objects are handled in ascending text position, and every segment of text is
                // emitted only once. Once a key reaches the text's end, every later key does too,
                // which is why the branches break.
                var sortedKeys = objectDic.Keys.OrderBy(s => s).ToList();
                // End of the most recent link seen. A later formula or table that starts before
                // this end is drawn as part of that link.
                var linkRangeEndIndex = 0;
                foreach (var key in sortedKeys)
                {
                    var obj = objectDic[key];
                    if (obj is FormulaModel formula)
                    {
                        if (key >= text.Length)
                        {
                            break;
                        }
                        //检查公式前的文本
                        if (key > lastEnd && key < text.Length)
                        {
                            var currLocation = lastEnd;
                            var nextLocation = key;
                            // When the last link's end lies beyond lastEnd, the gap up to this
                            // formula is drawn as link text first, stopping at whichever comes
                            // first, the link end or the formula.
                            if (linkRangeEndIndex > currLocation)
                            {
                                var linkMin = Math.Min(linkRangeEndIndex, nextLocation);
                                var linkLength = linkMin - currLocation;
                                var linkStr = text.Substring(currLocation, linkLength);
                                AddText(paragraph, linkStr, true, new Range(lastEnd, linkLength));
                                currLocation = linkMin;
                            }
                            // Any text left between the link part and the formula is emitted
                            // plain.
                            if (nextLocation > currLocation)
                            {
                                var length = nextLocation - currLocation;
                                var subStr = text.Substring(currLocation, length);
                                AddText(paragraph, subStr, false, new Range(currLocation, length));
                            }
                        }
                        var isLink = linkRangeEndIndex > key;
                        AddFormula(paragraph, formula.formulaLatex, isLink);
                        // A formula or table takes exactly one character of the text, so
                        // consumption resumes right after its position, or after an emitted link.
                        lastEnd = Math.Max(lastEnd, key + 1);
                    }
                    else if (obj is TableInfo table)
                    {
                        if (key >= text.Length)
                        {
                            break;
                        }
                        //检查表格前的文本
                        if (key > lastEnd && key < text.Length)
                        {
                            var currLocation = lastEnd;
                            var nextLocation = key;
                            // Same handling of a link end beyond lastEnd as before formulas.
                            if (linkRangeEndIndex > currLocation)
                            {
                                var linkMin = Math.Min(linkRangeEndIndex, nextLocation);
                                var linkLength = linkMin - currLocation;
                                var linkStr = text.Substring(currLocation, linkLength);
                                AddText(paragraph, linkStr, true, new Range(lastEnd, linkLength));
                                currLocation = linkMin;
                            }
                            if (nextLocation > currLocation)
                            {
                                var length = nextLocation - currLocation;
                                var subStr = text.Substring(currLocation, length);
                                AddText(paragraph, subStr, false, new Range(currLocation, length));
                            }
                        }
                        //插入表格
                        var location = key;
                        // A newline before the table, styled by the table's placeholder character,
                        // puts the table on its own line.
                        var subStr2 = "\n";
                        AddText(paragraph, subStr2, false, new Range(location, subStr2.Length));
                        AddTable(paragraph, table);

                        lastEnd = Math.Max(lastEnd, key + 1);
                        // A newline follows the table only when text remains after it, so a table
                        // at the end of the text adds no empty line.
                        if(lastEnd < text.Length)
                        {
                            var subStr3 = "\n";
                            AddText(paragraph, subStr3, false, new Range(lastEnd, subStr3.Length));
                        }

                    }
                    else if (obj is LinkModel link)
                    {
                        var key_end = link.LinkRange.End;
                        //将下一个超链接的结束位置传给下一个关键字
                        linkRangeEndIndex = key_end;
                        if (key >= text.Length)
                        {
                            break;
                        }

                        // Text between the previous object and this link is emitted plain, and
                        // consumption moves to the link start.
                        if (key > lastEnd)
                        {
                            var length = key - lastEnd;
                            var subStr = text.Substring(lastEnd, length);
                            AddText(paragraph, subStr, false, new Range(lastEnd, length));
                            lastEnd = key;
                        }

                        var len = link.LinkRange.Length;
                        // The link text is emitted only when the whole range fits inside the text.
                        // Otherwise lastEnd stays put, and a following formula or table, or the
                        // tail, emits that text.
                        if (key_end <= text.Length)
                        {
                            var subStr = text.Substring(lastEnd, len);
                            AddText(paragraph, subStr, true, new Range(lastEnd, len));
                            lastEnd = key_end;
                        }
                    }
                }
                // The tail after the last object is emitted plain, with styles from its own range.
                if (lastEnd < text.Length)
                {
                    var location = lastEnd;
                    var lenagth = text.Length;
                    if (lenagth > location)
                    {
                        var subStr = text.Substring(location, lenagth - location);
                        AddText(paragraph, subStr, false, new Range(location, subStr.Length));
                    }
                }
            }
            else
            {
                // With no objects the whole text becomes styled runs starting at position 0. Empty
                // text gives a zero range, which produces no runs.
                AddText(paragraph, text, false, new Range(lastEnd, text.Length));
            }
        }

        /// <summary>
        /// str is the part of the node text that starts at range.Location, and range holds absolute
        /// positions. A zero-length range, as the struct's default value is, becomes 0 up to str's
        /// length.
        /// </summary>
        private void AddText(Paragraph paragraph, string str, bool isLink, Range range = new Range())
        {
            typeBlocks = new List<TypeBlock>();
            if (range.Length == 0)
            {
                range = new Range(0, str.Length);
            }
            // Rebuilds typeBlocks for this range, so each block's location is absolute and is
            // turned into an offset into str below.
            AnasysText(range);

            if (typeBlocks.Any())
            {
                foreach (var typeBlock in typeBlocks)
                {
                    var currLocation = range.Location;
                    var nextLocation = typeBlock.Location;
                    var length = typeBlock.Length;
                    if (length == 0)
                    {
                        continue;
                    }
                    // A block that starts before this range is trimmed to its part inside. With
                    // the range starting at 5 and a block at 0 of length 8, the run covers 3
                    // characters from offset 0.
                    if (nextLocation < currLocation)
                    {
                        //排除范围
                        length -= currLocation - nextLocation;
                        nextLocation = currLocation;
                    }

                    Inline inline = new Run(str.Substring(nextLocation - currLocation, length));
                    if (isLink)
                    {
                        inline.TextDecorations = TextDecorations.Underline;
                        inline.Foreground = new SolidColorBrush(Colors.Blue);
                    }
                    if (typeBlock.TextAttribute != null)
                    {
                        var fName = typeBlock.TextAttribute.FName;
                        if (string.IsNullOrEmpty(fName))
                        {
                            // An empty font name gives an unnamed FontFamily instead of passing an
                            // empty name to the constructor.
                            inline.FontFamily = new FontFamily();
                        }
                        else
                        {
                            inline.FontFamily = new FontFamily(fName);
                        }
                        inline.FontSize = typeBlock.TextAttribute.FSize;
                        // The stored style is an index into the family's typefaces. Style and
                        // weight are taken from that typeface only when the index exists;
                        // otherwise both stay inherited.
                        var styleindex = (int)typeBlock.TextAttribute.FStyle;
                        var typeCount = inline.FontFamily.FamilyTypefaces.Count;
                        if (styleindex < typeCount)
                        {
                            inline.FontStyle = inline.FontFamily.FamilyTypefaces[styleindex].Style;
                            inline.FontWeight = inline.FontFamily.FamilyTypefaces[styleindex].Weight;
                            // Typeface weight would undo heading boldness, so runs in a bold
                            // paragraph are forced back to bold.
                            if (paragraph.FontWeight == FontWeights.Bold)
                            {
                                inline.FontWeight = FontWeights.Bold;
                            }
                        }
                    }

                    if (typeBlock.FgColor != null)
                    {
                        inline.Foreground = Utils.BrushFromArgbStr(typeBlock.FgColor.FColor);
                    }

                    if (typeBlock.BgColor != null)
                    {
                        inline.Background = Utils.BrushFromArgbStr(typeBlock.BgColor.BColor);
                    }

                    if (typeBlock.MarkLine != null)
                    {
                        if (typeBlock.MarkLine.UnderLineExist)
                        {
                            // A frozen collection, such as the shared TextDecorations.Underline
                            // assigned for links, cannot be changed. In that case the text is
                            // already underlined and no add is needed.
                            if (!inline.TextDecorations.IsFrozen)
                            {
                                inline.TextDecorations.Add(TextDecorations.Underline);
                            }
                        }
                        if (typeBlock.MarkLine.StrikeThroughExist)
                        {
                            // Strikethrough must be added even to a link's frozen underline, so
                            // that collection is cloned first and the clone is modified.
                            if (inline.TextDecorations.IsFrozen)
                            {
                                inline.TextDecorations = inline.TextDecorations.Clone();
                            }
                            inline.TextDecorations.Add(TextDecorations.Strikethrough);
                        }
                    }
                    paragraph.Inlines.Add(inline);
                }
            }
        }

        private void AnasysText(Range textRange)
        {
            if (textRange.Length == 0)
            {
                return;
            }
            var location = textRange.Location;
            var length = textRange.Length;
            if (location < 0 || length <= 0)
            {
                return;
            }
            // Starts at 0 with an empty block, so leading characters without any style extend that
            // first block instead of opening a new one.
            var preType = 0;
            var block = new TypeBlock();
            for (int i = location; i < location + length; i++)
            {
                var currType = 0;
                var isCurrRangeUpdate = false;
                var relation = RangeRelation.In | RangeRelation.LeftEqual | RangeRelation.RightEqual | RangeRelation.Equal;
                var currRange = new Range(i, 1);
                var currAttribute = attributeList?.Find(p => (p.Range.rangeRelation(currRange) & relation) != 0);
                if (currAttribute != null)
                {
                    currType += 1;
                    if (currAttribute.Range.Location == i)
                    {
                        // A model starting at this character forces a new block even when the mask
                        // is unchanged. If one attribute covers 0–2 and another begins at 3, the
                        // mask stays 1 but the block splits at 3.
                        isCurrRangeUpdate = true;
                    }
                }

                var currForeground = foregroundList?.Find(p => (p.Range.rangeRelation(currRange) & relation) != 0);
                if (currForeground != null)
                {
                    currType += 2;
                    if (currForeground.Range.Location == i)
                    {
                        isCurrRangeUpdate = true;
                    }
                }

                var currBackground = backgroundList?.Find(p => (p.Range.rangeRelation(currRange) & relation) != 0);
                if (currBackground != null)
                {
                    currType += 4;
                    if (currBackground.Range.Location == i)
                    {
                        isCurrRangeUpdate = true;
                    }
                }

                var currMarkLine = markLineList?.Find(p => (p.Range.rangeRelation(currRange) & relation) != 0);
                if (currMarkLine != null)
                {
                    currType += 8;
                    if (currMarkLine.Range.Location == i)
                    {
                        isCurrRangeUpdate = true;
                    }
                }

                // The previous block is saved only if it is non-empty, so the initial empty block
                // is dropped when the first character opens a new one.
                if ((currType != preType) || isCurrRangeUpdate)
                {
                    if (block.Range.Length != 0)
                    {
                        typeBlocks.Add(block);
                    }

                    block = new TypeBlock();
                    block.Range = currRange;
                    block.Type = currType;
                    block.TextAttribute = currAttribute;
                    block.FgColor = currForeground;
                    block.BgColor = currBackground;
                    block.MarkLine = currMarkLine;
                }
                else
                {
                    block.Range = block.Range.Add(currRange);
                }
                preType = currType;
            }
            // The last block is added without a length check; AddText skips zero-length blocks.
            typeBlocks.Add(block);
        }

        private List<TextAttributeModel> attributeList;
        private List<FgColorModel> foregroundList;
        private List<BgColorModel> backgroundList;
        private List<MarkLineModel> markLineList;
        private List<TypeBlock> typeBlocks;
        private char[] spareChars = new char[] { '\r', '\n' };

        /// <summary>
        /// 添加公式
        /// </summary>
        public void AddFormula(Paragraph paragraph, string formulaLatex, bool isLink)
        {
            // The formula scale follows the paragraph font size, so formulas in headings are drawn
            // larger than those in body text.
            var ctrl = new Mind.FormulaLib.Controls.FormulaControl()
            {
                Scale = paragraph.FontSize,
                Formula = formulaLatex,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            var formulaInline = new InlineUIContainer(ctrl)
            {
                BaselineAlignment = BaselineAlignment.Center
            };
            Inline inline = formulaInline;
            if (isLink)
            {
                // Link formulas are wrapped in an Underline span colored blue to match link text
                // runs.
                inline = new Underline(inline);
                inline.Foreground = new SolidColorBrush(Colors.Blue);
            }
            paragraph.Inlines.Add(inline);
        }

        /// <summary>
        /// 添加表格
        /// </summary>
        public void AddTable(Paragraph paragraph, TableInfo tableInfo)
        {
            var ctrl = new TableControl
            {
                TableInfo = tableInfo,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            InlineUIContainer tableInline = new InlineUIContainer(ctrl)
            {
                BaselineAlignment = BaselineAlignment.Center,
            };
            paragraph.Inlines.Add(tableInline);
        }

        /// <summary>
        /// 添加思维导图脑图
        /// </summary>
        private async Task AddChildNodeToFlowDocument(MindBaseNode parentNode)
        {
            if (parentNode.ChildNodes.Count == 0)
            {
                return;
            }
            // The try encloses the loop, so an exception in one child's content skips its
            // remaining siblings at this level. A failure deeper down is caught by that call's own
            // handler, so this loop goes on.
            try
            {
                foreach (var node in parentNode.ChildNodes)
                {
                    Paragraph paragraph = new Paragraph();
                    if (node is MindNormalNode)
                    {
                        this.SetParagraphStyle(paragraph, node);
                        this.AddContent(paragraph, node as MindNormalNode);
                    }
                    else if (node is MindImageNode)
                    {
                        this.SetParagraphStyle(paragraph, node);
                        await this.AddImage(paragraph, node as MindImageNode);
                    }
                    this.flowDocument.Blocks.Add(paragraph);
                    await AddChildNodeToFlowDocument(node);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("打印文本内容出错", ex);
            }
        }

        private async Task AddImage(Paragraph paragraph, MindImageNode node)
        {
            BitmapSource bitmapImage = new BitmapImage();
            // An image already on the node is reused; otherwise it is loaded once, and the node
            // gets no image if loading leaves it null.
            if (node.ContentImage != null)
            {
                bitmapImage = node.ContentImage;
            }
            else
            {
                await node.LoadImage();

                if (node.ContentImage == null)
                {
                    return;
                }
                bitmapImage = node.ContentImage;
            }
            var image = new Image();
            image.Source = bitmapImage;
            // The image is drawn at the node's own size and stretched to fill it, whatever the
            // bitmap's pixel size.
            image.Width = node.Size.Width;
            image.Height = node.Size.Height;
            image.Stretch = Stretch.Fill;
            var contentStart = paragraph.ContentStart;
            // This constructor inserts the container at the given text position, which places the
            // image at the start of the paragraph.
            var imageInline = new InlineUIContainer(image, contentStart)
            {
                BaselineAlignment = BaselineAlignment.Center
            };
        }
    }
    /// <summary>
    /// One run of consecutive characters sharing the same style models, with the model found for
    /// each kind or null.
    /// </summary>
    class TypeBlock
    {
        public int Type { get; set; }

        public TextAttributeModel TextAttribute { get; set; }

        public FgColorModel FgColor { get; set; }

        public BgColorModel BgColor { get; set; }

        public MarkLineModel MarkLine { get; set; }

        /// <summary>
        /// Location and Length are views of Range; each setter rebuilds Range and keeps the other
        /// part.
        /// </summary>
        public int Location
        {
            get
            {
                return Range.Location;
            }
            set
            {
                Range = new Range(value, Length);
            }
        }

        public int Length
        {
            get
            {
                return Range.Length;
            }
            set
            {
                Range = new Range(Location, value);
            }
        }

        public Range Range { get; set; } = new Range(0, 0);
    }
}
