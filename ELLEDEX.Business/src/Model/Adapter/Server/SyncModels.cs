/*
 * Holds a request's status text and the record kept for a top-level file deleted locally.
 */
namespace ELLEDEX.Business.Model.Sync
{
    /// <summary>
    /// 请求结果，State 为服务器状态码（"200" 成功，"500" 网络或服务器错误）
    /// </summary>
    public class DataRequestResult
    {
        public string State { get; set; }
    }

    public enum DelType
    {
        Area
    }

    /// <summary>
    /// 本地删除的顶层文件记录，按 identifier 判等
    /// </summary>
    public class MapDelRecord
    {
        public string identifier { get; set; }

        public string uploadTime { get; set; }

        public string userId { get; set; }

        public DelType delType { get; set; }

        public override bool Equals(object obj)
        {
            // Only identifier counts, so records differing in time, user or type are equal and a
            // set keeps one.
            return obj is MapDelRecord record && record.identifier == identifier;
        }

        public override int GetHashCode()
        {
            // A null identifier hashes to 0, matching Equals treating two null identifiers as
            // equal.
            return identifier?.GetHashCode() ?? 0;
        }
    }
}
