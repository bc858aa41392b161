/*
 * One summary record. Id names the bracket node, Range gives the covered child span as text, and
 * TopicId points into Children.Summary.
 */
using Newtonsoft.Json;
using System;

namespace XMindEx.Summaries
{
    /// <summary>
    /// 概要，包括主概要、子概要
    /// </summary>
   public class SummariesModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// 概要范围
        /// </summary>
        [JsonProperty("range")]
        public string Range { get; set; }

        /// <summary>
        /// 概要主题id
        /// </summary>
        [JsonProperty("topicId")]
        public string TopicId { get; set; }
    }
}
