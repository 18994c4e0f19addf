/*
 * Defines one detail line of a base distribution code and a collection that holds those lines.
 * CoSCContractBaseDists wraps a CoCollection that is created on first use, and exposes count,
 * indexer, add, remove and clear. CoSCContractBaseDist extends CoSCContractGLDistParent with a
 * detail type, accrual and billing-discount GL accounts, departments and their display names. It
 * also caches one GL account protection object per GL column of SCContractCodeBases. The detail
 * type decides which group a line falls into when the code's lines are checked for sums and shared
 * accrual accounts.
 */
namespace DG.EA.BL
{
	using System;

    using System.Runtime.InteropServices;

	using DG.DB;
	using DG.DB.Utils;
	using static DG.DB.Utils.Core;
	using DG.Environment;
	using DG.Exceptions;
	using DG.Utils;
	using DG.Resources;

	/// <summary>
	/// ProgId sets the COM programmatic identifier under which this collection class can be
	/// created.
	/// </summary>
	[ProgId("CoSCContractCodeBases_NET.CoSCContractCodeBases")]
	public class CoSCContractBaseDists
	{
		/// <summary>
		/// Stays null until _col is first read, so a fresh instance allocates nothing until it is
		/// used.
		/// </summary>
		CoCollection<CoSCContractBaseDist> _m_col = null;

		/// <summary>
		/// Creates an empty collection on first read, so Count on a new instance returns 0 instead
		/// of failing on null.
		/// </summary>
		CoCollection<CoSCContractBaseDist> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSCContractBaseDist>();
				}
				return _m_col;
			}
			set { _m_col = value; }
		}
		public int Count { get { return _col.Count; } }
		public CoSCContractBaseDist this[int i] { get { return _col[i]; } }
		/// <summary>
		/// Returns the count after adding, so the first Add on an empty collection returns 1.
		/// </summary>
		public int Add(CoSCContractBaseDist detail)
		{
			_col.Add(detail);
			return _col.Count;
		}
		/// <summary>
		/// Removal by key or by index is passed straight to CoCollection, which decides how keys
		/// map to items.
		/// </summary>
		public void Remove(string k)
		{
			_col.Remove(k);
		}

		public void Remove(int i)
		{
			_col.Remove(i);
		}

		public void Clear()
		{
			_col.Clear();
		}
	}

	/// <summary>
	/// Note:
	/// SCContractCodeBases
	/// SCContractCodeBase
	/// were changed will be changed to the following. But since it was being used on the billing side they are not being changed at this time
	/// SCBaseDists
	/// CoSCContractBaseDists
	/// CoSCContractBaseDist
	/// </summary>
	[ProgId("CoSCContractCodeBase_NET.CoSCContractCodeBase")]
	public class CoSCContractBaseDist : CoSCContractGLDistParent, ICoCollectable
	{
		private const string ME_NAME = "CoSCContractBaseDist";

        /// <summary>
        /// The integer values are what the detail table stores in BaseDistCodeDetailTypeID and what
        /// Load casts back, so renumbering a member would change the meaning of stored rows.
        /// </summary>
        public enum enumDistCodeDetailType
        {
            enBase = 1,
            enLease = 2,
            enInterestPrincipal = 3,
            enPrincipal = 4,
            enInterest = 5,
            enLeasePostTerm = 6, // Buyout
            enOverage = 7,
        }
        /// <summary>
        /// A new line counts as a base-type line until its type is set.
        /// </summary>
        private enumDistCodeDetailType _iBaseDistCodeDetailTypeID = enumDistCodeDetailType.enBase;
        public enumDistCodeDetailType BaseDistCodeDetailTypeID
        {
            get { return _iBaseDistCodeDetailTypeID; }
            set { _iBaseDistCodeDetailTypeID = value; }
        }

		/// <summary>
		/// Maps a detail type to the display name that validation messages insert. Most names come
		/// from the string resources under this class's ME_NAME key.
		/// </summary>
		public static string GetTextForDistCodeDetailType(enumDistCodeDetailType eType)
		{
			switch (eType)
			{
				case enumDistCodeDetailType.enBase:
					return DG.Resources.Strings.StringGet(ME_NAME, "Base");
				case enumDistCodeDetailType.enLease:
					return DG.Resources.Strings.StringGet(ME_NAME, "Lease");
                case enumDistCodeDetailType.enInterestPrincipal:
                    // This type returns a fixed literal rather than a resource lookup.
                    return "Interest/Principal";
                case enumDistCodeDetailType.enPrincipal:
                    return DG.Resources.Strings.StringGet(ME_NAME, "Principal");
                case enumDistCodeDetailType.enInterest:
                    return DG.Resources.Strings.StringGet(ME_NAME, "Interest");
                case enumDistCodeDetailType.enLeasePostTerm:
                    return DG.Resources.Strings.StringGet(ME_NAME, "LeasePostTerm");
				// enOverage and any value outside the enum fall here, so a message about such a
				// type carries an empty name.
				default:
					return "";
			}
		}

		#region Members
		public Int32 ContractID;
		public currency Amount	= 0;	// Only used in ListView
		public currency DiscAmount = 0;	// Only used in ListView

		public string BaseDistributionCodeType = string.Empty;	// old note...not needed...but I can't change a UI at this time.
		public string BillingDiscAcctNumber = string.Empty;
		public string BillingDiscAcctName = string.Empty;
		public Int32 BillingDiscGLID;
		public string AccrualAcctNumber = string.Empty;
		public string AccrualAcctName = string.Empty;
		public Int32 AccrualGLID;
		public string AccrualDeptNumber = string.Empty;
		public string AccrualDeptName = string.Empty;
		public Int32 AccrualDeptID;
		public string AccrualDiscAcctNumber = string.Empty;
		public string AccrualDiscAcctName = string.Empty;
		public Int32 AccrualDiscGLID;

		/// <summary>
		/// One cached protection object per GL column; each stays null until its property is first
		/// read.
		/// </summary>
		private CoGLAcctProtection _objAcctProtection_BillingGLID = null;
		private CoGLAcctProtection _objAcctProtection_AccrualGLID = null;
		private CoGLAcctProtection _objAcctProtection_AccrualDiscGLID = null;
		private CoGLAcctProtection _objAcctProtection_BillingDiscGLID = null; 

		#endregion
		
		#region Methods
		/// <summary>
		/// Overrides the parent's distribution-account protection with the one loaded for the
		/// BillingGLID column of SCContractCodeBases. Load runs on the first read only; later reads
		/// return the same object.
		/// </summary>
		public override CoGLAcctProtection AcctProtection_DistributionGLID
		{
			get
			{
				if (_objAcctProtection_BillingGLID == null)
				{
					_objAcctProtection_BillingGLID = new CoGLAcctProtection();
					_objAcctProtection_BillingGLID.Load("SCContractCodeBases", "BillingGLID");
				}
				return _objAcctProtection_BillingGLID;
			}
		}
		/// <summary>
		/// Same create-and-load-once pattern, for the AccrualGLID column.
		/// </summary>
		public CoGLAcctProtection AcctProtection_AccrualGLID
		{
			get
			{
				if (_objAcctProtection_AccrualGLID == null)
				{
					_objAcctProtection_AccrualGLID = new CoGLAcctProtection();
					_objAcctProtection_AccrualGLID.Load("SCContractCodeBases", "AccrualGLID");
				}
				return _objAcctProtection_AccrualGLID;
			}
		}
		/// <summary>
		/// Same pattern, for the AccrualDiscGLID column.
		/// </summary>
		public CoGLAcctProtection AcctProtection_AccrualDiscGLID
		{
			get
			{
				if (_objAcctProtection_AccrualDiscGLID == null)
				{
					_objAcctProtection_AccrualDiscGLID = new CoGLAcctProtection();
					_objAcctProtection_AccrualDiscGLID.Load("SCContractCodeBases", "AccrualDiscGLID");
				}
				return _objAcctProtection_AccrualDiscGLID;
			}
		}
		/// <summary>
		/// Same pattern, for the BillingDiscGLID column.
		/// </summary>
		public CoGLAcctProtection AcctProtection_BillingDiscGLID
		{
			get
			{
				if (_objAcctProtection_BillingDiscGLID == null)
				{
					_objAcctProtection_BillingDiscGLID = new CoGLAcctProtection();
					_objAcctProtection_BillingDiscGLID.Load("SCContractCodeBases", "BillingDiscGLID");
				}
				return _objAcctProtection_BillingDiscGLID;
			}
		}
		#endregion
	}
}
