/*
 * Recycle-bin entries in the guest recycle database, which replaces the manager chosen by the base
 * constructor.
 */
using ELLEDEX.DAL.Entity;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 文件与数据库文件对象转换
    /// </summary>
    public class GuestRecycleTableDAL : TempBaseDal<RecycleTable>
    {
        public GuestRecycleTableDAL() : base()
        {
            dataManager = GuestRecycleDataManager.ShareManager();
        }
    }
}
