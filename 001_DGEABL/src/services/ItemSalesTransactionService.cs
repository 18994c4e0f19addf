namespace DG.EA.BL.services
{
	using DG.DB;
	using DG.EA.BL.ItemTransactionHistory.Ports;
	using DG.DB.Utils;

	using System;


	/// <summary>
	/// Service that returns information about a sales transaction
	/// </summary>
	public class ItemSalesTransactionService : IItemSalesTransactionService
	{
		private int _CustomerId { get; }

		private int _ItemId { get; }

		private int _EquipmentId { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemSalesTransactionService"/> class.
		/// </summary>
		/// <param name="customerid">The customerid.</param>
		/// <param name="itemid">The itemid.</param>
		/// <param name="equipmentid">The equipment.</param>
		public ItemSalesTransactionService(int customerid, int itemid, int? equipmentid = null)
		{
			_CustomerId = customerid;
			_ItemId = itemid;
			// A missing equipment ID becomes Basic.IDNull, which the query below sends through
			// AddZNInt.
			_EquipmentId = equipmentid ?? Basic.IDNull;
		}

		/// <summary>
		/// Gets the last transaction.
		/// </summary>
		/// <param name="transdate">The transdate to compare the last transaction against.</param>
		/// <returns>TransactionInfo</returns>
		public TransactionInfo GetLastTransaction(DateTime? transdate = null)
		{
			// If either the customer or the item is unset, the database is not called, and an
			// empty TransactionInfo is returned with default values.
			if (_CustomerId == Basic.IDNull || _ItemId == Basic.IDNull)
			{
				return new TransactionInfo();
			}
			
			var cmd = new Command();
			cmd.SetProcedure("IC_GetLastSalesServiceInvoiceInfo");
			// When no date is given, today is used as the point to compare the last transaction
			// against.
			cmd.AddDate("@TransDate", transdate ?? DateTime.Today);
			cmd.AddInt("@CustomerId", _CustomerId);
			cmd.AddInt("@ItemId", _ItemId);
			cmd.AddZNInt("@EquipmentId", _EquipmentId);
			var conn = new DbConnection();
			using (var results = conn.ExecuteCommandWithRs(cmd))
			{
				if (results == null)
				{
					// A null result set gives an empty TransactionInfo rather than null, so
					// callers never need to check for null.
					return new TransactionInfo();
				}
				return new TransactionInfo
				{
                    Date = results.FieldValueDateTime("Date"),
                    SalesCount = results.FieldValueInt("Sales"),
                    ServiceCount = results.FieldValueInt("Service"),
                    AdjustedQuantity = Convert.ToInt32(results.FieldValueDouble("AdjustedQuantity")),
                    AveragePrice = results.NZFieldValueCurrency("AveragePrice")
                };
			}
		}

		/// <summary>
		/// A simple structure representing a transaction for point in time.
		/// </summary>
		public class TransactionInfo
		{
			public DateTime Date { get; set; }

			public int SalesCount { get; set; }
			public int ServiceCount { get; set; }
			public int AdjustedQuantity { get; set; }

			public currency AveragePrice { get; set; }
		}
	}
}
