/*
 * Attaches hyperlinks to ranges of the editor's text, embeds table blocks in that text, and
 * exposes several editor properties. Link commands pick their target links either from the
 * selection, where any link intersecting _SelectedRange counts, or, with no selection, from the
 * link that strictly encloses the caret offset. Link edits and removals take a content snapshot
 * before and after the change and register both with UndoMG. A table is inserted by writing
 * m_tableReplaceText at the caret and adding a TableBlock at that offset; the table's events are
 * then wired back to this editor and the table becomes a child of TextVisual. Context-menu
 * builders add link and table items whose click handlers call these methods, and the table
 * handlers act on m_ContextVisual.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Mind.FormulaLib.Render;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Table;

namespace ELLEDEX.Mind.FormulaLib.Visuals;

public partial class VisualTextEditor : EditorInnerVisual
{
    #region 链接
    /// <summary>
    /// Applies linkModel to every targeted link and registers the whole change as a single undo
    /// step; if no link actually changes, no undo step is registered.
    /// </summary>
    public void LinkEdit(LinkModel linkModel)
    {
        List<LinkInfo> list = null;
        // This guard repeats GetSelectionLink's own check, so a selection with no link list at all
        // falls through to GetInsertLink.
        if (_SelectedRange.Length > 0 && LinkInfos != null)
        {
            list = GetSelectionLink();
        }
        else
        {
            list = GetInsertLink();
        }
        if (list != null && list.Count > 0)
        {
            bool bEdit = false;
            EditorContentInfo originInfo = null;
            foreach (LinkInfo info in list)
            {
                // A link whose range equals the selection and whose node id and URI already match
                // linkModel is skipped, so re-applying an unchanged link is not recorded as an
                // edit.
                if (info.LinkRange.Location == _SelectedRange.Location)
                {
                    Range range = info.LinkRange;
                    if (range.End == _SelectedRange.End &&
                        info.LinkNodeId == linkModel.LinkNodeId &&
                        info.LinkUri == linkModel.LinkUri)
                        continue;
                }
                if (bEdit == false)
                {
                    bEdit = true;
                    // The snapshot is taken only once, just before the first link is changed, so
                    // undo returns to the state from before all the changes.
                    originInfo = GetCurrentEditorContentInfo();
                }
                // The old range is saved before the copy and put back after it when there is no
                // selection, so the copied data cannot move a link that was found at the caret.
                Range holdRange = info.LinkRange;
                Convertor.CopyDataFromLinkModel2LinkInfo(linkModel, info);
                if (_SelectedRange.Length > 0)
                {
                    // With a selection, every edited link gets the selection as its range, even a
                    // link that only partly overlapped it.
                    info.LinkRange = new Range(_SelectedRange.Location, _SelectedRange.Length);
                }
                else
                {
                    info.LinkRange = holdRange;
                }
                info.Lost = false;
            }

            if (bEdit && originInfo != null)
            {
                // The change is already in place here, so the redo action reloads currentInfo, the
                // state just produced, and the undo action reloads originInfo.
                var currentInfo = GetCurrentEditorContentInfo();
                UndoMG.RunAndRegisterUndoAction(() =>
                {
                    ReadEditorContentInfo(currentInfo, true);
                }, () =>
                {
                    ReadEditorContentInfo(originInfo, true);
                });
            }
        }
    }

    /// <summary>
    /// Only the first targeted link goes to the default clipboard; with several links in the
    /// selection the rest are ignored, and with none nothing is copied.
    /// </summary>
    public void LinkCopy()
    {
        List<LinkInfo> list = null;
        if (_SelectedRange.Length > 0 && LinkInfos != null)
        {
            list = GetSelectionLink();
        }
        else
        {
            list = GetInsertLink();
        }
        if (list != null && list.Count > 0)
        {
            LinkInfo first = list[0];
            TextClipBoard.DefaultClipBoard().CopyLink(first);
        }
    }

    /// <summary>
    /// Pastes a clone of the clipboard link, so later pastes start again from the unchanged
    /// clipboard entry. All of it runs as one undoable action, and the branch taken depends on the
    /// selection, the active block and inEdting.
    /// </summary>
    public void LinkPaste(bool inEdting)
    {
        // Created here so the Add calls inside the action never meet a null list.
        if (LinkInfos == null)
        {
            LinkInfos = new();
        }
        if (TextClipBoard.DefaultClipBoard().Link != null)
        {
            LinkInfo link = TextClipBoard.DefaultClipBoard().Link.Clone();
            RunAndRegisterUndoAction(() =>
            {
                if (_SelectedRange.Length > 0)
                {
                    // Substring needs the selection to lie inside m_originalText; for text "hello
                    // world" with a selection at 6 of length 5, the link gets range (6,5) and Link
                    // "world".
                    var str = m_originalText.Substring(_SelectedRange.Location, _SelectedRange.Length);
                    if (!string.IsNullOrEmpty(str))
                    {
                        link.LinkRange = new(_SelectedRange.Location, _SelectedRange.Length);
                        link.Link = str;
                    }
                    else return;
                    LinkInfos.Add(link);
                }
                else
                {
                    // With a caret but no selection, a formula block takes no link, and a table
                    // block passes the paste to its active cell's editor with the same inEdting
                    // flag, then returns so the link is not also added here.
                    if (ActiveVisual is Formula) return;
                    if (ActiveVisual is VisualTable visualTable)
                    {
                        visualTable.ActiveCell.Editor.LinkPaste(inEdting);
                        return;
                    }
                    if (inEdting)
                    {
                        // The caret offset is clamped to the text length, so a count of 12 on a
                        // 10-character text gives 10.
                        int location = 0;
                        if (_EditPlace != null)
                        {
                            location = _EditPlace.LocationCount();
                        }
                        if (location > m_originalText.Length)
                        {
                            location = m_originalText.Length;
                        }
                        // LinkPath takes precedence over LinkUri as the text shown for the link;
                        // if both are empty an error is shown and nothing is added.
                        if (!string.IsNullOrEmpty(link.LinkPath))
                        {
                            link.Link = link.LinkPath;
                        }
                        else if (!string.IsNullOrEmpty(link.LinkUri))
                        {
                            link.Link = link.LinkUri;
                        }
                        else
                        {
                            ShowErrorMessage($"粘贴的链接无效");
                            return;
                        }
                        // The link text is added through addTextToLines, and the range starts at
                        // the clamped caret offset and spans that text, so offset 4 and a
                        // 10-character link give range (4,10).
                        addTextToLines(link.Link);
                        link.LinkRange = new(location, link.Link.Length);
                    }
                    else
                    {
                        // Outside editing mode the pasted link covers the whole current text, from
                        // 0 to its length.
                        link.LinkRange = new(0, m_originalText.Length);
                    }
                    LinkInfos.Add(link);
                }
            });
        }
    }

    /// <summary>
    /// Removes every targeted link from LinkInfos and registers an undo step built the same way as
    /// in LinkEdit; when there is no link list, a message is shown and nothing else happens.
    /// </summary>
    public void LinkRemove()
    {
        if (LinkInfos == null)
        {
            ShowErrorMessage($"选择的范围内无链接可以清除");
            return;
        }
        EditorContentInfo originInfo = null;
        bool bRemove = false;
        var list = new List<LinkInfo>();
        // The empty list created above is replaced by whichever lookup applies; both lookups
        // return a list and never null.
        if (_SelectedRange.Length > 0)
        {
            list = GetSelectionLink();
        }
        else
        {
            list = GetInsertLink();
        }
        if (list != null && list.Count > 0)
        {
            foreach (var linkinfo in list)
            {
                if (bRemove == false)
                {
                    bRemove = true;
                    originInfo = GetCurrentEditorContentInfo();
                }
                LinkInfos.Remove(linkinfo);
            }
            if (bRemove && originInfo != null)
            {
                var currentInfo = GetCurrentEditorContentInfo();
                UndoMG.RunAndRegisterUndoAction(() =>
                {
                    ReadEditorContentInfo(currentInfo, true);
                }, () =>
                {
                    ReadEditorContentInfo(originInfo, true);
                });
            }
        }
    }

    /// <summary>
    /// Returns the links whose range intersects the selection, or an empty list, never null, when
    /// there is no selection or no link list.
    /// </summary>
    public List<LinkInfo> GetSelectionLink()
    {
        var res = new List<LinkInfo>();
        if (_SelectedRange.Length > 0 && LinkInfos != null)
        {
            foreach (var link in LinkInfos)
            {
                if (link.LinkRange.IntersectWithRange(_SelectedRange))
                {
                    res.Add(link);
                }
            }
        }
        return res;
    }

    /// <summary>
    /// With a selection this gives the same result as GetSelectionLink. Without one, a link matches
    /// only if the caret lies strictly inside it: a link with Location 5 and End 9 matches caret
    /// offsets 6 to 8, but not 5 or 9.
    /// </summary>
    public List<LinkInfo> GetInsertLink()
    {
        var res = new List<LinkInfo>();
        if (_SelectedRange.Length > 0)
        {// 选择的区间内有没有link
            if (LinkInfos != null)
            {
                foreach (var link in LinkInfos)
                {
                    if (link.LinkRange.IntersectWithRange(_SelectedRange))
                    {
                        res.Add(link);
                    }
                }
            }
        }
        else
        {// 没有选择区间的直接判断编辑点所在的link
            if (LinkInfos != null)
            {
                // With no edit place the caret is taken as offset 0, which never lies strictly
                // inside any link, so nothing matches.
                int location = 0;
                if (_EditPlace != null)
                {
                    location = _EditPlace.LocationCount();
                }
                if (location > m_originalText.Length)
                {
                    location = m_originalText.Length;
                }
                foreach (var link in LinkInfos)
                {
                    if (link.LinkRange.Location < location)
                    {
                        if (link.LinkRange.End > location)
                        {
                            res.Add(link);
                        }
                    }
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Links in the selection take priority: their items are added and the method returns without
    /// looking at the caret. With no selected links, a caret outside any link offers Insert, plus
    /// Paste when the clipboard holds a link, and exactly one caret link offers Open, Edit, Copy
    /// and Clear. Two or more caret links add no link items.
    /// </summary>
    private void AddLinkContextMenu(ContextMenu contentMenu, VisualTable table)
    {
        List<LinkInfo> selectionLink = GetSelectionLink();
        if (selectionLink != null && selectionLink.Count > 0)
        {
            {
                // A separator goes in only when earlier items exist, so the menu never starts with
                // one.
                if (contentMenu.HasItems)
                {
                    contentMenu.Items.Add(new Separator());
                }
                var itemEdit = CreateMenuItem("编辑链接", contentLinkEdit);
                var itemCopy = CreateMenuItem("复制链接", contentLinkCopy);
                var itemRemove = CreateMenuItem("清除链接", contentLinkClear);

                // With several selected links, Edit and Copy are disabled and only Clear stays
                // active; Open is added only for a single link, and it goes above Edit.
                if (selectionLink.Count > 1)
                {
                    itemEdit.IsEnabled = false;
                    itemCopy.IsEnabled = false;
                    itemRemove.IsEnabled = true;
                }
                else
                {
                    var itemOpen = CreateMenuItem("打开链接", contentLinkOpen);
                    contentMenu.Items.Add(itemOpen);
                    itemEdit.IsEnabled = true;
                    itemCopy.IsEnabled = true;
                    itemRemove.IsEnabled = true;
                }
                contentMenu.Items.Add(itemEdit);
                contentMenu.Items.Add(itemCopy);
                contentMenu.Items.Add(itemRemove);
                contentMenu.Items.Add(new Separator());
            }
            return;
        }
        var insertLink = GetInsertLink();
        if (insertLink == null || insertLink.Count <= 0)
        {
            var itemBind = CreateMenuItem("插入链接", contentLinkBind);
            contentMenu.Items.Add(itemBind);
            if (TextClipBoard.DefaultClipBoard().Link != null)
            {
                var itemPast = CreateMenuItem("粘贴链接", contentLinkPaste);
                contentMenu.Items.Add(itemPast);
            }
            contentMenu.Items.Add(new Separator());
        }
        else if (insertLink.Count == 1)
        {
            if (contentMenu.HasItems)
            {
                contentMenu.Items.Add(new Separator());
            }
            var itemEdit = CreateMenuItem("编辑链接", contentLinkEdit);
            var itemCopy = CreateMenuItem("复制链接", contentLinkCopy);
            var itemRemove = CreateMenuItem("清除链接", contentLinkClear);

            if (insertLink.Count > 1)
            {
                itemEdit.IsEnabled = false;
                itemCopy.IsEnabled = false;
                itemRemove.IsEnabled = true;
            }
            else
            {
                var itemOpen = CreateMenuItem("打开链接", contentLinkOpen);
                contentMenu.Items.Add(itemOpen);
                itemEdit.IsEnabled = true;
                itemCopy.IsEnabled = true;
                itemRemove.IsEnabled = true;
            }
            contentMenu.Items.Add(itemEdit);
            contentMenu.Items.Add(itemCopy);
            contentMenu.Items.Add(itemRemove);
            contentMenu.Items.Add(new Separator());
        }
    }

    /// <summary>
    /// Editing goes through the container rather than calling LinkEdit directly.
    /// </summary>
    private void contentLinkEdit(object sender, RoutedEventArgs e)
    {
        Container.LinkEditEvent();
    }

    private void contentLinkCopy(object sender, RoutedEventArgs e)
    {
        LinkCopy();
    }

    private void contentLinkClear(object sender, RoutedEventArgs e)
    {
        LinkRemove();
    }

    /// <summary>
    /// Looks at selected links first and falls back to the caret link, and opens only when exactly
    /// one link is found. A node id takes precedence and navigates inside the document after ending
    /// editing; otherwise a URI is started as a process, and anything else shows a warning.
    /// </summary>
    private void contentLinkOpen(object sender, RoutedEventArgs e)
    {
        List<LinkInfo> list = GetSelectionLink();
        if (list == null || list.Count == 0)
        {
            list = GetInsertLink();
        }
        if (list != null && list.Count == 1)
        {
            LinkInfo first = list[0];
            if (!string.IsNullOrEmpty(first.LinkNodeId))
            {
                EndEditing?.Invoke();
                Container.HideToggleTip();
                Container.GotoLinkNode(first.LinkNodeId);
            }
            else if (!string.IsNullOrEmpty(first.LinkUri))
            {
                // Only absolute http or https URIs are started; a file URI, or a bare host name
                // without a scheme, fails this check and gets the warning.
                if (!Uri.TryCreate(first.LinkUri, UriKind.Absolute, out Uri uri) ||
                    (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    Container.ShowWarn("打开链接失败", "无效的链接: " + first.LinkUri);
                    return;
                }
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
                Container.HideToggleTip();
                EndEditing?.Invoke();
            }
            else
            {
                Container.ShowWarn("打开链接失败", "无效的链接: " + first.LinkPath);
            }
        }
        else
        {
            Container.ShowWarn("打开链接失败", "无法打开所选的链接");
        }
    }

    private void contentLinkPaste(object sender, RoutedEventArgs e)
    {
        LinkPaste(true);
    }

    /// <summary>
    /// Asks the container to begin inserting a link, then clears m_SetEditAllow.
    /// </summary>
    private void contentLinkBind(object sender, RoutedEventArgs e)
    {
        Container.LinkInsert();
        m_SetEditAllow = false;
    }
    #endregion
    #region 表格
    /// <summary>
    /// Tables must be set here before AddTableBlock, RemoveTable or GetTableBlock run, because
    /// those methods use it without a null check.
    /// </summary>
    protected void InitTable()
    {
        Tables = new List<TableBlock>();
    }

    /// <summary>
    /// Activates the first table block, entering it from the left, and sets its default edit cell;
    /// with no tables nothing happens.
    /// </summary>
    public void InitEditWithTable()
    {
        if (Tables != null && Tables.Count > 0)
        {
            VisualTable table = Tables[0].Table;
            ChangeActiveBlock(table, Direction.DIR_AI_LEFT, true);
            table.SetDefaultEditCell();
        }
    }

    private bool isTableData(string html)
    {
        // Only the literal lowercase closing tag counts, so "</TABLE>" returns false, as do null
        // and empty input.
        if (string.IsNullOrEmpty(html)) return false;
        if (html.Contains("</table>")) return true;
        return false;
    }

    /// <summary>
    /// 在指定位置插入表格
    /// </summary>
    /// <param name="location"></param>
    /// <returns></returns>
    public VisualTable AddTable(int location)
    {
        // A new table defaults to 2 rows by 3 columns, placed at the given text offset.
        var info = new TableInfo();
        info.col = 3;
        info.row = 2;
        info.loc = location;
        return AddTable(info);
    }

    public VisualTable AddTable(TableInfo tableInfo)
    {
        // The block shares this editor's undo manager, so table edits join the same undo history.
        var tableBlock = new TableBlock(tableInfo, UndoMG);
        return AddTableBlock(tableBlock);
    }

    /// <summary>
    /// 插入表格
    /// </summary>
    public void InsertTable()
    {
        // Any active block is left first, through the home direction, so the insertion below uses
        // this editor's own caret.
        if (AllowInsertTableData)
        {
            if (ActiveVisual != null)
            {
                ChangeActiveBlock(null, Direction.DIR_AI_HOME, true);
            }
            InsertTableWithRevert();
        }
    }
    public bool InsertTableWithRevert()
    {
        // Everything runs inside one undoable action, and the method always returns true. The
        // selection is cleared before the caret offset is read, so the table lands where the
        // deleted selection began. The offset is read before m_tableReplaceText is added, so the
        // table's location is the start of that placeholder text.
        RunAndRegisterUndoAction(() =>
        {
            //清除选中！
            ClearSelectionContent();
            int location = _EditPlace.LocationCount();
            addTextToLines(m_tableReplaceText);
            var visualTable = AddTable(location);
            UpdateContentRender("");
            ChangeActiveBlock(visualTable, Direction.DIR_AI_LEFT, true);
            visualTable.SetDefaultActiveCell();
        });
        return true;
    }

    /// <summary>
    /// Builds a table sized by the outer list and the first inner list. Each cell gets loc =
    /// rowIndex * col + colIndex, so with 3 columns the item at row 1, column 2 gets loc 5. Nothing
    /// happens for a null or empty list.
    /// </summary>
    private void InsertTableWithData(List<List<object>> tableDatas)
    {
        if (tableDatas != null && tableDatas.Count > 0)
        {

            int row = tableDatas.Count;
            int col = tableDatas[0].Count;
            var tableInfo = new TableInfo();
            tableInfo.row = row;
            tableInfo.col = col;
            var cells = new List<CellInfo>();
            int rowIndex = 0;
            int colIndex = 0;
            foreach (var rowDatas in tableDatas)
            {
                colIndex = 0;
                foreach (var cellData in rowDatas)
                {
                    CellInfo cellInfo = new CellInfo();
                    // A CellInfo item is used as is, and its loc is overwritten in place; a string
                    // becomes the cell text, and any other value gives an empty cell.
                    CellInfo tmpCellInfo = cellData as CellInfo;
                    if (tmpCellInfo != null)
                    {
                        cellInfo = tmpCellInfo;
                        cellInfo.loc = rowIndex * col + colIndex;
                        cells.Add(cellInfo);
                    }
                    else
                    {
                        cellInfo = new CellInfo();
                        cellInfo.loc = rowIndex * col + colIndex;
                        var str = cellData as string;
                        if (str != null)
                        {
                            cellInfo.txt = str;
                        }
                        cells.Add(cellInfo);
                    }
                    colIndex++;
                }
                rowIndex++;
            }
            tableInfo.cells = cells;
            // This uses the same placeholder and location steps as InsertTableWithRevert, but
            // without clearing the selection, activating the table, or opening its own undo
            // action.
            var location = _EditPlace.LocationCount();
            addTextToLines(m_tableReplaceText);
            tableInfo.loc = location;

            var visualTable = AddTable(tableInfo);
            UpdateContentRender("");
        }
    }

    /// <summary>
    /// Removes the block from the list and from the visual children, then copies the block's
    /// Location into the table's Index, which Table_DeleteTableEvent reads as the table's text
    /// offset.
    /// </summary>
    private void RemoveTable(TableBlock tableBlock)
    {
        Tables.Remove(tableBlock);
        TextVisual.Children.Remove(tableBlock.Table);
        tableBlock.Table.Index = tableBlock.Location;
    }

    /// <summary>
    /// Finds the block by comparing table references, and returns null when none matches.
    /// </summary>
    private TableBlock GetTableBlock(VisualTable table)
    {
        foreach (var block in Tables)
        {
            if (block.Table == table)
            {
                return block;
            }
        }
        return null;
    }

    /// <summary>
    /// Brings TextVisual's children in line with a new block list: it adds tables that are in the
    /// new list but not in Tables, and removes tables that are in Tables but not in the new list.
    /// It does not assign Tables itself.
    /// </summary>
    private void UpdateTableVisual(List<TableBlock> tables)
    {
        foreach (var newBlock in tables)
        {
            var block_existed = false;
            foreach (var item in Tables)
            {
                if (newBlock.Table.Equals(item.Table))
                {
                    block_existed = true;
                    break;
                }
            }
            if (!block_existed)
            {
                TextVisual.Children.Add(newBlock.Table);
            }
        }
        foreach (var block in Tables)
        {
            var block_existed = false;
            foreach (var newBlock in tables)
            {
                if (block.Table.Equals(newBlock.Table))
                {
                    block_existed = true;
                    break;
                }
            }
            if (!block_existed)
            {
                TextVisual.Children.Remove(block.Table);
            }
        }
    }

    /// <summary>
    /// Registers the block, gives its table the container, undo manager, selection background and
    /// font size, subscribes to its events, and returns the table.
    /// </summary>
    public VisualTable AddTableBlock(TableBlock tableBlock)
    {
        Tables.Add(tableBlock);
        if (_container != null)
        {
            tableBlock.Table.UpdateContainer(_container);
        }
        tableBlock.Table.UndoMG = UndoMG;
        tableBlock.Table.SelectedBackground = SelectionColor;

        // These handlers are removed before they are added, so adding the same table again does
        // not subscribe them a second time.
        tableBlock.Table.ContentSizeChanged -= Table_ContentSizeChanged;
        tableBlock.Table.CaretChangedEvent -= Table_CaretChangedEvent;
        tableBlock.Table.CaretMovedEndEvent -= Table_CaretMovedEndEvent;
        tableBlock.Table.OnAssociate -= Table_OnAssociate;
        tableBlock.Table.AssociateFormProgressEvent -= Table_AssociateFormProgressEvent;
        tableBlock.Table.ExitEditorEvent -= Table_ExitEditorEvent;
        tableBlock.Table.FormulaEditStateChangedEvent -= Table_FormulaEditStateChangedEvent;
        tableBlock.Table.DeleteTableEvent -= Table_DeleteTableEvent;
        tableBlock.Table.OnContentSelected -= Table_OnContentSelected;
        tableBlock.Table.SaveDataEvent -= Table_SaveDataEvent;

        // Font size is set while ContentSizeChanged is unsubscribed, so this resize cannot call
        // Table_ContentSizeChanged.
        tableBlock.Table.FontSize = FontSize;

        tableBlock.Table.ContentSizeChanged += Table_ContentSizeChanged;
        tableBlock.Table.ContentChanged += Table_ContentChanged;
        tableBlock.Table.CaretChangedEvent += Table_CaretChangedEvent;
        tableBlock.Table.CaretMovedEndEvent += Table_CaretMovedEndEvent;
        tableBlock.Table.OnAssociate += Table_OnAssociate;
        tableBlock.Table.AssociateFormProgressEvent += Table_AssociateFormProgressEvent;
        tableBlock.Table.ExitEditorEvent += Table_ExitEditorEvent;
        tableBlock.Table.FormulaEditStateChangedEvent += Table_FormulaEditStateChangedEvent;
        tableBlock.Table.DeleteTableEvent += Table_DeleteTableEvent;
        tableBlock.Table.OnContentSelected += Table_OnContentSelected;
        tableBlock.Table.SaveDataEvent += Table_SaveDataEvent;

        TextVisual.Children.Add(tableBlock.Table);

        return tableBlock.Table;
    }

    private void Table_ContentChanged(VisualTable table)
    {
        ContentChanged?.Invoke();
    }

    private void Table_SaveDataEvent(VisualTable table)
    {
        SaveDataEvent?.Invoke();
    }

    private void Table_OnContentSelected(VisualTextEditor editor, Point caretLocation, Size caretSize, Range selectedRange)
    {
        OnContentSelected?.Invoke(editor, caretLocation, caretSize, selectedRange);
        OnContentSelected?.Invoke(editor, caretLocation, caretSize, selectedRange);
    }

    /// <summary>
    /// Deletes the table inside an undoable action by removing one character of text at the table's
    /// Index.
    /// </summary>
    private void Table_DeleteTableEvent(VisualTable table)
    {
        RunAndRegisterUndoAction(() =>
        {
            if (table != null)
            {
                int location = table.Index;
                Range range = new Range(location, 1);
                RemoveText("Table_DeleteTableEvent", range, true, true);
            }
        });
    }

    private void Table_FormulaEditStateChangedEvent(bool state)
    {
        FormulaEditingStateChanged?.Invoke(state);
    }

    private void Table_ExitEditorEvent(VisualTable table)
    {
        EndEditing?.Invoke();
    }

    /// <summary>
    /// Passes the associate form's bool result back to the table.
    /// </summary>
    private bool Table_AssociateFormProgressEvent(KeyEventArgs e)
    {
        return SendHotKeyToAssociateForm(e);
    }

    /// <summary>
    /// Returns null when no OnAssociate handler is attached.
    /// </summary>
    private LatexInfo Table_OnAssociate(AssociateTextInfo text)
    {
        return OnAssociate?.Invoke(text);
    }

    /// <summary>
    /// When the caret leaves a table, the editor takes the caret back in the direction of the move.
    /// If Shift is held while editing, the mixed selection is extended from MoveStartPoint to
    /// EditPosition.
    /// </summary>
    private void Table_CaretMovedEndEvent(VisualTable table, Direction moveDirection)
    {
        var tableIndex = table.Index;
        ChangeActiveBlock(null, moveDirection, true);
        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
        {
            if (IsEdting)
            {
                MixedSelectionWithPoint(MoveStartPoint, EditPosition);
            }
        }
    }

    private void Table_CaretChangedEvent(VisualTable table)
    {
        // Only the active table's caret changes move the editor's edit point; changes in inactive
        // tables are ignored.
        if (table == ActiveVisual)
        {
            if (ActiveVisual != null)
            {
                SetEditPoint(EditPosition);
            }
        }
    }

    /// <summary>
    /// Any change in a table's size re-renders the whole content.
    /// </summary>
    private void Table_ContentSizeChanged(VisualTable table)
    {
        UpdateContentRender("");
    }

    /// <summary>
    /// Row insertion is offered only when the captured cells share a row, and column insertion only
    /// when they share a column. Row and column deletion need a captured cell, and clearing cell
    /// content is offered for any table.
    /// </summary>
    private void AddTableContextMenu(ContextMenu contentMenu, VisualTable table)
    {
        if (table != null)
        {
            if (table.IsCapturedSameRow())
            {
                var itemUpRow = CreateMenuItem("在上方插入1行", tableAddRowUp);
                contentMenu.Items.Add(itemUpRow);
                var itemDownRow = CreateMenuItem("在下方插入1行", tableAddRowDown);
                contentMenu.Items.Add(itemDownRow);
            }
            if (table.isCapturedCell())
            {
                var itemRemoveRow = CreateMenuItem("删除行", tableDeleteRow);
                contentMenu.Items.Add(itemRemoveRow);
            }
            if (table.IsCaptureSameColumn())
            {
                if (contentMenu.HasItems)
                {
                    contentMenu.Items.Add(new Separator());
                }
                var itemLeftColumn = CreateMenuItem("在左侧插入1列", tableAddColumnLeft);
                contentMenu.Items.Add(itemLeftColumn);
                var itemRightColumn = CreateMenuItem("在右侧插入1列", tableAddColumnRight);
                contentMenu.Items.Add(itemRightColumn);
            }
            if (table.isCapturedCell())
            {
                var itemRemoveColumn = CreateMenuItem("删除列", tableDeleteColumn);
                contentMenu.Items.Add(itemRemoveColumn);
                contentMenu.Items.Add(new Separator());
            }
            var itemClearSelectionCellContent = CreateMenuItem("清空单元格内容", tableClearSelectionCellContent);
            contentMenu.Items.Add(itemClearSelectionCellContent);
        }
    }

    private void tableAddRowUp(object sender, RoutedEventArgs e)
    {
        VisualTable table = m_ContextVisual;
        if (table != null)
        {
            // Inserts at the active cell's row, passing that row as the second argument; with the
            // active row at 2, Up inserts at 2 and Down at 3.
            int rowNum = table.ActiveCell.RowNum;
            table.InsertNewRowAtIndex(rowNum, table.Rows[rowNum]);
        }
    }

    private void tableAddRowDown(object sender, RoutedEventArgs e)
    {
        VisualTable table = m_ContextVisual;
        if (table != null)
        {
            int rowNum = table.ActiveCell.RowNum;
            table.InsertNewRowAtIndex(rowNum + 1, table.Rows[rowNum]);
        }
    }

    private void tableDeleteRow(object sender, RoutedEventArgs e)
    {
        VisualTable table = m_ContextVisual;
        if (table != null)
        {
            // Collects the distinct, non-negative row numbers of the selected cells. If they cover
            // every row, the whole table is deleted; in a 3-row table with cells selected in rows
            // 0, 1 and 2, Delete runs.
            if (table.CurrentSelectedCells.Any())
            {
                List<int> deleteIndexes = new List<int>();
                foreach (var cell in table.CurrentSelectedCells)
                {
                    int rowindex = cell.RowNum;
                    {
                        if (rowindex >= 0 && !deleteIndexes.Contains(rowindex))
                        {
                            deleteIndexes.Add(rowindex);
                        }
                    }
                }
                if (deleteIndexes.Count == table.RowCount)
                {
                    table.Delete();
                    return;
                }
                table.DeleteRowAtIndex(deleteIndexes);
            }
            else
            {
                // Without a selection, deleting the only row deletes the table; otherwise the
                // active cell's row is removed.
                if (table.RowCount == 1)
                {
                    table.Delete();
                    return;
                }
                int rowNum = table.ActiveCell.RowNum;
                table.DeleteRowAtIndex(rowNum);
            }
        }
    }

    private void tableAddColumnLeft(object sender, RoutedEventArgs e)
    {
        VisualTable table = m_ContextVisual;
        if (table != null)
        {
            // Inserts at the active cell's column, passing that column as the second argument;
            // with the active column at 1, Left inserts at 1 and Right at 2.
            int columnNum = table.ActiveCell.ColumnNum;
            table.InsertNewColumnAtIndex(columnNum, table.Columns[columnNum]);
        }
    }

    private void tableAddColumnRight(object sender, RoutedEventArgs e)
    {
        VisualTable table = m_ContextVisual;
        if (table != null)
        {
            int columnNum = table.ActiveCell.ColumnNum;
            table.InsertNewColumnAtIndex(columnNum + 1, table.Columns[columnNum]);
        }
    }

    private void tableDeleteColumn(object sender, RoutedEventArgs e)
    {
        VisualTable table = m_ContextVisual;
        if (table != null)
        {
            // Collects the distinct, non-negative column numbers of the selected cells; if they
            // cover every column, the whole table is deleted, otherwise only those columns are.
            if (table.CurrentSelectedCells.Any())
            {
                List<int> deleteIndexes = new List<int>();
                foreach (var cell in table.CurrentSelectedCells)
                {
                    int columnindex = cell.ColumnNum;
                    if (columnindex >= 0 && !deleteIndexes.Contains(columnindex))
                    {
                        deleteIndexes.Add(columnindex);
                    }
                }
                if (deleteIndexes.Count == table.ColumnCount)
                {
                    table.Delete();
                    return;
                }
                table.DeleteColumnAtIndex(deleteIndexes);
            }
            else
            {
                // Without a selection, deleting the only column deletes the table; otherwise the
                // active cell's column is removed.
                if (table.ColumnCount == 1)
                {
                    table.Delete();
                    return;
                }
                int columnNum = table.ActiveCell.ColumnNum;
                table.DeleteColumnAtIndex(columnNum);
            }
        }
    }

    private void tableClearSelectionCellContent(object sender, RoutedEventArgs e)
    {
        VisualTable table = m_ContextVisual;
        if (table != null)
        {
            table.ClearAllCapturedCellContent();
        }
    }

    /// <summary>
    /// A null handler gives an item with no Click subscription.
    /// </summary>
    private MenuItem CreateMenuItem(string name, RoutedEventHandler e)
    {
        MenuItem item = new();
        item.Header = name;
        if (e != null)
        {
            item.Click += e;
        }
        return item;
    }
    #endregion
    #region 文本属性
    public ELLEDEX.Constant.Enums.MMNodeType AssociateNodeType
    {
        get
        {
            return associateNodeType;
        }
        set
        {
            if (associateNodeType != value)
            {
                associateNodeType = value;
            }
        }
    }

    public ELLEDEX.Mind.FormulaLib.Controls.IKeyboardOwner Container
    {
        get { return _container; }
        // Pushes the new container to every existing table; AddTableBlock does the same for tables
        // added later, so every table gets the container whichever comes first.
        set
        {
            _container = value;
            if (Tables != null)
            {
                foreach (var block in Tables)
                {
                    block.Table.UpdateContainer(_container);
                }
            }
        }
    }

    public Brush SelectionColor
    {
        get
        {
            return m_selectionColor;
        }
        // Only stored here; existing tables are not updated, and the value is read when a block is
        // added.
        set
        {
            m_selectionColor = value;
        }
    }

    public Range SelectRange
    {
        get { return _SelectedRange; }
    }

    public double FontSize
    {
        get { return _fontSize; }
        // A positive size measures a one-character sample to set m_minSize, keeping its height but
        // fixing its width at 2. Caret size is the font size times 1.25, truncated, so 16 gives
        // 20. Formula scale and table font size are updated for any value, including zero or a
        // negative one. Dispatcher.Invoke runs both delegates synchronously on the dispatcher
        // thread.
        set
        {
            _fontSize = value;
            if (_fontSize > 0)
            {
                Dispatcher.Invoke(
                    () =>
                    {
                        var formulaText = new GlyphFormulaText("口", FontSize, Formulas, Tables, LinkInfos, Alignment);
                        m_minSize = NodeRender.GetInstance().DefaultDrawer.MeasureSize(formulaText, 150);
                        m_minSize = new Size(2, m_minSize.Height);
                    });

            }
            CaretSize = (int)(_fontSize * 1.25);

            SetCaretHeight(CaretSize);
            Dispatcher.Invoke(
               () =>
               {
                   if (Formulas != null && Formulas.Count > 0)
                   {
                       foreach (var block in Formulas)
                       {
                           block.Formula.Scale = value;
                       }
                   }
                   if (Tables != null && Tables.Count > 0)
                   {
                       foreach (var block in Tables)
                       {
                           block.Table.FontSize = FontSize;
                       }
                   }

               });
        }
    }


    internal Size ContentSize { get; private set; }
    internal GlyphRunTextDrawer TextDrawer
    {
        get { return _textDrawer; }
    }

    public TextAlignment Alignment
    {
        get
        {
            return _alignment;
        }
        set
        {
            if (_alignment != value)
            {
                _alignment = value;
            }
        }
    }

    public Color CaretColor { get; set; } = Colors.Black;

    /// <summary>
    /// The raw text that link ranges and table locations are measured against.
    /// </summary>
    public string Text
    {
        get { return m_originalText; }
    }

    public bool AllowMouseOutside { get; set; }
    public EditorVisual ActiveVisual { get; set; }
    #endregion
}
