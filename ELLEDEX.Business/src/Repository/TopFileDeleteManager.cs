/*
 * Keeps a shared list of top-level files deleted locally, one record per identifier with its
 * upload time. AddRecord adds or replaces a record, RemoveRecord drops records of restored files,
 * and ClearRecords empties the list. Each method locks on the list itself, which other readers of
 * DeleteRecords can lock too.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Map;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 本地删除的顶层文件记录，下次同步时据此删除云端文件
    /// </summary>
    public class TopFileDeleteManager
    {
        private static readonly TopFileDeleteManager instance = new TopFileDeleteManager();

        public List<TopFileDeleteRecord> DeleteRecords { get; } = new List<TopFileDeleteRecord>();

        public static TopFileDeleteManager GetInstance()
        {
            return instance;
        }

        public void AddRecord(MapModel mapModel)
        {
            lock (DeleteRecords)
            {
                // Removing first keeps one record per identifier, so adding the same model twice
                // keeps only its later UploadTime.
                DeleteRecords.RemoveAll(p => p.identifier == mapModel.identifier);
                DeleteRecords.Add(new TopFileDeleteRecord { identifier = mapModel.identifier, uploadTime = mapModel.UploadTime });
            }
        }

        /// <summary>
        /// 文件被恢复，不再删除云端
        /// </summary>
        public void RemoveRecord(MapModel mapModel)
        {
            lock (DeleteRecords)
            {
                // Restoring a model clears the records of every model GetAllMapModel returns for
                // it; the set makes each check constant time.
                var ids = new HashSet<string>(mapModel.GetAllMapModel().Select(p => p.identifier));
                DeleteRecords.RemoveAll(p => ids.Contains(p.identifier));
            }
        }

        public void ClearRecords()
        {
            lock (DeleteRecords)
            {
                DeleteRecords.Clear();
            }
        }
    }
}
