/*
 * Wraps a deleted top-level file as a recycle bin record. The mapModel constructor copies the
 * file's identifier, name and integer file type code from the model and keeps the model itself.
 * The parameterless constructor leaves every field unset.
 */
namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 回收站记录：被删除的顶层文件（存于 RecycleTable）
    /// </summary>
    public class RecycleRecord
    {
        public string Identifier { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 文件类型码（同 FileTable.itemType：文件或文件夹）
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 回收站中的文件（不含节点，节点按需载入）
        /// </summary>
        public MapModel MapModel { get; set; }

        public RecycleRecord()
        {
        }

        /// <summary>
        /// mapModel is read without a null check, so passing null throws.
        /// </summary>
        public RecycleRecord(MapModel mapModel)
        {
            MapModel = mapModel;
            Identifier = mapModel.identifier;
            Name = mapModel.Name;
            Type = (int)mapModel.FileType;
        }
    }
}
