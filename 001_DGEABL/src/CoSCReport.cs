//==========================================================================================
//
//		DG.EA.BL.CoSCReport
//		Represents a row within the table CoSCReport
//
//==========================================================================================

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace DG.EA.BL {
	//======================================================================================
	//
	//	CoSCReport
	//
	//======================================================================================

	[ProgId("CoSCReport_NET.CoSCReport")]
	public class CoSCReport : DG.Utils.ICoCollectable {
		
		#region Constants & Enumerations

		const string			ME_NAME 										= "CoSCReport";

		//--------------------------------------------------------------------------------------
		#endregion
		
		#region Member Variables
		
		private CoSCQReportLabors							m_oLabors 									= null;
		/// <summary>
		/// Backing fields for the child collections. Each stays null until its Get method first
		/// creates an empty instance or its Set method stores one. After that, the same instance is
		/// returned on every call.
		/// </summary>
		private CoSCQReportMaterials						m_oMaterials 								= null;
		private CoShTaxDetails					m_oTaxDetails 								= null;
		private CoSCContractBaseDistributionDetailList		m_oReportAccrualBases 							= null;
		/// <summary>
		/// Group ID kept in step with m_oMeterReadingGroup. It is 0 when no group is attached.
		/// GetMeterReadingGroup loads a group only when this value is above 0.
		/// </summary>
		private int							m_lMeterReadingGroupID 						= 0;
		private CoMTMeterReadingGroup							m_oMeterReadingGroup 						= null;
		/// <summary>
		/// Unlike the other child objects, the warranties are never created here. GetWarranties
		/// returns null until SetWarranties stores a value.
		/// </summary>
		private CoSCEquipmentWarranties						m_oWarranties 								= null;
		/// <summary>
		/// Code and hold lists are created empty on the first read of their property.
		/// </summary>
		private List<CoSCRepairCode>		m_oRepairCodes 									= null;
		private List<CoSCProblemCode>		m_oProblemCodes 								= null;
		private List<CoSCReportHold>		m_oHolds 										= null;
		#endregion
		
		#region Properties

		/// <summary>
		/// String properties start as empty strings, so a new report never shows null text.
		/// </summary>
		public string ReportNumber { get; set; } = string.Empty;

		public string CallNumber { get; set; } = string.Empty;

		/// <summary>
		/// Date properties start at DG.DB.Utils.Basic.DateNull rather than the DateTime default.
		/// </summary>
		public DateTime TransDate { get; set; } = DG.DB.Utils.Basic.DateNull;

		public string Description { get; set; } = string.Empty;

		public string PONumber { get; set; } = string.Empty;

		public DateTime TermDiscountDate { get; set; } = DG.DB.Utils.Basic.DateNull;

		public DateTime DueDate { get; set; } = DG.DB.Utils.Basic.DateNull;

		public string MailToAttn { get; set; } = string.Empty;

		public string MailToName { get; set; } = string.Empty;

		public string MailToAddress { get; set; } = string.Empty;

		public string MailToCity { get; set; } = string.Empty;

		public string MailToState { get; set; } = string.Empty;

		public string MailToZip { get; set; } = string.Empty;

		public string MailToCountry { get; set; } = string.Empty;

		public string ShipToAttn { get; set; } = string.Empty;

		public string ShipToName { get; set; } = string.Empty;

		public string ShipToAddress { get; set; } = string.Empty;

		public string ShipToCity { get; set; } = string.Empty;

		public string ShipToState { get; set; } = string.Empty;

		public string ShipToZip { get; set; } = string.Empty;

		public string ShipToCountry { get; set; } = string.Empty;

		public string LocationNumber { get; set; } = string.Empty;

		public string LocationName { get; set; } = string.Empty;

		public string LocationAddress { get; set; } = string.Empty;

		public string LocationCity { get; set; } = string.Empty;

		public string LocationState { get; set; } = string.Empty;

		public string LocationZip { get; set; } = string.Empty;

		public string LocationCountry { get; set; } = string.Empty;

		public string LocationContact { get; set; } = string.Empty;

		public string LocationPhone { get; set; } = string.Empty;

		public string LocationFax { get; set; } = string.Empty;

		public string LocationNotes { get; set; } = string.Empty;

		public DateTime MeterDate { get; set; } = DG.DB.Utils.Basic.DateNull;

		public string IncompleteDescription { get; set; } = string.Empty;

		public DateTime OpenDate { get; set; } = DG.DB.Utils.Basic.DateNull;

		public DateTime CloseDate { get; set; } = DG.DB.Utils.Basic.DateNull;

		/// <summary>
		/// Amount properties start at zero cast to DG.DB.currency.
		/// </summary>
		public DG.DB.currency TravelBase { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency TravelRate { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency MileageRate { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency TravelCostPerHour { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency TravelCostPerMile { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency TravelAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency MileageAmount { get; set; } = (DG.DB.currency)0;

		public string MiscDescription { get; set; } = string.Empty;

		public DG.DB.currency EarnedAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency MaterialEarnedAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency LaborEarnedAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency TravelEarnedAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency MileageEarnedAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency MiscEarnedAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency MiscAmount { get; set; } = (DG.DB.currency)0;

		/// <summary>
		/// MiscTaxFlagID and TravelTaxFlagID start at 1. MiscTaxFlag and TravelTaxFlag further down
		/// have no initializer and start at 0.
		/// </summary>
		public int MiscTaxFlagID { get; set; } = 1;

		public string Remarks { get; set; } = string.Empty;

		/// <summary>
		/// TaxExemptCodeID starts at DG.DB.Utils.Basic.IDNull. The int ID properties below have no
		/// initializer and start at 0.
		/// </summary>
		public int TaxExemptCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;

		public int TravelTaxFlagID { get; set; } = 1;

		public DG.DB.currency TravelCost { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency MileageCost { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency LaborCost { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency LaborAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency MaterialAmount { get; set; } = (DG.DB.currency)0;

		public DG.DB.currency TaxAmount { get; set; } = (DG.DB.currency)0;

		public string EquipSerialNumber { get; set; } = string.Empty;

		public string EquipDescription { get; set; } = string.Empty;

		public int EquipmentID { get; set; }

		public int ItemID { get; set; }

		public int CustomerID { get; set; }

		public int BillToID { get; set; }

		public int ContractID { get; set; }

		public bool BSABillForServices { get; set; }

		public double BSALaborDisc { get; set; }

		public double BSAMaterialsDisc { get; set; }

		public int BillCodeID { get; set; }

		public int CallID { get; set; }

		public int DatePeriod { get; set; }

		public int TermID { get; set; }

		public double TermDiscountRate { get; set; }

		public int SalesRepID { get; set; }

		public int LocationID { get; set; }

		public int MeterActual { get; set; }

		public int MeterDisplay { get; set; }

		public bool MeterOverride { get; set; }

		public int CopyCredits { get; set; }

		public int IncompleteCodeID { get; set; }

		/// <summary>
		/// The getter never returns null. A null backing field, including one stored through the
		/// setter, is replaced by a new empty list on the next read. The setter keeps the caller's
		/// list object itself, so later changes to that list show here.
		/// </summary>
		public List<CoSCProblemCode> ProblemCodes
		{
			get
			{
				if( m_oProblemCodes == null )
				{
					m_oProblemCodes = new List<CoSCProblemCode>();
				}
				return m_oProblemCodes;
			}
			set
			{
				m_oProblemCodes = value;
			}
		}

		/// <summary>
		/// Same lazy pattern as ProblemCodes: a null field becomes a new empty list on read.
		/// </summary>
		public List<CoSCRepairCode> RepairCodes
		{
			get
			{
				if( m_oRepairCodes == null )
				{
					m_oRepairCodes = new List<CoSCRepairCode>();
				}
				return m_oRepairCodes;
			}
			set
			{
				m_oRepairCodes = value;
			}
		}

		/// <summary>
		/// Same lazy pattern as ProblemCodes: a null field becomes a new empty list on read.
		/// </summary>
		public List<CoSCReportHold> Holds
		{
			get
			{
				if( m_oHolds == null )
				{
					m_oHolds = new List<CoSCReportHold>();
				}
				return m_oHolds;
			}
			set
			{
				m_oHolds = value;
			}
		}

		public double ResponseHours { get; set; }

		public double RepairHours { get; set; }

		public double DownHours { get; set; }

		public double NetResolutionHours { get; set; }

		public int TravelGLID { get; set; }

		public int TravelDeptID { get; set; }

		public int MileageGLID { get; set; }

		public int MileageDeptID { get; set; }

		public bool UseBurdenRate { get; set; }

		public int TravelCostGLID { get; set; }

		public int TravelCostDeptID { get; set; }

		public int TravelCostAppliedGLID { get; set; }

		public int TravelCostAppliedDeptID { get; set; }

		public double TravelHours { get; set; }

		public int MileageCostGLID { get; set; }

		public int MileageCostDeptID { get; set; }

		public int MileageCostAppliedGLID { get; set; }

		public int MileageCostAppliedDeptID { get; set; }

		public double BillableMileage { get; set; }

		public int MiscGLID { get; set; }

		public int MiscDeptID { get; set; }

		public int MiscTaxFlag { get; set; }

		public int TaxCodeID { get; set; }

		public double Mileage { get; set; }

		public int TravelTaxFlag { get; set; }

		public int GLID { get; set; }

		public bool PreventativeMaintenance { get; set; }

		public int JobID { get; set; }

		public int DelayCodeID { get; set; }

		public int EquipModelID { get; set; }

		public bool UseStandardAdjustment { get; set; }

		public int CallTerritoryID { get; set; }

		public int DivisionID { get; set; }

		public int BalanceSheetGroupID { get; set; }

		public CoSCQReport QReport { get; set; }


		//--------------------------------------------------------------------------------------
		#endregion

		#region Methods

		public CoSCEquipmentWarranties GetWarranties()
		{
			// Returns whatever SetWarranties stored, which may be null.
			return m_oWarranties;
		}
		
		public void SetWarranties( CoSCEquipmentWarranties oValue )
		{
			m_oWarranties = oValue;
		}
		
		/// <summary>
		/// Returns null when no group object is cached and the stored ID is 0 or less. For example,
		/// after SetMeterReadingGroup(null) the ID is 0 and nothing is loaded.
		/// </summary>
		public CoMTMeterReadingGroup GetMeterReadingGroup() 
		{
			if (m_oMeterReadingGroup == null && m_lMeterReadingGroupID > 0 ) 
			{
				// Create the reading group on the first call only, when nothing is cached and an
				// ID has been recorded. Later calls return the cached instance without loading
				// again.
				m_oMeterReadingGroup = new CoMTMeterReadingGroup( );
				m_oMeterReadingGroup.Load( m_lMeterReadingGroupID );
			}
			return m_oMeterReadingGroup;
		}

		public void SetMeterReadingGroup( CoMTMeterReadingGroup newval )
		{
			 // Stores the group and updates the ID to match. A non-null group supplies its ID. A
			 // null group resets the ID to 0, so a later GetMeterReadingGroup returns null instead
			 // of reloading.
			 m_oMeterReadingGroup = newval;
			 if (m_oMeterReadingGroup != null)
			 {
				  m_lMeterReadingGroupID = m_oMeterReadingGroup.ID;
			 }
			else
			{
				m_lMeterReadingGroupID = 0;
			}
		}

		
		/// <summary>
		/// Returns a new, empty labor line. Nothing here adds it to the collection returned by
		/// GetLabors.
		/// </summary>
		public CoSCReportLabor CreateReportLabor( )
		{
			return new CoSCReportLabor(  );
		}

		/// <summary>
		/// Returns a new, empty material line. Nothing here adds it to the collection returned by
		/// GetMaterials.
		/// </summary>
		public CoSCReportMaterial CreateReportMaterial( )
		{
			return new CoSCReportMaterial(  );
		}

		public void PopulateCodeBases( int lContractID ) 
		{
			DG.DB.Results oRes = null;
			CoSCContractBaseDistributionDetail oRAB;
				
			// The list is cleared before the query, so repeated calls replace its contents instead
			// of appending. If the query fails or returns no rows, the list is left empty.
			GetReportAccrualBases().Clear();
			// Returns the base distribution code details of the given contract, but only when that
			// contract has BSABillForServices = 1. The accrual GL falls back to the billing GL
			// unless the contract's Accrual flag is 1 and the accrual column is not null. For
			// example, Accrual 0 with BillingGLID 400 and AccrualGLID 500 gives 400. Accrual 1
			// gives 500. Accrual 1 with a null AccrualGLID gives 400. AccrualDiscGLID follows the
			// same rule.
			string strSQL = 
				"SELECT b.Description,b.BillingGLID,b.BillingDeptID,  CASE WHEN c.Accrual = 1 AND b.AccrualGLID IS NOT NULL THEN b.AccrualGLID ELSE b.BillingGLID END [AccrualGLID], b.AccrualDeptID,b.BillingDiscGLID,CASE WHEN c.Accrual = 1 AND b.AccrualDiscGLID IS NOT NULL THEN b.AccrualDiscGLID ELSE b.BillingDiscGLID END [AccrualDiscGLID],\tb.Distribution, b.TaxFlagID, b.TaxFlag, c.BranchID, c.DivisionID " + 
				" FROM SCContracts c " + 
				"   INNER JOIN SCContractBaseDistCodeDetails b ON b.BaseDistributionCodeID = c.BaseDistributionCodeID " +
				" WHERE c.BSABillForServices = 1 " + 
				" AND c.ContractID = " + lContractID.ToString( );
				
			// Each returned row becomes one CoSCContractBaseDistributionDetail. The rows are added
			// in the order the reader returns them.
			if (DG.DB.Connection.GetResults(strSQL, out oRes))
			{
				while (oRes.HasMoreRecords())
				{
					oRAB = new CoSCContractBaseDistributionDetail();
					oRAB.Description = oRes.FieldValueString("Description");
					oRAB.DistributionGLID = oRes.FieldValueInt("BillingGLID");
					oRAB.DistributionDeptID = oRes.NZFieldValueInt("BillingDeptID");
					oRAB.AccrualGLID = oRes.FieldValueInt("AccrualGLID");
					oRAB.AccrualDeptID = oRes.NZFieldValueInt("AccrualDeptID");
					oRAB.BillingDiscGLID = oRes.NZFieldValueInt("BillingDiscGLID");
					oRAB.AccrualDiscGLID = oRes.NZFieldValueInt("AccrualDiscGLID");
					oRAB.Distribution = oRes.FieldValueDouble("Distribution");
					oRAB.TaxFlagID = oRes.FieldValueInt("TaxFlagID");
					oRAB.TaxFlag = oRes.FieldValueInt("TaxFlag");
					oRAB.BranchID = oRes.FieldValueInt("BranchID");
					oRAB.DivisionID = oRes.FieldValueInt("DivisionID");
					// The balance sheet group is resolved from the contract's branch and division,
					// which were just copied onto the row.
					oRAB.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(
						oRAB.BranchID,
						oRAB.DivisionID,
						"SCReportAccrualBases" );
					
					// Added through GetReportAccrualBases, so the list exists even on a freshly
					// created report.
					GetReportAccrualBases().Add(oRAB);
					oRAB = null;

					// Advancing the reader is what lets HasMoreRecords end the loop.
					oRes.MoveNext( );
				}
			}
			// Runs on both paths, whether or not GetResults succeeded.
			DG.DB.Connection.CloseResults(oRes);
		}

		/// <summary>
		/// Creates an empty list on first use. PopulateCodeBases relies on this before clearing and
		/// filling it.
		/// </summary>
		public CoSCContractBaseDistributionDetailList GetReportAccrualBases()
		{
			if(m_oReportAccrualBases == null)
			{
				m_oReportAccrualBases = new CoSCContractBaseDistributionDetailList();
			}
			return m_oReportAccrualBases; 
		}
 
		/// <summary>
		/// Replaces the list outright. Passing null makes the next GetReportAccrualBases call
		/// create a new empty list.
		/// </summary>
		public void SetReportAccrualBases(CoSCContractBaseDistributionDetailList oRAB)
		{
			m_oReportAccrualBases = oRAB; 
		}

		/// <summary>
		/// Tax details are created empty on first use and then reused by later calls.
		/// </summary>
		public CoShTaxDetails GetTaxDetails()
		{
			if(m_oTaxDetails == null)
			{
				m_oTaxDetails = new CoShTaxDetails();
			}
			return m_oTaxDetails; 
		}
 
		/// <summary>
		/// Replaces the stored tax details. Passing null makes the next GetTaxDetails call create a
		/// new empty instance.
		/// </summary>
		public void SetTaxDetails(CoShTaxDetails oTx)
		{
			m_oTaxDetails = oTx; 
		}

		/// <summary>
		/// Materials collection is created empty on first use. SetMaterials can replace it, and
		/// storing null leads to a fresh empty one on the next get.
		/// </summary>
		public CoSCQReportMaterials GetMaterials()
		{
			if(m_oMaterials == null)
			{
				m_oMaterials = new CoSCQReportMaterials ();
			}
			return m_oMaterials;
		}

		public void SetMaterials(CoSCQReportMaterials oMT)
		{
			m_oMaterials = oMT;
		}

		/// <summary>
		/// Labors collection is created empty on first use. SetLabors can replace it, and storing
		/// null leads to a fresh empty one on the next get.
		/// </summary>
		public CoSCQReportLabors GetLabors()
		{
			if(m_oLabors == null)
			{
				m_oLabors = new CoSCQReportLabors();
			}
			return m_oLabors;
		}

		public void SetLabors(CoSCQReportLabors oLB)
		{
			m_oLabors = oLB;
		}
		
		#endregion 

		/// <summary>
		/// The query filters on this.EquipmentID, so EquipmentID must be set before calling. The
		/// ID, number and name come from the arguments. The address, contact, notes and territory
		/// come from the equipment row.
		/// </summary>
		public void SetEquipmentLocationInfo( int lLocationID, string strLocationName, string strLocationNumber )
		{
			DG.DB.Results oRes = null;
			string strSQL;
			
			strSQL = "SELECT e.LocationID, e.Address, e.City, e.State, e.Zip, e.Country, e.Contact, e.ContactPhone, e.ContactFax, e.Location, e.TerritoryID" + 
				" FROM SCEquipments e" + 
				" WHERE e.EquipmentID = " + ( this.EquipmentID ).ToString( );
				
			// If the query fails, no property changes, including the three passed-in values. Only
			// the row the reader is on is read.
			if(DG.DB.Connection.GetResults(strSQL, out oRes)) 
			{
				this.LocationID = lLocationID;
				this.LocationNumber = strLocationNumber;
				this.LocationName = strLocationName;
				this.LocationAddress = oRes.FieldValueString("Address");
				this.LocationCity = oRes.FieldValueString("City");
				this.LocationState = oRes.FieldValueString("State");
				this.LocationZip = oRes.FieldValueString("Zip");
				this.LocationCountry = oRes.FieldValueString("Country");
				this.LocationContact = oRes.FieldValueString("Contact");
				this.LocationPhone = oRes.FieldValueString("ContactPhone");
				this.LocationFax = oRes.FieldValueString("ContactFax");
				// LocationNotes is read from the equipment's Location column through
				// NZFieldValueString, unlike the other text fields.
				this.LocationNotes = oRes.NZFieldValueString("Location");
				// The equipment's territory becomes the call territory.
				this.CallTerritoryID = oRes.FieldValueInt("TerritoryID");
			}
			DG.DB.Connection.CloseResults(oRes);
		}

		~CoSCReport()
		{
			// On finalization the group reference is dropped and the stored group ID is reset to
			// 0.
			SetMeterReadingGroup(null);
		}
	}
}
