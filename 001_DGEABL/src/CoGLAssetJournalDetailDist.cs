/*
 * Holds one distribution row of an asset journal detail (journal, detail, account and department
 * IDs, their display names and an amount) as an ICoCollectable item.
 */
using System.Data.SqlClient;
using DG.DB;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoGLAssetJournalDetailDist_NET.CoGLAssetJournalDetailDist")]
	public class CoGLAssetJournalDetailDist: DG.Utils.ICoCollectable
	{
		const string ME_NAME = "CoGLAssetJournalDetailDist";
		public int JournalID { get; set; }
        public int DetailID { get; set; }
        public int GLID { get; set; }
        public int DeptID { get; set; }
        /// <summary>
        /// Names start empty rather than null.
        /// </summary>
        public string GLAccountName { get; set; } = string.Empty;
        public string DeptName { get; set; } = string.Empty;
        public currency Amount { get; set; } = 0;
	}
}
