using SQLite;
using System.Collections.Generic;

namespace ELLEDEX.DAL.Entity
{
    /// <summary>
    /// One row per map or folder; the itemType value separates the two (128 for a map file, 256 for
    /// a folder). SQLite-net maps each public property to a column of the same name, so renaming a
    /// property changes the schema.
    /// </summary>
    public class FileTable
    {
        /// <summary>
        /// PrimaryKey already makes the column unique; the extra Unique adds a separate unique
        /// index on the same text key.
        /// </summary>
        [PrimaryKey]
        [Unique]
        public string identifier { get; set; }
        public string sourceId { get; set; }
        public string parentId { get; set; }
        /// <summary>
        /// Child identifiers are held as one joined string, so any code reading it must split with
        /// the same separator used when writing.
        /// </summary>
        public string childIds { get; set; }                            //List<string>   子节点identifier        数据库存储 :字符串连接
        public string rootNodeId { get; set; }                          //string         root节点identifier      数据库存储 :字符串
        public string name { get; set; }                                //string         导图名称                数据库存储 :字符串
        public int skinIndex { get; set; }                            //int            导图皮肤索引            数据库存储 :int
        /// <summary>
        /// A bool is stored by SQLite-net as an integer column, 0 or 1.
        /// </summary>
        public bool expanded { get; set; }                            //bool           节点是否被展开          数据库存储 :bool
        public int fileType { get; set; }                             //int            导图模式                数据库存储 :int  
        public int layoutType { get; set; }                           //int            导图布局                数据库存储 :int 
        public double theXAxisSpacingValue { get; set; }                     //double         横向间隔值              数据库存储 :double
        public double theYAxisSpacingValue { get; set; }                     //double         纵向间隔值              数据库存储 :double
        public int lineType { get; set; }                             //int            导图线形                数据库存储 :int
        public string backColor { get; set; }                           //string         导图背景色              数据库存储 :字符串
        /// <summary>
        /// Times are text in yy-MM-dd HH:mm:ss form, so they only sort correctly as strings within
        /// one century; parse with that exact format.
        /// </summary>
        public string uploadTime { get; set; }                          //DateTime       云端更新时间            数据库存储 :字符串（格式：yy-MM-dd HH:mm:ss）
        public string modifyTime { get; set; }                          //DateTime       脑图修改时间            数据库存储 :字符串（格式：yy-MM-dd HH:mm:ss）
        public string createTime { get; set; }                          //DateTime       脑图创建时间            数据库存储 :字符串（格式：yy-MM-dd HH:mm:ss）
        public int modifyPriority { get; set; }                       //int            脑图读取优先级          数据库存储 :int
        public bool isFreelayout { get; set; }                        //bool           脑图自由布局            数据库存储 :bool       
        /// <summary>
        /// itemType and type are separate codes: itemType marks file versus folder, type marks a
        /// plain map (3) versus a collaborative map (19).
        /// </summary>
        public int itemType { get; set; }                              //int            文件类型                数据库存储 : int  =128 文件     =256 文件夹
        public int type { get; set; }                               //int  脑图  =3  协作图 =19   
        public bool isRootFolder { get; set; }
    }
}
