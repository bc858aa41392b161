using SQLite;
using System.Collections.Generic;

namespace ELLEDEX.DAL.Entity
{
    /// <summary>
    /// One node of a map, tied to its map by mapId and to its parent by parentId. Points, sizes,
    /// colour arrays and lists are flattened into strings, so every string column needs a matching
    /// parser when read back.
    /// </summary>
    public class NodeTable
    {
        [Unique]
        [PrimaryKey]
        public string identifier { get; set; }
        public string sourceId { get; set; }
        public string parentId { get; set; }                    // string              父节点identifier           数据库存储 :字符串
        public string mapId { get; set; }                            // string              所在脑图identifier          数据库存储 :字符串
        /// <summary>
        /// 1 marks a main node and 2 a secondary node.
        /// </summary>
        public int nodeType { get; set; }                           // int                 主节点1  副节点2           数据库存储 :int 
        public string labelNodePosition { get; set; }                  // CGPoint             主节点位置(浮动主题)       数据库存储 :字符串
        public int mainNodeColorNumber { get; set; }                 // int                 主节点色目（右侧结点）     数据库存储 :int  
        public bool isFloatingTheme { get; set; }                       // BOOL                节点是否是浮动主题         数据库存储 :bool 
        public string floatingThemePosition { get; set; }                     // string              浮动主题位置               数据库存储 :字符串             
        public string coordinatesAfterDragging { get; set; }                  // CGPoint             用来判断是否要移动当前节点 数据库存储 :字符串 
        public bool isFolded { get; set; }                              // bool                自由导图是否是折叠节点     数据库存储 :bool  
        public string text { get; set; }                               // string              文本                       数据库存储 :字符串 
        /// <summary>
        /// Joined child identifiers; keep them in step with each child's parentId, since both
        /// directions are stored.
        /// </summary>
        public string childIds { get; set; }                            // ArrayList<string>    子结点identifier数组       数据库存储 :字符串连接 
        public string font { get; set; }                               // string              字体属性                   数据库存储 :字符串 
        /// <summary>
        /// RGB values joined into one string; the colour columns share this form.
        /// </summary>
        public string textColor { get; set; }                           // int[] rgb值         文本颜色                   数据库存储 :字符串连接
        public string borderColor { get; set; }                          // int[] rgb值         边框颜色                   数据库存储 :字符串连接
        public string backColor { get; set; }                           // int[] rgb值         背景颜色                   数据库存储 :字符串连接 
        public string imageUrl { get; set; }                            // string              图片URL                    数据库存储 :字符串 
        public string imageSize { get; set; }                           // CGSize              图片大小                   数据库存储 :字符串 
        public string contentMapIds { get; set; }                            // ArrayList<string>   内容包含的mapIds           数据库存储 :字符串连接 
        public string contentMapInfos { get; set; }                     // ArrayList<ContentMap> 内容包含mapInfos           数据库存储 :字符串 
        /// <summary>
        /// In free layout, leftNodeIDs and rightNodeIDs split the children by side, so a child id
        /// should appear in childIds and in one of these lists.
        /// </summary>
        public string leftNodeIDs { get; set; }                        // ArrayList<string>   自由布局中左侧子结点集合   数据库存储 :字符串连接 
        public string rightNodeIDs { get; set; }                   // ArrayList<string>   自由布局中右侧子结点集合   数据库存储 :字符串连接 
        public string formulaStr { get; set; }                         // ArrayList<string>   公式集合                   数据库存储 :字符串连接 
        public int alignment { get; set; }                          // int                 文本对齐方式               数据库存储 :int 
        /// <summary>
        /// Text rather than int so an empty value can mean no custom width was set.
        /// </summary>
        public string customWidth { get; set; }                   // int                 节点被自定义的宽度，如没有为空  数据库存储 :字符串 
        /// <summary>
        /// When true, the node width is reduced by 20 for the uploaded image.
        /// </summary>
        public bool nodeImageUploaded { get; set; }                     // bool                节点图片上传，宽减20       数据库存储 :bool
        public string link { get; set; }                               // string              节点链接                   数据库存储 :字符串
        public string textAttributes { get; set; }                        //                     文本属性                   数据库存储 :字符串
        public string fgColors { get; set; }                                //                  字体颜色                   数据库存储 :字符串
        public string bgColors { get; set; }                                //                     背景颜色                   数据库存储 :字符串
        /// <summary>
        /// Each entry holds a mark type such as highlight, underline or strikethrough plus its
        /// start and end positions in the text.
        /// </summary>
        public string markLines { get; set; }                       // ArrayList<ImpAttributeDescription>
        //(类型(比如高亮、下划线、删除线),起始位置，结束位置)
        public int borderType { get; set; }                         // int                 边框的类型                 数据库存储 :int  
        public string relativeLocation { get; set; }                  // CGPoint             相对主节点的坐标           数据库存储 :字符串 
        public string lineType { get; set; }                        // string              结点的连线类型             数据库存储 :字符串
        public int lineThickness { get; set; }                      // int                 结点的连线厚度              数据库存储 :int  
        public string lineColor { get; set; }                        // int[]               结点的连线颜色              数据库存储 :字符串连接 
        public int frontLineCap { get; set; }                       // int                 连接线起始端的图标          数据库存储 :int  
        public int frontLinePos { get; set; }                       // int                 连接线起始端的位置          数据库存储 :int 
        public int endLineCap { get; set; }                         // int                 结点的连线后端点的图标样式  数据库存储 :int 
        public int endLinePos { get; set; }                         // int                 结点的连线后端点的方向      数据库存储 :int 
        public string tableString { get; set; }                        // string              表格的内容                 数据库存储 :字符串 
        public int rank { get; set; }                               // int
        /// <summary>
        /// Lines that link this node to others outside the tree structure.
        /// </summary>
        public string linesData { get; set; }                  // List<NodeLine>      保存节点不是树连接线的连接线
        public int imgStorageSize { get; set; }                 // int                 保存当前节点存储的图片大小  数据库存储 :int  
        public int imgRotateAngle { get; set; }                 // int                 保存当前节点图片的旋转角度  数据库存储 :int 
        public string connectorData { get; set; }                   // string              联系线属性的data对象      数据库存储 :字符串
        public string bracketData { get; set; }                     // string              括号属性的data对象        数据库存储 :字符串
        public bool isBracketNode { get; set; }                         // bool                判断是否是括号节点       数据库存储 :bool
        public string iconData { get; set; }                        // string              存储的图标id             数据库存储 :字符串
        public string comment { get; set; }                       // 批注信息字符串       数据库存储 :字符串
    }
}
