/*
 * Reads the guest database without writing to it. Node rows and file rows are converted with
 * TableConvert.ToModel, and recycle rows are copied field by field into RecycleRecord. The node
 * and file repositories pass the DatabaseType to their DALs, while the recycle DAL is built
 * without it.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 访客（未登录）数据库中的节点，登录后迁入账户
    /// </summary>
    public class GuestNodeRepository
    {
        private readonly GuestNodeTebleDAL nodeDal;

        public GuestNodeRepository(DatabaseType databaseType)
        {
            nodeDal = new GuestNodeTebleDAL(databaseType);
        }

        public List<NodeModel> GetAll()
        {
            // ToList enumerates the DAL result once before each row is converted to a NodeModel.
            return nodeDal.GetAll().ToList().Select(TableConvert.ToModel).ToList();
        }
    }

    /// <summary>
    /// 访客数据库中的文件
    /// </summary>
    public class GuestMapRepository
    {
        private readonly GuestFileTableDAL fileDal;

        public GuestMapRepository(DatabaseType databaseType)
        {
            fileDal = new GuestFileTableDAL(databaseType);
        }

        public List<MapModel> GetAll()
        {
            return fileDal.GetAll().ToList().Select(TableConvert.ToModel).ToList();
        }
    }

    /// <summary>
    /// 访客回收站的记录
    /// </summary>
    public class GuestRecycleRepository
    {
        private readonly GuestRecycleTableDAL recycleDal = new GuestRecycleTableDAL();

        /// <summary>
        /// 访客回收站只有一个库，databaseType 与其它仓库的构造保持一致
        /// </summary>
        public GuestRecycleRepository(DatabaseType databaseType)
        {
        }

        public List<RecycleRecord> GetAll()
        {
            // Only identifier, name and type are copied, so every other RecycleRecord member keeps
            // its default value.
            return recycleDal.GetAll().ToList().Select(p => new RecycleRecord { Identifier = p.identifier, Name = p.name, Type = p.type }).ToList();
        }
    }
}
