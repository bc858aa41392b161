/*
 * Measures the milliseconds between a Start call and a Stop call with one reusable Stopwatch, and
 * Stop returns that count.
 */
using System.Diagnostics;

namespace ELLEDEX.MapLibrary.PrintScreenshot {
    public class UtilElapsedTime {
        protected Stopwatch _stopWatch = new Stopwatch();

        public void Start() {
            // Resetting first makes each Start time from zero instead of adding to earlier runs.
            _stopWatch.Reset();
            _stopWatch.Start();
        }

        public long Stop(string strTitle) {
            _stopWatch.Stop();

            long lRet = _stopWatch.ElapsedMilliseconds;
            if (!string.IsNullOrEmpty(strTitle)) {
                string.Format("{0}毫秒", lRet);
            }

            return lRet;
        }
    }
}
