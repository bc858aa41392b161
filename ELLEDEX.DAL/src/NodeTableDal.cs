/*
 * Node data access for the account-bound stores, plus two repair passes over the node tree. Each
 * node's parent link is kept twice, in its parentId and in its parent's comma-separated childIds,
 * and the repairs look for places where the two disagree. FindLostNodeTable walks down from a node
 * and makes both sides agree. RemoveDupRelationship walks down and removes a node from one of
 * several parents that list it. Neither pass writes to the database; both collect changed copies
 * in the lostNodeTables list passed by reference, so the caller must save them afterwards.
 */
using System.Linq;
using System.Collections.Generic;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.DAL
{
    /// <summary>
    /// 数据访问层 Node代理层
    /// Node proxy layer
    /// </summary>
    public class NodeTableDal : BaseDal<NodeTable>
    {
        private DatabaseType _database;
       
        public NodeTableDal(DatabaseType database = DatabaseType.User) : base(DatabaseType.User)
        {
            _database = database;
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
                default:
                    dataManager = UserDataManager.ShareManager();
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
            // mapId holds the id of the file a node belongs to.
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
            // One ? per id, e.g. IN (?,?,?) for three ids, each bound as a parameter.
            string ids = string.Join(",", idlist.Select(m => "?"));
            
            string sqlCommand = string.Format("DELETE FROM NodeTable WHERE IDENTIFIER IN ({0})", ids);
            return dataManager.DataBase.CreateCommand(sqlCommand, idlist.ToArray()).ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// 获取图片节点
        /// </summary>
        public List<string> GetAllImage()
        {
            string sqlCommand = string.Format("SELECT IDENTIFIER FROM NODETABLE WHERE NODETYPE = 4");
            // Only IDENTIFIER is selected, so only the ids are meaningful in the mapped rows.
            return dataManager.DataBase.CreateCommand(sqlCommand).ExecuteQuery<NodeTable>().Select(m => m.identifier).ToList();
        }

        public void RemoveDupRelationship(string identifier, ref List<NodeTable> lostNodeTables)
        {
            // Copies already collected are preferred over database rows, so changes made earlier
            // in the walk are seen here.
            NodeTable targetNode = lostNodeTables.Find(s => s.identifier.Equals(identifier));
            if (targetNode is null)
            {
                targetNode = this.GetModel(identifier);
            }

            if (targetNode != null)
            {
                // Candidate parents are rows whose childIds contain the id as text; this is a
                // substring match, so id "12" also matches childIds "112".
                List<NodeTable> duplicateNodes = this.GetDuplicateParent(targetNode.identifier);
                if (duplicateNodes != null)
                {
                    // Collected copies replace database rows, and parents that no longer list the
                    // node are dropped.
                    List<NodeTable> collected = lostNodeTables;
                    duplicateNodes = duplicateNodes
                        .Select(p => collected.Find(s => s.identifier.Equals(p.identifier)) ?? p)
                        .Where(p => p.childIds != null && p.childIds.Contains(targetNode.identifier))
                        .ToList();
                }

                NodeTable correctNode = null;
                // Only a node listed by more than one parent is changed. Example: node n has
                // parentId P1, P1 lists "n,x" and P2 lists "n". P1 is the recorded parent, so n is
                // removed from it and P1 becomes "x"; P2 becomes correctNode and n.parentId turns
                // to P2.
                if (duplicateNodes != null && duplicateNodes.Count > 1)
                {
                    foreach (NodeTable parent in duplicateNodes)
                    {
                        if (targetNode.parentId.Equals(parent.identifier) && parent.childIds.Contains(targetNode.identifier))
                        {
                            NodeTable oldParent = lostNodeTables.Find(s => s.identifier.Equals(parent.identifier));
                            if (oldParent == null)
                            {
                                oldParent = parent;
                            }
                            List<string> newChildren = new List<string>(oldParent.childIds.Split(',').ToList());
                            newChildren.Remove(targetNode.identifier);
                            if (newChildren.Count > 0)
                            {
                                oldParent.childIds = string.Join(",", newChildren);
                            }
                            else
                            {
                                // An empty list is stored as null, not as an empty string.
                                oldParent.childIds = null;
                            }
                            if (!lostNodeTables.Contains(oldParent))
                            {
                                lostNodeTables.Add(oldParent);
                            }
                        }
                        else
                        {
                            // When several other parents list the node, the last one in query
                            // order wins.
                            correctNode = parent;
                        }
                    }
                    if(correctNode != null)
                    {
                        targetNode.parentId = correctNode.identifier;
                    }       
                    
                    // The node is recorded even when its parentId was not changed.
                    if (!lostNodeTables.Contains(targetNode))
                    {
                        lostNodeTables.Add(targetNode);
                    }

                }

                // Children are taken from the node's own childIds after any change above, and each
                // child is checked the same way recursively.
                List<string> childIds = new List<string>();
                if (targetNode.childIds != null)
                {
                    string child = targetNode.childIds;
                    childIds = child == null ? new List<string>() : new List<string>(child.Split(',').ToList());
                    if (childIds != null && childIds.Count != 0)
                    {
                        foreach (string id in childIds)
                        {
                            RemoveDupRelationship(id, ref lostNodeTables);
                        }
                    }
                }
            }

        }

        public void FindLostNodeTable(string identifier, ref List<NodeTable> lostNodeTables)
        {
            bool isFix = false;

            // Each node is read fresh from the database, so edits held in lostNodeTables do not
            // feed back into this walk.
            NodeTable curNode = this.GetModel(identifier);
            if (curNode != null)
            {
                // The children are seen two ways: as rows whose parentId points here, and as ids
                // listed in this node's childIds.
                List<NodeTable> children = this.GetNodeTablesByParentId(curNode.identifier);
                List<NodeTable> unlistedChildren = new List<NodeTable>();
                List<string> childIds = new List<string>();
                List<string> listedIds = new List<string>();
                foreach (NodeTable child in children)
                {
                    // The listed test is a substring test on childIds, and a node with empty
                    // childIds treats every such row as unlisted.
                    if (string.IsNullOrEmpty(curNode.childIds) || (curNode.childIds != null && !curNode.childIds.Contains(child.identifier)))
                    {
                        unlistedChildren.Add(child);
                    }
                    else
                    {
                        childIds.Add(child.identifier);
                    }
                }
                // Second pass over the ids this node lists: any id not matched by parentId is
                // checked against its stored row.
                if (curNode.childIds != null)
                {
                    string ids = curNode.childIds;
                    if (!string.IsNullOrEmpty(ids))
                    {
                        listedIds = ids == null ? new List<string>() : new List<string>(ids.Split(',').ToList());
                    }
                    if (listedIds != null && listedIds.Count != 0)
                    {
                        foreach (string id in listedIds)
                        {
                            if (!childIds.Contains(id))
                            {
                                var n = this.GetModel(id);
                                // A listed id with no stored node is skipped.
                                if (n != null && !curNode.identifier.Equals(n.parentId))
                                {
                                    // The listed child's parentId is set here and the node is
                                    // added to lostNodeTables.
                                    n.parentId = curNode.identifier;
                                    childIds.Add(n.identifier);
                                    lostNodeTables.Add(n);
                                }
                            }
                        }
                    } 
                }

                // Example: C lists "a,b", rows a and d have parentId C, and b has parentId X. a is
                // matched, b is relinked to C, and d is unlisted, so C becomes "a,b,d" and is
                // recorded.
                if (unlistedChildren.Count != 0)
                {
                    foreach (NodeTable child in unlistedChildren)
                    {
                        if (!childIds.Contains(child.identifier))
                        {
                            childIds.Add(child.identifier);
                        }
                    }
                    // The rebuilt list holds matched children first, then relinked ones, then
                    // unlisted ones. Listed ids with no stored row are dropped, but only when this
                    // rewrite happens.
                    curNode.childIds = string.Join(",", childIds.ToArray());
                    isFix = true;
                }

                if (isFix)
                {
                    lostNodeTables.Add(curNode);
                }
                // Recursion follows the possibly rewritten childIds, so children added from
                // unlisted rows are also visited.
                listedIds = curNode.childIds == null ? new List<string>() : new List<string>(curNode.childIds.Split(',').ToList());
                foreach (string id in listedIds)
                {
                    this.FindLostNodeTable(id, ref lostNodeTables);
                    if (lostNodeTables.Count != 0)
                    {
                        isFix = true;
                    }
                }
            }
        }

        /// <summary>
        /// 对应副本 获取父类ID的节点
        /// </summary>
        public List<NodeTable> GetNodeTablesByParentId(string parentID)
        {
            // Exact match on the parentId column.
            return GetListByCondition(parentID, "parentId").ToList();
        }

        /// <summary>
        /// 对应副本 获取父类ID的节点
        /// </summary>
        public List<NodeTable> GetDuplicateParent(string identifier)
        {
            // Substring match on childIds via LIKE, so the result can include rows that contain
            // the id only as part of a longer id.
            return GetListByContent(identifier, "childIds").ToList();
        }
    }
}
