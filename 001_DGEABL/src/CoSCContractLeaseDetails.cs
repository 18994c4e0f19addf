/*
 * Keeps the lease detail lines of one lease, optionally narrowed to one piece of equipment, and
 * saves them back as a batch. Load records the lease and equipment IDs that Add and Save depend
 * on, so Load should run before either. Add links a new detail to an existing database row that
 * has the same lease, equipment or item and location, and instance. Remove either drops a line or
 * flags it Deleted. Save writes every unflagged line. When the collection is not narrowed to one
 * piece of equipment, Save then calls SC_PostLease with the equipment ID list and deletes the
 * flagged lines.
 */
using System.Text;
using System.Runtime.CompilerServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
	#region [ Class CoSCContractLeaseDetails ]
	[System.Runtime.InteropServices.ProgId("CoSCContractLeaseDetails_NET.CoSCContractLeaseDetails")]
	public class CoSCContractLeaseDetails : ICoCollection<CoSCContractLeaseDetail>
	{
		private const string ME_NAME = "CoSCContractLeaseDetails";

		private CoCollection<CoSCContractLeaseDetail> _m_col;
		private int _lEquipmentID;
		private int _lLeaseID;

		/// <summary>
		/// Creates the collection on first use, so Count, Add and Clear work even before Load has
		/// run.
		/// </summary>
		private CoCollection<CoSCContractLeaseDetail> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSCContractLeaseDetail>();
				}
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		/// <summary>
		/// When a detail has no equipment, its item and customer come from the detail's own ItemID
		/// and LocationID. Otherwise they come from the equipment. Address fields prefer the
		/// equipment's own values and fall back to the location customer's values.
		/// </summary>
		public void Load(int lLeaseID, int lEquipmentID)
		{
			CoSCContractLeaseDetail oSCContractLeaseDetail = null;
			string sCommand = string.Empty;
			Results oResults = null;

			_lLeaseID = lLeaseID;
			_lEquipmentID = lEquipmentID;

			sCommand = "SELECT ld.ContractLeaseDetailID, ld.LeaseEquipmentNumber, ld.FinancedAmount, ld.PaymentAmount, " +
"ld.EquipmentID, i.ItemID, ld.LocationID, ld.SCContractDetailInstance,\r\n" +
"e.EquipmentNumber, e.SerialNumber, i.Item [ItemNumber], i.Description [ItemDesc], ma.Make, m.Model, \r\n" +
"ISNULL(loc.CustomerName, cust.CustomerName) [LocationName], ISNULL(e.Address, loc.Address) [Address], ISNULL(e.City, loc.City) [City], ISNULL(e.State, loc.State) [State], ISNULL(e.Zip, loc.Zip) [Zip]\r\n" +
"FROM SCContractLeaseDetails ld \r\n" +
"LEFT JOIN SCEquipments e ON e.EquipmentID = ld.EquipmentID \r\n" +
"INNER JOIN ICItems i ON i.ItemID = CASE WHEN ld.EquipmentID IS NULL THEN ld.ItemID ELSE e.ItemID END\r\n" +
"LEFT JOIN ICModels m ON m.ModelID = i.ModelID \r\n" +
"LEFT JOIN ICMakes ma ON ma.MakeID = m.MakeID \r\n" +
"INNER JOIN ARCustomers cust ON cust.CustomerID = CASE WHEN ld.EquipmentID IS NULL THEN ld.LocationID ELSE e.CustomerID END \r\n" +
"LEFT JOIN ARCustomers loc ON loc.CustomerID = CASE WHEN ld.EquipmentID IS NULL THEN ld.LocationID ELSE e.LocationID END\r\n" +
"WHERE ld.ContractLeaseID = " + lLeaseID.ToString();
			// With an equipment filter, rows are limited to that equipment and sorted by instance,
			// highest first. The filter is on e.EquipmentID, so item-only lines are excluded.
			// Load(lLeaseID) passes 0, which keeps all lines and adds no ORDER BY.
			if (_lEquipmentID > 0)
			{
				sCommand += " AND e.EquipmentID = " + _lEquipmentID.ToString();
				sCommand += " ORDER BY ld.SCContractDetailInstance DESC ";
			}


			// The do-while reads a row before it calls HasMoreRecords, so a true result from
			// GetResults is taken to mean at least one row is current.
			if (Connection.GetResults(sCommand, out oResults))
			{
				do
				{
					oSCContractLeaseDetail = new CoSCContractLeaseDetail();
					// Setting the stored ID makes a later Save update these rows instead of
					// inserting them.
					oSCContractLeaseDetail.SetLeaseDetailID(oResults.FieldValueInt("ContractLeaseDetailID"));
					oSCContractLeaseDetail.EquipmentID = oResults.NZFieldValueInt("EquipmentID");
					oSCContractLeaseDetail.EquipmentNumber = oResults.NZFieldValueString("EquipmentNumber");
					oSCContractLeaseDetail.LocationID = oResults.NZFieldValueInt("LocationID");
					oSCContractLeaseDetail.SCContractDetailInstance = oResults.NZFieldValueDouble("SCContractDetailInstance");
					oSCContractLeaseDetail.SerialNumber = oResults.NZFieldValueString("SerialNumber");
					oSCContractLeaseDetail.ItemID = oResults.FieldValueInt("ItemID");
					oSCContractLeaseDetail.ItemNumber = oResults.FieldValueString("ItemNumber");
					oSCContractLeaseDetail.ItemDesc = oResults.FieldValueString("ItemDesc");
					oSCContractLeaseDetail.Make = oResults.NZFieldValueString("Make");
					oSCContractLeaseDetail.Model = oResults.NZFieldValueString("Model");
					oSCContractLeaseDetail.LocationName = oResults.FieldValueString("LocationName");
					oSCContractLeaseDetail.Address = oResults.FieldValueString("Address");
					oSCContractLeaseDetail.City = oResults.FieldValueString("City");
					oSCContractLeaseDetail.State = oResults.FieldValueString("State");
					oSCContractLeaseDetail.Zip = oResults.FieldValueString("Zip");
					oSCContractLeaseDetail.LeaseEquipmentNumber = oResults.NZFieldValueString("LeaseEquipmentNumber");
					oSCContractLeaseDetail.FinancedAmount = oResults.NZFieldValueCurrency("FinancedAmount");
					oSCContractLeaseDetail.PaymentAmount = oResults.NZFieldValueCurrency("PaymentAmount");

					// The collection is not cleared first, so calling Load twice appends a second
					// copy of the lines.
					_col.Add(oSCContractLeaseDetail);
					oResults.MoveNext();

				} while (oResults.HasMoreRecords());
			}
			Connection.CloseResults(oResults);
			oSCContractLeaseDetail = null;
		}

		public void Load(int lLeaseID)
		{
			Load(lLeaseID, 0);
		}

		public int Count => _col.Count;

		public CoSCContractLeaseDetail this[int i] => _col[i];

		public void ChangeKey(string sOldKey, string sNewKey)
		{
			_col.ChangeKey(sOldKey, sNewKey);
		}

		/// <summary>
		/// A detail without an ID is matched against the lease's existing rows by equipment and
		/// instance, or by item, location and instance when no equipment is linked. A matching
		/// row's ID is adopted so that Save updates that row. The method returns the new count.
		/// </summary>
		public int Add(CoSCContractLeaseDetail Detail, string sKey)
		{
			if (Detail.GetLeaseDetailID() == 0)
			{
				if (Detail.EquipmentID != IDNull)
					Detail.SetLeaseDetailID(Connection.GetSingleDBValueNZInt("ContractLeaseDetailID", "SCContractLeaseDetails", "EquipmentID = " + Detail.EquipmentID.ToString() +" AND ContractLeaseID = "+ _lLeaseID.ToString()+ " AND SCContractDetailInstance = "+Detail.SCContractDetailInstance.ToString()));
				else
					Detail.SetLeaseDetailID(Connection.GetSingleDBValueNZInt("ContractLeaseDetailID", "SCContractLeaseDetails", "ItemID = " + Detail.ItemID.ToString() + " AND LocationID = " + Detail.LocationID.ToString() + " AND ContractLeaseID = " + _lLeaseID.ToString() + " AND SCContractDetailInstance = " + Detail.SCContractDetailInstance.ToString()));

			}

			_col.Add(Detail, sKey);

			return _col.Count;
		}

		/// <summary>
		/// Same matching rule as the keyed Add. The detail is added without a key.
		/// </summary>
		public int Add(CoSCContractLeaseDetail Detail)
		{
			if (Detail.GetLeaseDetailID() == 0)
			{
				if (Detail.EquipmentID != IDNull)
					Detail.SetLeaseDetailID(Connection.GetSingleDBValueNZInt("ContractLeaseDetailID", "SCContractLeaseDetails", "EquipmentID = " + Detail.EquipmentID.ToString() + " AND ContractLeaseID = " + _lLeaseID.ToString() + " AND SCContractDetailInstance = " + Detail.SCContractDetailInstance.ToString()));
				else
					Detail.SetLeaseDetailID(Connection.GetSingleDBValueNZInt("ContractLeaseDetailID", "SCContractLeaseDetails", "ItemID = " + Detail.ItemID.ToString() + " AND LocationID = " + Detail.LocationID.ToString() + " AND ContractLeaseID = " + _lLeaseID.ToString() + " AND SCContractDetailInstance = " + Detail.SCContractDetailInstance.ToString()));

			}

			_col.Add(Detail);

			return _col.Count;
		}

		public void Save(int lLeaseID, bool bUpdate)
		{
			StringBuilder EquipmentIDs = new StringBuilder();
			Command cmd = null;
			for (int i = 0; i < _col.Count; i++)
			{
				// Flagged lines are skipped here, so their equipment IDs are left out of the list
				// passed to the procedure.
				if (!this[i].Deleted)
				{
					// Equipment IDs 5 and 9 build "5,9,". The trailing comma is then trimmed to
					// give "5,9".
					EquipmentIDs.Append(this[i].EquipmentID.ToString() + ",");
					this[i].Save(lLeaseID);
				}
			}

			// When Load was narrowed to one piece of equipment, only the row saves run. Posting
			// and the deletion of flagged lines are skipped.
			if (_lEquipmentID == 0)
			{
				if (EquipmentIDs.Length > 0)
					EquipmentIDs.Remove(EquipmentIDs.Length - 1, 1);

				cmd = new Command();
				cmd.SetProcedure("SC_PostLease");
				cmd.AddID("@vi_LeaseID", lLeaseID);
				cmd.AddAnsiString("@vs_ExistingEquipmentIDs", EquipmentIDs.ToString(), 8000);
				cmd.AddBool("@vb_Update", bUpdate);
				Connection.ExecuteCommand(cmd);
				cmd = null;

				// Flagged lines are deleted only after the posting procedure has run.
				for (int i = 0; i < _col.Count; i++)
				{
					if (this[i].Deleted)
						this[i].Delete();
				}
			}

		}

		public void Remove(int vIndex)
		{
			Remove(vIndex, false);
		}

		/// <summary>
		/// A line whose ID equals IDNull, or any line when forRenewal is true, is dropped from
		/// memory at once. Any other line is only flagged, so the next full Save deletes its row.
		/// </summary>
		public void Remove(int vIndex, bool forRenewal)
		{
			if (_col[vIndex].GetLeaseDetailID() == IDNull || forRenewal)
				_col.Remove(vIndex);
			else
				_col[vIndex].Deleted = true;
		}

		public void Clear()
		{
			_col.Clear();
		}

		public CoSCContractLeaseDetail Create()
		{
			return new CoSCContractLeaseDetail();
		}

		/// <summary>
		/// Adds onto the values the caller passes in rather than resetting them. Lines flagged
		/// Deleted are included in the totals.
		/// </summary>
		public void SumFinancedAndPaymentAmounts(ref currency cFinancedAmount, ref currency cPaymentAmount)
		{
			for (int i = 0; i < Count; i++)
			{
				cFinancedAmount = cFinancedAmount + this[i].FinancedAmount;
				cPaymentAmount = cPaymentAmount + this[i].PaymentAmount;
			}
		}

	}
	#endregion
}
