/*
 * Moves files into the recycle bin and reads them back as records. RecycleData first loads any
 * nodes that are missing from the source database. It then copies the whole file tree under a
 * newly generated id prefix into the recycle database and writes one record for the top file.
 * GetAll and GetModel rebuild the recycle file tree and attach a file to each record by matching
 * identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.DAL.Entity;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 回收站：记录存于回收站数据库的 RecycleTable，被删文件及其节点以加前缀的 id 存于同库的 FileTable/NodeTable
    /// </summary>
    public class RecycleRepository
    {
        private readonly RecycleTableDAL recycleDal = new RecycleTableDAL();

        /// <summary>
        /// 回收站总在回收站数据库，databaseType 只用于读取被删文件未载入的节点
        /// </summary>
        private readonly DatabaseType sourceDatabase;

        /// <summary>
        /// The default User means that, unless told otherwise, nodes missing from a file being
        /// recycled are read from the user database.
        /// </summary>
        public RecycleRepository(DatabaseType databaseType = DatabaseType.User)
        {
            sourceDatabase = databaseType;
        }

        /// <summary>
        /// 全部记录，各带回收站中的文件（含子文件，不含节点）
        /// </summary>
        public List<RecycleRecord> GetAll()
        {
            var maps = new MapRepository(DatabaseType.Recycle).GetAll();
            // The flat list is linked into a tree before the records are built, so the file
            // attached to each record comes from that tree.
            MapRepository.BuildFileTree(maps, null);
            // ToRecord looks the file up by identifier, so a record whose identifier matches no
            // recycle file gets a null MapModel.
            return recycleDal.GetAll().ToList().Select(p => ToRecord(p, maps)).ToList();
        }

        public RecycleRecord GetModel(string identifier)
        {
            var table = recycleDal.GetModel(identifier);
            if (table == null)
            {
                return null;
            }
            var maps = new MapRepository(DatabaseType.Recycle).GetAll();
            MapRepository.BuildFileTree(maps, null);
            return ToRecord(table, maps);
        }

        public void SaveToDatabase(List<RecycleRecord> records, Action<bool> callback)
        {
            // Only identifier, name and type are stored; the file itself lives in the recycle
            // FileTable. A null callback simply means the result is dropped.
            bool success = recycleDal.Save(records.Select(p => new RecycleTable { identifier = p.Identifier, name = p.Name, type = p.Type }).ToList());
            callback?.Invoke(success);
        }

        /// <summary>
        /// 删除记录（连同其子文件的记录）
        /// </summary>
        public void DeleteByRecursion(RecycleRecord record)
        {
            if (record == null)
            {
                return;
            }
            recycleDal.Delete(record.Identifier);
            // A record with a null MapModel falls back to an empty list, so only the record's own
            // row is deleted.
            foreach (var map in record.MapModel?.GetAllMapModel() ?? new List<MapModel>())
            {
                recycleDal.Delete(map.identifier);
            }
        }

        /// <summary>
        /// 把文件（含子文件和节点）以新前缀复制进回收站并添加记录
        /// </summary>
        public RecycleRecord RecycleData(MapModel mapModel)
        {
            var nodeRepository = new NodeRepository(sourceDatabase);
            // A file whose RootNodeModel is null has no nodes loaded yet. Its nodes are read from
            // sourceDatabase first, so that the copy includes them.
            foreach (var map in mapModel.GetAllMapModel().Where(p => p.RootNodeModel == null))
            {
                nodeRepository.GetNodeModelsByMap(map);
            }
            var copy = MapRepository.AddPrefixForMapModelRecursion(mapModel, MapRepository.GeneratePrefix());
            new MapRepository(DatabaseType.Recycle).SaveData(copy);

            // The record is built from the prefixed copy, so its identifier matches the file row
            // just saved in the recycle database.
            var record = new RecycleRecord(copy);
            // No callback is passed, so the result of the save is not seen here.
            SaveToDatabase(new List<RecycleRecord> { record }, null);
            return record;
        }

        private static RecycleRecord ToRecord(RecycleTable table, List<MapModel> maps)
        {
            return new RecycleRecord
            {
                Identifier = table.identifier,
                Name = table.name,
                Type = table.type,
                MapModel = maps.Find(p => p.identifier == table.identifier)
            };
        }
    }
}
