/*
 * Records which map a node holds as content and how it got there, along with the folder path to
 * move it back to on undo. ParentPath starts as an empty list, so a recorded info never has a null
 * path.
 */
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.ContentMap
{
    /// <summary>
    /// 节点所含子图的来源方式
    /// </summary>
    public enum ContentMapType
    {
        Created,
        Migrated,
        MainContentMap,
        LinkMapAsLinkNode
    }

    /// <summary>
    /// 节点内容包含的子图及其方式（存于 NodeTable.contentMapInfos）
    /// </summary>
    public class ContentMapInfo
    {
        public string ContentMapId { get; set; }

        public ContentMapType ContentMapType { get; set; }

        /// <summary>
        /// 加为子图前所在父文件的路径（根文件夹到父文件的 id），撤销时移回
        /// </summary>
        public List<string> ParentPath { get; set; } = new List<string>();
    }
}
