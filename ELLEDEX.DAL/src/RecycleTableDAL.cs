/*
 * Recycle-bin entries in the current account's recycle database, which replaces the manager chosen
 * by the base constructor.
 */
using ELLEDEX.DAL.Entity;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 文件与数据库文件对象转换
    /// </summary>
    public class RecycleTableDAL : TempBaseDal<RecycleTable>
    {
        public RecycleTableDAL() : base()
        {
            dataManager = RecycleDataManager.ShareManager();
        }
    }
}
