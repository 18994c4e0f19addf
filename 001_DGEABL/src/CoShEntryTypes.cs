/*
 * Implements ICoShEntryTypes with a single check of whether an entry type is still used by an
 * active tracking configuration.
 */
using DG.Utils;
using DG.DB;
using DG.Exceptions;
using DG.EA.BL.Interfaces;
using DG.Environment;

namespace DG.EA.BL
{
	public class CoShEntryTypes : ICoShEntryTypes
	{
        #region ICoShEntryTypes Members

        /// <summary>
        /// Counts attribute statuses that point at the entry type, joined through attributes, entry
        /// types and configs, and counts only configs with IsActive = 1. Returns true for a count
        /// above zero, and false for zero or when no result comes back. The result set is closed in
        /// finally even if reading throws.
        /// </summary>
        public bool IsBeingReferenced(int entryTypeID)
        {
            bool retval = false;
            Results rs = null;

            SQLString sql = new SQLString(
            @"SELECT COUNT(1) AS ReferenceCount
            FROM   ShTrackingConfigAttributeStatuses s
            JOIN   ShTrackingConfigAttributes        a ON s.ShTrackingConfigAttributeID = a.ShTrackingConfigAttributeID
            JOIN   ShTrackingConfigEntryTypes        t ON a.ShTrackingConfigEntryTypeID = t.ShTrackingConfigEntryTypeID
            JOIN   ShTrackingConfigs                 c ON t.ShTrackingConfigID = c.ShTrackingConfigID
            WHERE  s.ShEntryTypeID = [@EntryTypeID]
            AND    c.IsActive = 1");
            
            sql.addID("@EntryTypeID", entryTypeID);
            
            try
            {
                if (Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    retval = (0 < rs.FieldValueInt("ReferenceCount"));
                }
            }
            finally
            {
                Connection.CloseResults(rs);
            }

            return retval;
        }

        #endregion
    }
}
