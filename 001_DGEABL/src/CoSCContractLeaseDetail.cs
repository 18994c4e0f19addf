/*
 * Holds one equipment or stand-alone item line of a contract lease, with its financed and payment
 * amounts, and writes it to the SCContractLeaseDetails table. The private detail ID decides how
 * Save behaves: while it is 0 Save inserts the row and keeps the returned ID, and afterwards Save
 * updates that row. The ID can also be set from outside the class through SetLeaseDetailID. Delete
 * removes the row by the same ID. PopulateDataMembers fills the descriptive fields from equipment,
 * item, make, model and customer tables for the current EquipmentID.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
	//--<SUMMARY>------------------------------------------------------------------------------
	//-- Child of SCContractLease
	//--</SUMMARY>-----------------------------------------------------------------------------
	#region [ Class CoSCContractLeaseDetail ]
	[System.Runtime.InteropServices.ProgId("CoSCContractLeaseDetail_NET.CoSCContractLeaseDetail")]
	public class CoSCContractLeaseDetail : ICoCollectable
	{
		private const string ME_NAME = "CoSCContractLeaseDetail";

		/// <summary>
		/// Stays 0 until Save inserts the row or the collection assigns an existing row's ID, and
		/// Save checks for 0 to choose between insert and update.
		/// </summary>
		private int _lLeaseDetailID;

		public int EquipmentID { get; set; }
		public int ItemID { get; set; } = IDNull;
		public int LocationID { get; set; } = IDNull;
		public string EquipmentNumber { get; set; } = string.Empty;
		public string SerialNumber { get; set; } = string.Empty;
		public string ItemNumber { get; set; } = string.Empty;
		public string ItemDesc { get; set; } = string.Empty;
		public string Make { get; set; } = string.Empty;
		public string Model { get; set; } = string.Empty;
		public string LocationName { get; set; } = string.Empty;
		public string Address { get; set; } = string.Empty;
		public string City { get; set; } = string.Empty;
		public string State { get; set; } = string.Empty;
		public string Zip { get; set; } = string.Empty;
		public string LeaseEquipmentNumber { get; set; } = string.Empty;
		public currency FinancedAmount { get; set; } = 0;
		public currency PaymentAmount { get; set; } = 0;
		/// <summary>
		/// Separates several lease lines for the same equipment or item on one lease. Any value
		/// above 1 appears as a suffix in EquipmentItemNumberForGUI.
		/// </summary>
		public double SCContractDetailInstance { get; set; }
		public bool Deleted { get; set; }
		public int LeaseDetailID => _lLeaseDetailID;
		public string EquipmentItemNumberForGUI
		{
			get
			{
				// Shows EquipmentNumber "EQ7" with instance 2.5 as "EQ7 (2.5)" and with instance
				// 2.0 as "EQ7 (2)", since the 0.#### format drops trailing zeros. An instance of 1
				// shows plain "EQ7".
				if (SCContractDetailInstance > 1)
				{
					// Lines with no linked equipment, where EquipmentID equals IDNull, show the
					// item number instead.
					if (EquipmentID != IDNull)
						return $"{EquipmentNumber} ({SCContractDetailInstance:0.####})";
					else
						return $"{ItemNumber} ({SCContractDetailInstance:0.####})";
				}
				else
				{
					if (EquipmentID != IDNull)
						return EquipmentNumber;
					else
						return ItemNumber;
				}
			}
		}

		internal void Save(int lLeaseID)
		{
			SQLStatement oSQL;
			oSQL = new SQLStatement();

			oSQL.Reset("SCContractLeaseDetails");

			oSQL.addCurrency("FinancedAmount", FinancedAmount);
			oSQL.addCurrency("PaymentAmount", PaymentAmount);
			oSQL.addString("LeaseEquipmentNumber", LeaseEquipmentNumber);
			oSQL.addZNInt("LocationID", LocationID);

			// Lease, equipment, item and instance columns are written only on insert. An update
			// changes just the amounts, the lease equipment number and the location.
			if (_lLeaseDetailID == 0)
			{
				oSQL.addInt("ContractLeaseID", lLeaseID);
				oSQL.addZNInt("EquipmentID", EquipmentID);
				oSQL.addZNInt("ItemID", ItemID);
				oSQL.addZNDouble("SCContractDetailInstance", SCContractDetailInstance);
				// The ID returned by the insert is stored, so a second Save on this object updates
				// the row instead of inserting a duplicate.
				_lLeaseDetailID = Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stINSERT, true);
			}
			else
			{
				oSQL.Where.Append("ContractLeaseDetailID = [@ContractLeaseDetailID]");
				oSQL.Where.addInt("@ContractLeaseDetailID", _lLeaseDetailID);
				Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stUPDATE);
			}

			oSQL = null;
		}

		public int GetLeaseDetailID() { return _lLeaseDetailID; }

		internal void SetLeaseDetailID(int lValue)
		{
			_lLeaseDetailID = lValue;
		}

		/// <summary>
		/// Looks up only by EquipmentID. Because items and customers are inner-joined, equipment
		/// missing either returns no row, and the fields keep their old values.
		/// </summary>
		public void PopulateDataMembers()
		{
			Results oResults = null;
			string sCommand = string.Empty;

			sCommand = "SELECT EquipmentNumber, e.SerialNumber, ItemNumber = i.Item, " +
							"ItemDesc = i.Description, ma.Make, Model = m.Model, LocationName = ISNULL(loc.CustomerName,cust.CustomerName), e.Address, e.City, e.State, e.Zip " +
							"FROM SCEquipments e " +
								"INNER JOIN ICItems i ON i.ItemID = e.ItemID " +
							   "LEFT JOIN ICModels m ON m.ModelID = i.ModelID " +
								"LEFT JOIN ICMakes ma ON ma.MakeID = m.MakeID " +
								"INNER JOIN ARCustomers cust ON cust.CustomerID = e.CustomerID " +
								"LEFT JOIN ARCustomers loc ON loc.CustomerID = e.LocationID " +
							"WHERE e.EquipmentID = " + EquipmentID.ToString();

			if (Connection.GetResults(sCommand, out oResults))
			{
				EquipmentNumber = oResults.FieldValueString("EquipmentNumber");
				SerialNumber = oResults.FieldValueString("SerialNumber");
				ItemNumber = oResults.FieldValueString("ItemNumber");
				ItemDesc = oResults.FieldValueString("ItemDesc");
				// Make and Model come from left joins, so they can be null when the item has no
				// model or the model has no make.
				Make = oResults.NZFieldValueString("Make");
				Model = oResults.NZFieldValueString("Model");
				LocationName = oResults.FieldValueString("LocationName");
				Address = oResults.FieldValueString("Address");
				City = oResults.FieldValueString("City");
				State = oResults.FieldValueString("State");
				Zip = oResults.FieldValueString("Zip");
			}

			// Runs whether or not a row was found, so the result set is closed on both paths.
			Connection.CloseResults(oResults);
		}

		/// <summary>
		/// Deletes by the stored detail ID. The collection's Save calls this for lines flagged
		/// Deleted.
		/// </summary>
		internal void Delete()
		{
			SQLStatement oSQL;
			oSQL = new SQLStatement();

			oSQL.Reset("SCContractLeaseDetails");

			oSQL.Where.Append("ContractLeaseDetailID = [@ContractLeaseDetailID]");
			oSQL.Where.addInt("@ContractLeaseDetailID", _lLeaseDetailID);
			Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.stDELETE);

			oSQL = null;

		}
	}
	#endregion
}
