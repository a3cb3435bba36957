/*
 * Totals for a batch of seal signings: success and failure counts, the names of the failed files,
 * a count of tokens used and a message. Nothing keeps FailCount equal to FailedFiles.Count.
 */
using System.Collections.Generic;

namespace TorsaLio
{
    /// <summary>
    /// 批量签章统计
    /// </summary>
    public class SignResult
    {
        private int successCount;
        private int failCount;
        /// <summary>
        /// The list starts empty, so callers can Add without a null check; the setter can still
        /// replace it with null.
        /// </summary>
        private List<string> failedFiles = new List<string>();
        private int tokensUsed;
        private string retMsg;

        public int SuccessCount
        {
            get { return successCount; }
            set { successCount = value; }
        }
        public int FailCount
        {
            get { return failCount; }
            set { failCount = value; }
        }
        public List<string> FailedFiles
        {
            get { return failedFiles; }
            set { failedFiles = value; }
        }
        public int TokensUsed
        {
            get { return tokensUsed; }
            set { tokensUsed = value; }
        }
        public string RetMsg
        {
            get { return retMsg; }
            set { retMsg = value; }
        }
    }
}
