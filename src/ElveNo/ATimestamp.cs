/*
 * Records the local time at construction under an ID, then measures elapsed milliseconds against
 * it, and can flag and log when a time budget is exceeded.
 */
using System;
using UnityEngine;

namespace ElveNo {
    public struct ATimestamp {
        public DateTime Timestamp;
        public string ID;

        public ATimestamp(string idText) {
            Timestamp = DateTime.Now;
            ID = idText;
        }

        public double GetMillisecondsSince(DateTime nowTime) {
            TimeSpan difference = nowTime.Subtract(Timestamp);
            return difference.TotalMilliseconds;
        }

        public double GetMillisecondsSince() {
            DateTime nowTime = DateTime.Now;
            return GetMillisecondsSince(nowTime);
        }

        /// <summary>
        /// Returns false whenever perf warnings are off; otherwise true once elapsed ms reaches
        /// timeAvail, so 16 ms elapsed against 16 counts as over.
        /// </summary>
        public bool CheckIfOver(double timeAvail, bool warnMsg = false, string warnMsgText = "") {
            if (AGame.Instance.ShowPerfWarnings == false) {
                return false;
            }

            double msSince = GetMillisecondsSince();
            if (msSince >= timeAvail) {
                if (warnMsg) {
                    Debug.LogWarning(string.Format("({0} ms) [{1}] {2}", msSince, warnMsgText, ID));
                }
                return true;
            }
            return false;
        }
    }
}
