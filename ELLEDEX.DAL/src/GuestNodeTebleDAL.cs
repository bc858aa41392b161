/*
 * Node data access for the guest stores. It queries and deletes NodeTable rows by file, by id list
 * or by type, moves a node between parents, and deletes a node with its subtree. Parent links are
 * held twice, in each node's parentId and in its parent's comma-separated childIds, and MoveNode
 * updates both sides. The database kind given to the constructor is kept so MoveNode can run its
 * work through a TransactionManager for the same kind.
 */
using System.Linq;
using System.Collections.Generic;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;
using System;
using SQLite;
using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 数据访问层 Node代理层
    /// Node proxy layer
    /// </summary>
    public class GuestNodeTebleDAL : TempBaseDal<NodeTable>
    {
        /// <summary>
        /// Kept for building the TransactionManager in MoveNode.
        /// </summary>
        private DatabaseType _database;

        public GuestNodeTebleDAL(DatabaseType database = DatabaseType.User) : base()
        {
            _database = database;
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

        /// <summary>
        /// 根据文件id查询所有节点
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public List<NodeTable> GetNodeTablesByFileId(string fileId)
        {
            // Matches rows whose mapId equals the file id.
            return GetListByCondition(fileId, "mapId").ToList();
        }

        /// <summary>
        /// mapId删除指定文件中的节点
        /// </summary>
        /// <param name="fileId">文件ID</param>
        /// <returns></returns>
        public bool DeleteByFile(string fileId)
        {
            string sqlCommand = "DELETE FROM NodeTable WHERE mapId = ?";
            return dataManager.DataBase.CreateCommand(sqlCommand, fileId).ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// 根据idlist批量删除指定的节点
        /// </summary>
        /// <param name="idlist">多个节点ID</param>
        /// <returns></returns>
        public bool DeleteByIdList(List<string> idlist)
        {
            // One ? per id: for ["a","b"] the SQL becomes IN (?,?) with both ids bound; true when
            // at least one row was removed.
            string ids = string.Join(",", idlist.Select(m => "?"));

            string sqlCommand = string.Format("DELETE FROM NodeTable WHERE IDENTIFIER IN ({0})", ids);
            return dataManager.DataBase.CreateCommand(sqlCommand, idlist.ToArray()).ExecuteNonQuery() > 0;
        }

        #region Achieve 节点移动(源节点id,目标节点id)

        public void MoveNode(string sourceId, string targetId)
        {
            TransactionManager manager = new TransactionManager(_database);
            manager.ExecuteTransaction(() =>
            {
                //根据两个节点获取源和目标
                var source = GetModel(sourceId);
                var target = GetModel(targetId);

                if (source != null && target != null)
                {
                    //将源节点从上级中移除
                    var parent = GetModel(source.parentId);
                    // A missing source, target or stored parent leaves everything unchanged.
                    if (parent != null)
                    {
                        // Example: parent childIds "a,c,b" and source "b" give "a,c", and a target
                        // with empty childIds becomes "b"; List.Remove drops only the first match.
                        var childIds = string.IsNullOrEmpty(parent.childIds) ? new List<string>() : parent.childIds.Split(',').ToList();
                        childIds.Remove(sourceId);
                        parent.childIds = string.Join(",", childIds);

                        source.parentId = target.identifier;

                        var targetChildIds = string.IsNullOrEmpty(target.childIds) ? new List<string>() : target.childIds.Split(',').ToList();
                        targetChildIds.Add(sourceId);
                        target.childIds = string.Join(",", targetChildIds);

                        // Each Save catches its own errors and returns false, and the results are
                        // ignored here.
                        Save(parent);
                        Save(source);
                        Save(target);
                    }
                }
            });
        }

        #endregion

        #region Achieve 接口重写:删除节点

        public bool Delete(NodeTable obj)
        {
            int result = 0;
            if (obj != null)
            {
                // result becomes 1 for any non-null node, so the return is true even when no row
                // was removed.
                result++;
                // Children are found through their parentId, not childIds, and are deleted
                // depth-first before the node itself.
                var children = GetListByParentId(obj.identifier);
                foreach (var item in children)
                {
                    Delete(item);
                }
                base.Delete(obj.identifier);
            }
            return result > 0;
        }

        #endregion

        /// <summary>
        /// 获取图片节点
        /// </summary>
        public List<string> GetAllImage()
        {
            string sqlCommand = string.Format("SELECT IDENTIFIER FROM NODETABLE WHERE NODETYPE = 4");
            // Only IDENTIFIER is selected, so the other properties of the mapped rows stay at
            // their defaults and only the ids are returned.
            return dataManager.DataBase.CreateCommand(sqlCommand).ExecuteQuery<NodeTable>().Select(m => m.identifier).ToList();
        }

        /// <summary>
        /// 删除脱离文件存在的节点
        /// </summary>
        /// <returns></returns>
        public bool DeleteNodeWithoutFile()
        {
            // Removes nodes whose mapId matches no identifier in filetable; true when at least one
            // row was removed.
            string sqlCommand = "delete from nodetable where mapId not in (select identifier from filetable)";
            return dataManager.DataBase.Execute(sqlCommand) > 0;
        }
    }
}
