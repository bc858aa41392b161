/*
 * Data access for FileTable rows. The base constructor always selects the user database first,
 * then the switch here reassigns dataManager from the requested kind, so the argument decides
 * which connection all inherited methods use.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 文件与数据库文件对象转换
    /// </summary>
    public class FileTableDal : BaseDal<FileTable>
    {
        public FileTableDal(DatabaseType database = DatabaseType.User) : base(DatabaseType.User)
        {
            switch (database)
            {
                case DatabaseType.User:
                    dataManager = UserDataManager.ShareManager();
                    break;
                case DatabaseType.Temp:
                    dataManager = TempDataManager.ShareManager();
                    break;
                case DatabaseType.Recycle:
                    dataManager = RecycleDataManager.ShareManager();
                    break;
                // Unknown kinds use the user database.
                default:
                    dataManager = UserDataManager.ShareManager();
                    break;
            }
        }
    }
}
