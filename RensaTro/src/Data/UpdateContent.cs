using System.Collections.Generic;

namespace RensaTro.Data
{
    /// <summary>
    /// A downloaded new version as the update window shows it: version, address, local installer
    /// file, change log lines and the update policy.
    /// </summary>
    public class UpdateContent
    {
        public string version_code { get; set; }

        public string download_url { get; set; }

        public string filePath { get; set; }

        public List<string> update_logs { get; set; }

        public int update_policy { get; set; }
    }
}
