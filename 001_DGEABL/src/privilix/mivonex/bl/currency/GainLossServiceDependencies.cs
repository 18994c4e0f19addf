/*
 * Reads the receipts behind a voucher: each PO receipt joined to the voucher's detail lines yields
 * the receipt date and the detail amount.
 */
using System;
using System.Collections.Generic;
using DG.DB;

namespace privilix.mivonex.bl.currency
{
	internal class GainLossServiceDependencies : IGainLossServiceDependencies
	{
		public IEnumerable<(DateTime date, decimal amount)> GetPOReceipts(int voucherId)
		{
			var maybePurchaseOrderDates = new List<(DateTime date, decimal amount)>();
			var sql = new SQLString(@"
SELECT
	r.Date,
	vd.Amount
FROM POReceipts r
JOIN POVoucherDetails vd ON r.ReceiptID = vd.ReceiptID
WHERE vd.VoucherID = [@voucherid]");

			sql.addInt("@voucherid", voucherId);

			Results results;
			// If the query finds no rows the list stays empty; otherwise each row is added in read
			// order.
			if (Connection.ExecuteSQLStringWithRs(sql, out results))
			{
				while (results.HasMoreRecords())
				{
					var date = results.FieldValueDateTime("Date");
					// Amount is read as a currency and converted through double to decimal.
					var amount = Convert.ToDecimal((double)results.FieldValueCurrency("Amount"));

					maybePurchaseOrderDates.Add((date, amount));
					results.MoveNext();
				}
			}

			return maybePurchaseOrderDates;
		}
	}
}
