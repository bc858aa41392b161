/*
 * Holds one hyperlink in the text: the link string, the character range it covers, an optional
 * node id, path and Uri, the rectangles the link text occupies, and a flag for lost link text.
 * Clone gives a separate copy, which the clipboard stores instead of the caller's object.
 */
using System.Collections.Generic;
using System.Windows;
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 链接信息
    /// </summary>
    public class LinkInfo
    {
        /// <summary>
        /// 链接
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// 链接文本起始位置
        /// </summary>
        public Range LinkRange { get; set; }

        /// <summary>
        /// 链接节点ID
        /// </summary>
        public string LinkNodeId { get; set; }

        /// <summary>
        /// 链接节点路径
        /// </summary>
        public string LinkPath { get; set; }

        /// <summary>
        /// 链接节点Uri
        /// </summary>
        public string LinkUri { get; set; }

        /// <summary>
        /// 链接文字占用的所有矩形，可能为多个矩形
        /// </summary>
        public List<Rect> LinkRects { get; set; }

        /// <summary>
        /// 记录链接文字是否丢失
        /// </summary>
        public bool Lost { get; set; }

        /// <summary>
        /// Only Link and LinkRange are set here; LinkRects stays null and Lost stays false until a
        /// caller assigns them.
        /// </summary>
        public LinkInfo(string link, Range linkRange)
        {
            // The range is rebuilt from Location and Length rather than stored as passed.
            LinkRange = new Range(linkRange.Location, linkRange.Length);
            Link = link;
        }

        public LinkInfo Clone()
        {
            // LinkRects is not copied, so the clone's LinkRects is null; the constructor rebuilds
            // the range.
            var result = new LinkInfo(Link, LinkRange)
            {
                LinkPath = LinkPath?.Clone() as string,
                LinkNodeId = LinkNodeId?.Clone() as string,
                LinkUri = LinkUri?.Clone() as string,
                Lost = Lost
            };

            return result;
        }
    }
}
