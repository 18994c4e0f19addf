/*
 * Sums billed amounts and accrued amounts for one contract, billing GL and branch over a date
 * range, by running parameterized SQL through DG.DB.Connection. Both methods throw an
 * InformationalException unless every ID is positive and toDate is after fromDate. Each returns 0
 * when the query gives no result set.
 */
using DG.DB;
using DG.EA.BL.Interfaces;
using DG.Exceptions;


namespace DG.EA.BL
{
    internal class SCBillingCycle : ISCBillingCycle
    {
        /// <summary>
		/// Gets the total billing amount in time period.
		/// </summary>
		/// <param name="billingGLID">The billing GLID.</param>
		/// <param name="branchID">The branch ID.</param>
		/// <param name="contractID">The contract ID.</param>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <returns></returns>
		/// <exception cref="DG.Exceptions.InformationalException">Cannot determine billing amount because of inappropriate parameters.</exception>
		public double GetTotalAmountInBillingTimePeriod(int billingGLID, int branchID, int contractID, System.DateTime fromDate, System.DateTime toDate)
        {
            double totalAmount = 0;
            Results rs = null;

            SQLString SQL = new SQLString();

            // All three IDs must be positive and the range must not be empty or reversed; toDate
            // equal to fromDate is rejected.
            if (billingGLID > 0 && branchID > 0 && contractID > 0 && toDate > fromDate)
            {
                // Matches billing bases whose period overlaps the requested range. For example, a
                // base from day 10 to day 20 matches a request from day 20 to day 30, because 20
                // <= 20 and 30 > 10, but a request starting on day 21 does not match.
                SQL.Append("\r\nSELECT SUM(ISNULL(SCBillingBases.Amount,0)) TotalAmount\r\n" +
                    "FROM   SCBillingBases\r\n" +
                    "JOIN   SCBillingContracts ON SCBillingContracts.InvoiceID = SCBillingBases.InvoiceID\r\n" +
                    "WHERE  ContractID = [@ContractID]\r\n" +
                    "AND    BillingGLID = [@BillingGLID]\r\n" +
                    "AND    SCBillingBases.BranchID = [@BranchID]\r\n" +
                    "AND    ([@fromDate] <= BaseToDate AND [@toDate] > BaseFromDate)");

                // The [@Name] markers in the SQL text match the names added here.
                SQL.addInt("@ContractID", contractID);
                SQL.addInt("@BillingGLID", billingGLID);
                SQL.addInt("@BranchID", branchID);
                SQL.addDate("@fromDate", fromDate);
                SQL.addDate("@toDate", toDate);

                // When the call returns false, totalAmount stays 0.
                if (DG.DB.Connection.ExecuteSQLStringWithRs(SQL, out rs))
                {
                    // In SQL, SUM over no matching rows gives NULL; the value is read with
                    // NZFieldValueDouble rather than FieldValueDouble.
                    totalAmount = rs.NZFieldValueDouble("TotalAmount");
                }
            }
            else
            {
                // This is thrown before any SQL runs.
                throw new InformationalException("Cannot determine billing amount because of inappropriate parameters.");
            }

            return totalAmount;
        }

		/// <summary>
		/// Gets the total amount in accrued time period.
		/// </summary>
		/// <param name="billingGLID">The billing GLID.</param>
		/// <param name="branchID">The branch ID.</param>
		/// <param name="contractID">The contract ID.</param>
		/// <param name="fromDate">From date.</param>
		/// <param name="toDate">To date.</param>
		/// <returns></returns>
		/// <exception cref="DG.Exceptions.InformationalException">Cannot determine billing amount because of inappropriate parameters.</exception>
		public double GetTotalAmountInAccruedTimePeriod(int billingGLID, int branchID, int contractID, System.DateTime fromDate, System.DateTime toDate)
        {
            double totalAmount = 0;
            Results rs = null;

            SQLString SQL = new SQLString();

            if (billingGLID > 0 && branchID > 0 && contractID > 0 && toDate > fromDate)
            {
                // Accrual bases join their contracts on both AccrualID and ContractDetailID. The
                // range test is the same overlap as in the billing query.
                SQL.Append("\r\nSELECT SUM(ISNULL(b.amount,0)) TotalAmount\r\n" +
                    "FROM   SCAccrualBases b\r\n" +
                    "JOIN   SCAccrualContracts c ON b.AccrualID = c.AccrualID AND b.ContractDetailID = c.ContractDetailID\r\n" +
                    "WHERE  b.BillingGLID = [@BillingGLID]\r\n" +
                    "AND    c.ContractID = [@ContractID]\r\n" +
                    "AND    b.BranchId = [@BranchID]\r\n" +
                    "AND    ([@fromDate] <= BaseToDate AND [@toDate] > BaseFromDate)");

                SQL.addInt("@BillingGLID", billingGLID);
                SQL.addInt("@ContractID", contractID);
                SQL.addInt("@BranchID", branchID);
                SQL.addDate("@fromDate", fromDate);
                SQL.addDate("@toDate", toDate);

                // As above, a false result leaves the total at 0.
                if (DG.DB.Connection.ExecuteSQLStringWithRs(SQL, out rs))
                {
                    totalAmount = rs.NZFieldValueDouble("TotalAmount");
                }
            }
            else
            {
                throw new InformationalException("Cannot determine billing amount because of inappropriate parameters.");
            }

            return totalAmount;
        }
    }
}
