/*
 * Data access for FileTable rows in the guest stores. After the base constructor runs, the switch
 * replaces dataManager with the guest manager for the requested kind. Unknown kinds fall back to
 * the guest user database.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 文件与数据库文件对象转换
    /// </summary>
    public class GuestFileTableDAL : TempBaseDal<FileTable>
    {
        public GuestFileTableDAL(DatabaseType database = DatabaseType.User):base(DatabaseType.User)
        {
            switch (database)
            {
                case DatabaseType.User:
                    dataManager = GuestDataManager.ShareManager();
                    break;
                case DatabaseType.Temp:
                    dataManager = GuestTempDataManager.ShareManager();
                    break;
                case DatabaseType.Recycle:
                    dataManager = GuestRecycleDataManager.ShareManager();
                    break;
                default:
                    dataManager = GuestDataManager.ShareManager();
                    break;
            }
        }
    }
}
