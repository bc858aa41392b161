using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 导图/文件夹的基础存储字段（与 FileTable 同名的列）
    /// </summary>
    public class MMMapBase
    {
        public string identifier { get; set; }

        /// <summary>
        /// 导图风格
        /// </summary>
        public StyleType type { get; set; }

        public MMItemType itemType { get; set; }

        public bool isFreelayout { get; set; }
    }
}
