/*
 * Shared base for line models. Each instance gets an id from a static counter, and deep copies go
 * through a JSON round trip, so everything serialized travels with a copy, including the private
 * id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using ELLEDEX.Business.Model.Font;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Line
{
    /// <summary>
    /// 节点上非树结构连线（流程图线、联系线）的公共数据；id 在节点内唯一，-1 留给普通支线。
    /// </summary>
    public abstract class LineBaseModel
    {
        /// <summary>
        /// The counter starts from the tick count masked to its low 24 bits, so it begins below
        /// 16777216.
        /// </summary>
        private static int idSeed = System.Environment.TickCount & 0xFFFFFF;

        /// <summary>
        /// Replace makes populated lists such as TextAttributes be swapped out, instead of having
        /// the source items appended to the existing ones.
        /// </summary>
        private static readonly JsonSerializerSettings ReplaceSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        /// <summary>
        /// JsonProperty makes the private id be written and read with the other members; without
        /// it, clones and CopyValues would keep a freshly drawn id.
        /// </summary>
        [JsonProperty]
        private int id;

        public int type { get; set; }

        public string eID { get; set; }

        public string color { get; set; }

        /// <summary>
        /// 粗细与两端样式为 -1 时未自定义，按主题绘制
        /// </summary>
        public int thickness { get; set; } = -1;

        public int fCap { get; set; } = -1;

        public int eCap { get; set; } = -1;

        public string lineText { get; set; }

        public Point textOffset { get; set; }

        public List<TextAttributeModel> TextAttributes { get; set; } = new List<TextAttributeModel>();

        public List<FgColorModel> FgColors { get; set; } = new List<FgColorModel>();

        public List<BgColorModel> BgColors { get; set; } = new List<BgColorModel>();

        protected LineBaseModel()
        {
            // Interlocked keeps ids distinct across threads. Masking with int.MaxValue clears the
            // sign bit, so even after wrap-around an id is zero or positive and never -1.
            id = Interlocked.Increment(ref idSeed) & int.MaxValue;
        }

        public int getID()
        {
            return id;
        }

        /// <summary>
        /// 深拷贝（含 id）
        /// </summary>
        public T Clone<T>() where T : LineBaseModel
        {
            // Deserializes into GetType(), so a subclass keeps its own fields. The constructor
            // draws a fresh id during this, and the serialized id then overwrites it. The cast
            // throws if T does not fit the runtime type.
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this), GetType());
        }

        /// <summary>
        /// 用另一条线的数据（深拷贝）覆盖本对象
        /// </summary>
        protected void CopyValues(LineBaseModel model)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(model), this, ReplaceSettings);
        }
    }
}
