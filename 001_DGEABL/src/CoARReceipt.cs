namespace DG.EA.BL
{
	/// ;This class wraps ARReceipt and of type Receipt and AdjustmentReceipt
	[System.Runtime.InteropServices.ProgId("CoARReceipt_NET.CoARReceipt")]
	public class CoARReceipt : DG.Utils.ICoCollectable
	{
		private const string ME_NAME = "CoARReceipts";
		
		public string ReceiptNumber {get; set;} = string.Empty;
		
		public string ReceiptType {get; set;} = string.Empty;
		
		public string ReceiptSubType {get; set;} = string.Empty;
		
		public int CustomerID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public System.DateTime TransDate {get; set;} = DG.DB.Utils.Basic.DateNull;
		
		public int DatePeriod {get; set;}
		public int Period {get; set;}
		
		public string Method {get; set;} = string.Empty;
		
		public string Description {get; set;} = string.Empty;
		
		/// <summary>Contains the entered Check Number. This is generally only entered in the UI, 
		/// except if it is a custom process that needs to set this value.If the Method field is ChargeCard or CheckChargeCard, this field will remain blank.
		/// This is never populated on an ARReceipt record and is thus marked with the Property Get;</summary>
		private string _sCheckNumber = string.Empty;
		public string CheckNumber
		{
			get
			{
				return _sCheckNumber;
			}
			set
			{
				_sCheckNumber = value;
			}
		}
		
		
		public System.DateTime CheckDate {get; set;} = DG.DB.Utils.Basic.DateNull;
		
		public string ChargeAccountInfo {get; set;} = string.Empty;
		
		public string CardNumber {get; set;} = string.Empty;
		
		public System.DateTime CardExpDate {get; set;} = DG.DB.Utils.Basic.DateNull;
		
		public string EFTReference {get; set;} = string.Empty;
		
		public int GLID {get; set;} = DG.DB.Utils.Basic.IDNull;
		public DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_GLID
		{
			get
			{
				if (_objAcctProtection_GLID == null)
				{
					_objAcctProtection_GLID = new DG.DB.Utils.Core.CoGLAcctProtection();
					_objAcctProtection_GLID.Load("ARReceipts", "GLID");
				}
				return _objAcctProtection_GLID;
			}
		}
		private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_GLID;
		
		
		public DG.DB.currency Amount {get; set;} = 0;
		
		/// <summary>This field is not populated in the data base, and
		///          servers as a summarization of all receivable application distributions in the "master" unapplied
		///          application.  This can be used to balance the amount desposited in total to the amount(s)
		///          applied to customer invoice(s).</summary>
		public DG.DB.currency Unapplied
		{
			get
			{
				DG.DB.currency functionReturnValue = Amount;
				// Details whose application applies to the master unapplied application are
				// skipped, so only real applications reduce the receipt amount. For example,
				// Amount 100 with applied details of 60 and 30 gives 10.
				for (int i = 0; i <= Details.Count - 1; i++)
				{
					if (! Details[i].ReceivablePayableApplication.IsAApplyToMasterUnappliedApplication)
					{
						// The result is rounded to four places after each subtraction so that
						// floating-point drift does not leave a tiny nonzero unapplied amount.
						functionReturnValue = (DG.DB.currency)System.Math.Round((double)(functionReturnValue - Details[i].Amount), 4);
					}
				}
				
				return functionReturnValue;
			}
		}
		
		/// <summary>See notes for Unapplied Property excepting for Voids, which treat the Apply To Unapplied ARRDAs differently.</summary>
		public DG.DB.currency UnappliedForVoids
		{
			get
			{
				// Since voids are not subject to the +/- change to Unapplied (Anything goes on AIs, but never on any other type of receipt/gl amounts),
				// voids need their own calculation so that at each step the void is MADE, the void always agrees with the AI being voided.
				DG.DB.currency functionReturnValue = Amount;
				// This walks the receivable payable's applications instead of Details, and it adds
				// their amounts rather than subtracting. For an AI receipt, every application is
				// counted, including the master unapplied one.
				for (int i = 0; i <= ReceivablePayable.Applications.Count - 1; i++)
				{
					if (! ReceivablePayable.Applications[i].IsAApplyToMasterUnappliedApplication || ReceiptType == "AI")
					{
						//If AI, in the VOID, ARReceipt_spr handles what is about to occur in a special way.
						functionReturnValue = (DG.DB.currency)System.Math.Round((double)(functionReturnValue + ReceivablePayable.Applications[i].Amount), 4);
					}
				}
				return functionReturnValue;
			}
		}
		
		public int UnappliedGLID {get; set;} = DG.DB.Utils.Basic.IDNull;
		public DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_UnappliedGLID
		{
			get
			{
				if (_objAcctProtection_UnappliedGLID == null)
				{
					_objAcctProtection_UnappliedGLID = new DG.DB.Utils.Core.CoGLAcctProtection();
					_objAcctProtection_UnappliedGLID.Load("ARReceipts", "UnappliedGLID");
				}
				return _objAcctProtection_UnappliedGLID;
			}
		}
		private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_UnappliedGLID;
		
		public int FeeGLID {get; set;} = DG.DB.Utils.Basic.IDNull;
		public DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_FeeGLID
		{
			get
			{
				if (_objAcctProtection_FeeGLID == null)
				{
					_objAcctProtection_FeeGLID = new DG.DB.Utils.Core.CoGLAcctProtection();
					_objAcctProtection_FeeGLID.Load("ARReceipts", "FeeGLID");
				}
				return _objAcctProtection_FeeGLID;
			}
		}
		private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_FeeGLID;
		
		public int FeeDeptID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public DG.DB.currency Fee {get; set;} = 0;
		
		public int AppliedID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public int AppliedReceivablePayableID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public int VoidedByID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public int VoidingID {get; set;} = DG.DB.Utils.Basic.IDNull;
		public int BranchID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public int DivisionID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public int BalanceSheetGroupID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public int CashbookBalanceSheetGroupID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public int ReceivablePayableID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public int TransactionTypeID {get; set;} = DG.DB.Utils.Basic.IDNull;
		
		public string Module {get; set;} = "";
		
		public int NoteFlag
		{
			get
			{
				return _NoteFlag;
			}
			set
			{
				_NoteFlag = value;
			}
		}
		private int _NoteFlag;
		
		public int NoteID
		{
			get
			{
				return _NoteID;
			}
			set
			{
				_NoteID = value;
			}
		}
		private int _NoteID;
		
		/// <summary>This Collection object is primarily for the UI when the entire Receipt object is being populated in-memory.
		/// This collection object will not be persisted to the database.</summary>
		public CoShDepositDetails Details {get; set;} = new CoShDepositDetails();
		
		public CoARReceipt()
		{
		}
		
		/// Creates a deposit detail with the TermDiscountGL populated
		/// <returns>CoShDepositDetail object</returns>
		public CoShDepositDetail CreateDepositDetail(bool blnLoadTermDiscountGLID)
		{
			CoShDepositDetail objItem = new CoShDepositDetail();
			if (blnLoadTermDiscountGLID == true)
			{
				objItem.TermDiscountGLID = DG.DB.Utils.Core.NZGetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.csrlkArApiRootKey, "ARTermDiscountGLID");
				objItem.TermDiscountDeptID = DG.DB.Utils.Core.NZGetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.csrlkArApiRootKey, "ARTermDiscountDeptID");
			}
			return objItem;
		}
		
		/// <summary>This method creates am object of type CoShDepositDetail.
		/// This method will return a CoShDepositDetail object and populate
		/// all the objects properties with default values.
		/// </summary>
		/// <returns>CoShDepositDetail object</returns>
		/// <remarks>
		/// This method only returns an initialized CoShDepositDetail object.
		/// The object is NOT added to the detail collections of the ARPayable object.
		/// </remarks>
		public CoShDepositDetail CreateDepositDetail()
		{
			//Return a default CoShDepositDetail object
			return CreateDepositDetail(false);
		}
		
		/// <summary>Sets the TransactionTypeID from the receipt type and sub type.</summary>
		public void SetTransactionType()
		{
			int iTransactionTypeID = 0;
			// The type and sub type map to fixed transaction type IDs, and "Rev" selects the
			// reversing variant of each pair. A receipt type that matches none of the branches
			// leaves the ID at 0.
			if (ReceiptType == "P")
			{
				if (ReceiptSubType == "Rev")
				{
					iTransactionTypeID = 19;
				}
				else
				{
					iTransactionTypeID = 18;
				}
			}
			if (ReceiptType == "R")
			{
				if (ReceiptSubType == "Rev")
				{
					iTransactionTypeID = 15;
				}
				else
				{
					iTransactionTypeID = 14;
				}
			}
			if (ReceiptType == "AD")
			{
				//Adjustments take their type from the receipt they are applied to
				if (DG.DB.Connection.GetSingleDBValueString("Type", "ARReceipts", "ReceiptID = " + AppliedID.ToString()).Trim() == "P")
				{
					if (ReceiptSubType == "Rev")
					{
						iTransactionTypeID = 21;
					}
					else
					{
						iTransactionTypeID = 20;
					}
				}
				else if (ReceiptSubType == "Rev")
				{
					iTransactionTypeID = 17;
				}
				else
				{
					iTransactionTypeID = 16;
				}
			}
			if (ReceiptType == "AI")
			{
				if (ReceiptSubType == "Rev")
				{
					iTransactionTypeID = 110;
				}
				else
				{
					iTransactionTypeID = 109;
				}
			}
			TransactionTypeID = iTransactionTypeID;
		}
		
		
		/// <summary>See notes for unapplied distribution balancing.
		/// The unapplied distribution in the master A/R revieable payable is a generic group of all remaining monies available for application.
		/// The master unapplied ARRDA will have nulls for Branch and Div and BSG, and therefore will not balance to the other distributions.
		/// Therefor, it must be excluded here in this function. This isn't true for all unapplied ARRDAs in the
		/// details. Those may balance and must be included in the total here.</summary>
		public void PopulateReceivablePayableDistributions()
		{
			// The builder has three paths: non-AI receipts, AI receipts that are not memo-unapply,
			// and memo-unapply AI receipts. After those, fee proration and the unapplied
			// distribution run for all types.
			int iMasterUnappliedApplicationDistIndex = DG.Utils.Consts.INDEX_INVALID;
			int iMasterARReceivableDistIndex = DG.Utils.Consts.INDEX_INVALID;
			DG.DB.currency TermDiscountTotal = (DG.DB.currency) 0;
			DG.DB.currency cAmountTotal = (DG.DB.currency) 0;
			// LargestApplicationIndex is reset here because the fee rounding step later uses it to
			// absorb any remainder.
			ReceivablePayable.LargestApplicationIndex = DG.Utils.Consts.INDEX_INVALID;
			
			int iLastDetail = Details.Count - 1;
			bool bDoZeroAmountUnappliedReceipts = false;
			
			CoARAPReceivablePayable oMasterAppliedToReceivablePayable = null;
			CoARAPReceivablePayableApplicationDist oMasterUnAppliedApplicationDist = null;
			CoARAPReceivablePayableDist oReceivableDist = null;
			
			//Even if ADJUSTMENT is 0 and no apply tos were made, just this unapplied estbalishes that AR debit.
			if (ReceiptType == "AD" || ReceiptType == "AI" && (! ReceivablePayable.IsAMemoUnapplyTransaction))
			{
				//Table ARDistTypes (GL IDs: ALL DEBIT)
				// ADD unapplied receivable payable, bal sheet group and division  then use it for all
				// ARRDAs (which will be one ARRDA for ADJUSTMENT and X ARRDAs for adjustment invoices.)
				//Consider that just this amount will flow to the customer history
				bDoZeroAmountUnappliedReceipts = true;
				// The last detail must hold the master unapplied application. If Details is empty,
				// this indexing throws.
				oMasterAppliedToReceivablePayable = Details[iLastDetail].ReceivablePayableApplication.ApplyToReceivablePayable;
				//There is just one application and distribution in a master applied ARRDA because it is an unapplied receivable payable, one amount only can only exist.
				int i_MasterUnappliedApplicationDistIndex = Details[iLastDetail].ReceivablePayableApplication.Distributions.Count - 1;
				if (i_MasterUnappliedApplicationDistIndex != DG.Utils.Consts.INDEX_INVALID)
				{
					oMasterUnAppliedApplicationDist = Details[iLastDetail].ReceivablePayableApplication.Distributions[i_MasterUnappliedApplicationDistIndex];
					if (oMasterUnAppliedApplicationDist.GLTypeID == 2)
					{
						oReceivableDist = new CoARAPReceivablePayableDist();
						oReceivableDist.BalanceSheetGroupID = oMasterUnAppliedApplicationDist.BalanceSheetGroupID;
						oReceivableDist.BalanceSheetGroupNumber = oMasterUnAppliedApplicationDist.BalanceSheetGroupNumber;
						oReceivableDist.BalanceSheetGroupName = oMasterUnAppliedApplicationDist.BalanceSheetGroupName;
						oReceivableDist.DivisionID = oMasterUnAppliedApplicationDist.DivisionID;
						oReceivableDist.DivisionNumber = oMasterUnAppliedApplicationDist.DivisionNumber;
						oReceivableDist.DivisionName = oMasterUnAppliedApplicationDist.DivisionName;
						oReceivableDist.BranchID = oMasterUnAppliedApplicationDist.BranchID;
						oReceivableDist.BranchNumber = oMasterUnAppliedApplicationDist.BranchNumber;
						oReceivableDist.BranchName = oMasterUnAppliedApplicationDist.BranchName;
						oReceivableDist.GLTypeID = oMasterUnAppliedApplicationDist.GLTypeID;
						oReceivableDist.GLID = oMasterUnAppliedApplicationDist.GLID;
						oReceivableDist.MasterReceivablePayableDistributionID = oMasterUnAppliedApplicationDist.MasterReceivablePayableDistributionID;
						oReceivableDist.MasterReceivablePayableDistribution = oMasterUnAppliedApplicationDist.MasterReceivablePayableDistribution;
						//Add refers to the receivable's distributions
						iMasterARReceivableDistIndex = _objReceivablePayable.Distributions.Count;
						//Create a new distribution for this detail
						_objReceivablePayable.Distributions.Add(oReceivableDist);
						// the new receivable distribution.
						//THIS IS KEY TO THREE HIERARCHIES ON THIS LEVEL. A DISTRIBUTION OF A RECEIVABLE MRPD HAS THE SAME BS1, DIV AND BRANCH AS THE UPA. 
						oMasterUnAppliedApplicationDist.ReceivablePayableDistribution = oReceivableDist;
						
						// Every application distribution in every detail is tied to the single new
						// receivable distribution.
						for (int j = 0; j <= Details.Count - 1; j++)
						{
							for (int k = 0; k <= Details[j].ReceivablePayableApplication.Distributions.Count - 1; k++)
							{
								CoARAPReceivablePayableApplicationDist APDist = Details[j].ReceivablePayableApplication.Distributions[k];
								APDist.ReceivablePayableDistribution = oReceivableDist;
								//As in a master unapplied ARRDA of amounts opposite a receivable, its distribution's length must be proved + the AR distribution's length
								//The reason for this move is because when ResultsDistributions in the BL receives it, it looks at it and splits out a GLID
								//for each set branch(s).
								if (! APDist.ReversingDist)
								{
									APDist.BranchID = oReceivableDist.BranchID;
									APDist.DivisionID = oReceivableDist.DivisionID;
									APDist.BalanceSheetGroupID = oReceivableDist.BalanceSheetGroupID;
									//Only for ADJUSTMENTs, tie the application distribution to the master of the unapplied application distribution
									if (APDist.MasterReceivablePayableDistributionID == DG.DB.Utils.Basic.IDNull && ReceiptType == "AD")
									{
										APDist.MasterReceivablePayableID = oMasterUnAppliedApplicationDist.MasterReceivablePayableID;
										APDist.MasterReceivablePayableDistributionID = oMasterUnAppliedApplicationDist.MasterReceivablePayableDistributionID;
										APDist.MasterReceivablePayableDistribution = oMasterUnAppliedApplicationDist.MasterReceivablePayableDistribution;
									}
								}
							}
						}
					}
					else
					{
						throw new DG.Exceptions.AssertionFailedException("CoARReceipt.PopulateReceivablePayableDistributions: iMasterUnAppliedApplicationDistIndex is not found");
					}
				}
				else
				{
					throw new DG.Exceptions.AssertionFailedException("CoARReceipt.PopulateReceivablePayableDistributions: iMasterUnAppliedApplicationDistIndex is not found");
				}
			}
			if (ReceiptType != "AI")
			{
				//Table ARDistTypes (GL IDs: ALL DEBIT)
				// Debits receivable and credits applications
				int j = Details.Count;
				for (int iApp = 0; iApp <= j - 1; iApp++)
				{
					for (int iDist = 0; iDist <= Details[iApp].ReceivablePayableApplication.Distributions.Count - 1; iDist++)
					{
						CoARAPReceivablePayableApplicationDist ARPayableApplicationDist = Details[iApp].ReceivablePayableApplication.Distributions[iDist];
						// With no master receivable distribution, each application distribution is
						// matched to a receivable distribution that has the same GLTypeID, balance
						// sheet group, branch and division. If none matches, a new one is added,
						// so each combination gets exactly one receivable distribution.
						if (iMasterARReceivableDistIndex == DG.Utils.Consts.INDEX_INVALID)
						{
							//get the matchup index that is to receive debit entries for the total amount applied to it
							for (int x = 0; x <= _objReceivablePayable.Distributions.Count - 1; x++)
							{
								if (_objReceivablePayable.Distributions[x].GLTypeID == ARPayableApplicationDist.GLTypeID && _objReceivablePayable.Distributions[x].BalanceSheetGroupID == ARPayableApplicationDist.BalanceSheetGroupID && _objReceivablePayable.Distributions[x].BranchID == ARPayableApplicationDist.BranchID && _objReceivablePayable.Distributions[x].DivisionID == ARPayableApplicationDist.DivisionID)
								{
									iMasterUnappliedApplicationDistIndex = x;
									break;
								}
							}
							//With the find, the next section will always be skipped because index found
							if (iMasterUnappliedApplicationDistIndex == DG.Utils.Consts.INDEX_INVALID)
							{
								//Not on file.... add at this time
								oReceivableDist = new CoARAPReceivablePayableDist();
								oReceivableDist.BalanceSheetGroupID = ARPayableApplicationDist.BalanceSheetGroupID;
								oReceivableDist.BalanceSheetGroupNumber = ARPayableApplicationDist.BalanceSheetGroupNumber;
								oReceivableDist.BalanceSheetGroupName = ARPayableApplicationDist.BalanceSheetGroupName;
								oReceivableDist.DivisionID = ARPayableApplicationDist.DivisionID;
								oReceivableDist.DivisionNumber = ARPayableApplicationDist.DivisionNumber;
								oReceivableDist.DivisionName = ARPayableApplicationDist.DivisionName;
								oReceivableDist.BranchID = ARPayableApplicationDist.BranchID;
								oReceivableDist.BranchNumber = ARPayableApplicationDist.BranchNumber;
								oReceivableDist.BranchName = ARPayableApplicationDist.BranchName;
								oReceivableDist.GLTypeID = ARPayableApplicationDist.GLTypeID;
								oReceivableDist.GLID = ARPayableApplicationDist.GLID;
								
								// The index is captured before Add, so it refers to the
								// distribution that was just appended.
								iMasterUnappliedApplicationDistIndex = _objReceivablePayable.Distributions.Count;
								//Create a new distribution for this detail
								_objReceivablePayable.Distributions.Add(oReceivableDist);
								oReceivableDist = null;
							}
						}
						else
						{
							iMasterUnappliedApplicationDistIndex = iMasterARReceivableDistIndex;
						}
						// These running totals feed the receivable payable TermDiscount and serve
						// as the base for fee proration below.
						TermDiscountTotal += ARPayableApplicationDist.TermDiscount;
						cAmountTotal = cAmountTotal + ARPayableApplicationDist.Amount;
						//Initially set these distribution objects as reversals of their applications.
						ARPayableApplicationDist.ReceivablePayableDistribution = _objReceivablePayable.Distributions[iMasterUnappliedApplicationDistIndex];
						_objReceivablePayable.Distributions[iMasterUnappliedApplicationDistIndex].TermDiscount += ARPayableApplicationDist.TermDiscount;
						_objReceivablePayable.Distributions[iMasterUnappliedApplicationDistIndex].Amount += ARPayableApplicationDist.Amount;
						//Temporarily as zeros until the later GLID distribution process.
						_objReceivablePayable.Distributions[iMasterUnappliedApplicationDistIndex].OpenAmount = 0;
						// The >= means that on a tie the later distribution wins. This index is
						// where the fee rounding remainder lands.
						if (System.Math.Abs((double)_objReceivablePayable.Distributions[iMasterUnappliedApplicationDistIndex].Amount) >= System.Math.Abs((double)ReceivablePayable.LargestApplicationAmount))
						{
							//Remember the array IDIndex of this distribution as holding the greatest total amount.
							ReceivablePayable.LargestApplicationIndex = iMasterUnappliedApplicationDistIndex;
							ReceivablePayable.LargestApplicationAmount = _objReceivablePayable.Distributions[iMasterUnappliedApplicationDistIndex].Amount;
						}
						//Create an applied IC if the application will be moving amounts between bsgs.
						if (ARPayableApplicationDist.ApplyToBalanceSheetGroupID != ARPayableApplicationDist.BalanceSheetGroupID)
						{
							int lApplyToIntercompanyGLID = DG.DB.Utils.Basic.IDNull;
							int lIntercompanyGLID = DG.DB.Utils.Basic.IDNull;
							//Going from rec to app card is a "negative" transaction regarding the impact on A/R history, as the credit
							// a pplie will impact the rec. In that case, all ICs are exactly "opposite" of the conventional direction.
							CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts((double)ARPayableApplicationDist.Amount < 0, ARPayableApplicationDist.ApplyToBalanceSheetGroupID, ARPayableApplicationDist.BalanceSheetGroupID, ref lApplyToIntercompanyGLID, ref lIntercompanyGLID);
							ARPayableApplicationDist.ApplyToIntercompanyGLID = lApplyToIntercompanyGLID;
							ARPayableApplicationDist.IntercompanyGLID = lIntercompanyGLID;
						}
						
						// The index is reset so that the next distribution searches again, unless
						// a master receivable distribution forces reuse.
						iMasterUnappliedApplicationDistIndex = DG.Utils.Consts.INDEX_INVALID;
					}
					//iDist
					//If this receipt is from a tax input screen, then inform a/rec history that this is a possible sales tax adjustment
					if (Details[iApp].TaxAdjustment)
					{
						Details[iApp].ReceivablePayableApplication.TaxAdjustment = true;
						Details[iApp].ReceivablePayableApplication.SalesTaxCreditMemo = Details[iApp].SalesTaxCreditMemo();
					}
					//Attaches now to the applications too.
					_objReceivablePayable.Applications.Add(Details[iApp].ReceivablePayableApplication);
				}
				//iApp
			}
			else if (ReceiptType == "AI" && (! ReceivablePayable.IsAMemoUnapplyTransaction))
			{
				// The six passes run from strict to loose matching. Each pass runs only if an
				// earlier one left amounts unmatched, so the order of these calls must be kept.
				bool bContinueLooping = true;
				DistributeApplicationsToMasterDistributions(oMasterAppliedToReceivablePayable, 1, ref bContinueLooping);
				DistributeApplicationsToMasterDistributions(oMasterAppliedToReceivablePayable, 2, ref bContinueLooping);
				DistributeApplicationsToMasterDistributions(oMasterAppliedToReceivablePayable, 3, ref bContinueLooping);
				DistributeApplicationsToMasterDistributions(oMasterAppliedToReceivablePayable, 4, ref bContinueLooping);
				DistributeApplicationsToMasterDistributions(oMasterAppliedToReceivablePayable, 5, ref bContinueLooping);
				DistributeApplicationsToMasterDistributions(oMasterAppliedToReceivablePayable, 6, ref bContinueLooping);
				// The count is taken before the master application is added, so the loop below
				// never folds the master application into itself.
				int iLastReceivablePayableApplicationCount = _objReceivablePayable.Applications.Count;
				//Always create a master unapplied application.
				DG.EA.BL.CoARAPReceivablePayableApplication oMasterPayableApplication = new DG.EA.BL.CoARAPReceivablePayableApplication();
				oMasterPayableApplication.ApplyToReceivablePayable = oMasterAppliedToReceivablePayable;
				// Create a receivable payable application
				_objReceivablePayable.Applications.Add(oMasterPayableApplication);
				//In this loop, we build one final master unapplied application.
				//For the distributions within the applications, we build a matching master distribution and combine the amounts of all
				//distributions with the same master distribution into it.
				for (int iApply = 0; iApply <= iLastReceivablePayableApplicationCount - 1; iApply++)
				{
					for (int iDist = 0; iDist <= _objReceivablePayable.Applications[iApply].Distributions.Count - 1; iDist++)
					{
						CoARAPReceivablePayableApplicationDist APDist = _objReceivablePayable.Applications[iApply].Distributions[iDist];
						//Build a distribution for the last master applied unapplied application object.
						CoARAPReceivablePayableApplicationDist oMasterDist = null;
						// The loop runs to the end without breaking, so oMasterDist holds a match
						// only when the last master distribution has the same
						// MasterReceivablePayableDistributionID. Anything else creates a new one.
						for (int j = 0; j <= oMasterPayableApplication.Distributions.Count - 1; j++)
						{
							oMasterDist = oMasterPayableApplication.Distributions[j];
							if (oMasterDist.MasterReceivablePayableDistributionID != APDist.MasterReceivablePayableDistributionID)
							{
								oMasterDist = null;
							}
						}
						if (oMasterDist == null)
						{
							//Create a master unapplied distribution in the new master application.
							oMasterDist = new CoARAPReceivablePayableApplicationDist();
							oMasterDist.ReceivablePayableDistribution = oReceivableDist;
							oMasterDist.MasterReceivablePayableID = APDist.MasterReceivablePayableID;
							oMasterDist.MasterReceivablePayableDistributionID = APDist.MasterReceivablePayableDistributionID;
							oMasterDist.ApplyToReceivablePayableID = APDist.MasterReceivablePayableID;
							oMasterDist.ApplyToReceivablePayableDistributionID = APDist.MasterReceivablePayableDistributionID;
							oMasterDist.ApplyToBalanceSheetGroupID = APDist.BalanceSheetGroupID;
							oMasterDist.ApplyToBranchID = APDist.BranchID;
							oMasterDist.ApplyToDivisionID = APDist.DivisionID;
							oMasterDist.GLID = APDist.MasterReceivablePayableDistribution.GLID;
							oMasterDist.GLTypeID = APDist.MasterReceivablePayableDistribution.GLTypeID;
							oMasterDist.BranchID = APDist.BranchID;
							oMasterDist.DivisionID = APDist.DivisionID;
							oMasterDist.BalanceSheetGroupID = APDist.BalanceSheetGroupID;
							oMasterPayableApplication.Distributions.Add(oMasterDist);
						}
						// The master application carries the negated total of every application it
						// offsets, so together they net to zero.
						oMasterDist.Amount -= APDist.Amount;
						oMasterPayableApplication.Amount -= APDist.Amount;
						if (APDist.ApplyToBalanceSheetGroupID != APDist.BalanceSheetGroupID)
						{
							int lApplyToIntercompanyGLID = DG.DB.Utils.Basic.IDNull;
							int lIntercompanyGLID = DG.DB.Utils.Basic.IDNull;
							// Unlike the non-AI path above, a positive amount selects the
							// direction here.
							CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts((double)APDist.Amount > 0, APDist.ApplyToBalanceSheetGroupID, APDist.BalanceSheetGroupID, ref lApplyToIntercompanyGLID, ref lIntercompanyGLID);
							APDist.ApplyToIntercompanyGLID = lApplyToIntercompanyGLID;
							APDist.IntercompanyGLID = lIntercompanyGLID;
						}
					}
				}
			}
			else if (ReceiptType == "AI")
			{
				//AI Receipts are generally never distributed at the detail level. They are generally unapplied and once a customer decides where to put the money and sets an applied to for attribution,
				//the application details can be distributed now.
				CoARAPReceivablePayableDist oCreditReceivableDist = new CoARAPReceivablePayableDist();
				oCreditReceivableDist.BalanceSheetGroupID = this.BalanceSheetGroupID;
				oCreditReceivableDist.DivisionID = this.DivisionID;
				oCreditReceivableDist.BranchID = this.BranchID;
				oCreditReceivableDist.GLTypeID = 2;
				oCreditReceivableDist.DistTypeID = 1;
				oCreditReceivableDist.GLID = this.UnappliedGLID;
				iMasterUnappliedApplicationDistIndex = _objReceivablePayable.Distributions.Count;
				//Add a ARR Payable distribution to the payable
				_objReceivablePayable.Distributions.Add(oCreditReceivableDist);
				for (int iApp = 0; iApp <= Details.Count - 1; iApp++)
				{
					for (int iDist = 0; iDist <= Details[iApp].ReceivablePayableApplication.Distributions.Count - 1; iDist++)
					{
						CoARAPReceivablePayableApplicationDist AdjDist = Details[iApp].ReceivablePayableApplication.Distributions[iDist];
						AdjDist.ReceivablePayableDistribution = oCreditReceivableDist;
					}
					_objReceivablePayable.Applications.Add(Details[iApp].ReceivablePayableApplication);
				}
				for (int iApp = 0; iApp <= _objReceivablePayable.Applications.Count - 1; iApp++)
				{
					for (int iDist = 0; iDist <= _objReceivablePayable.Applications[iApp].Distributions.Count - 1; iDist++)
					{
						// Intercompany accounts are looked up only when none are set yet, so
						// values that already exist are kept.
						if (_objReceivablePayable.Applications[iApp].Distributions[iDist].ApplyToBalanceSheetGroupID != _objReceivablePayable.Applications[iApp].Distributions[iDist].BalanceSheetGroupID && _objReceivablePayable.Applications[iApp].Distributions[iDist].ApplyToIntercompanyGLID == DG.DB.Utils.Basic.IDNull)
						{
							DG.EA.BL.CoARAPReceivablePayableApplication APPApplication = _objReceivablePayable.Applications[iApp];
							DG.EA.BL.CoARAPReceivablePayableApplicationDist APPApplicationDistribution = APPApplication.Distributions[iDist];
							int lApplyToIntercompanyGLID = DG.DB.Utils.Basic.IDNull;
							int lIntercompanyGLID = DG.DB.Utils.Basic.IDNull;
							CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts((double)APPApplicationDistribution.Amount > 0, APPApplicationDistribution.ApplyToBalanceSheetGroupID, APPApplicationDistribution.BalanceSheetGroupID, ref lApplyToIntercompanyGLID, ref lIntercompanyGLID);
							APPApplicationDistribution.ApplyToIntercompanyGLID = lApplyToIntercompanyGLID;
							APPApplicationDistribution.IntercompanyGLID = lIntercompanyGLID;
						}
					}
				}
			}
			_objReceivablePayable.TermDiscount = (double) TermDiscountTotal;
			// The fee is spread across the receivable distributions in proportion to their
			// amounts. For example, a Fee of 3 over amounts of 60 and 40 (total 100) gives -1.80
			// and -1.20.
			if (Fee != 0)
			{
				//Prorate the fee
				DG.DB.currency FeeProration = (DG.DB.currency) 0;
				DG.DB.currency FeeTotal = (DG.DB.currency) 0;
				
				for (int i = 0; i <= ReceivablePayable.Distributions.Count - 1; i++)
				{
					//cAmountTotal is the base for fee proration:
					if (cAmountTotal != 0)
					{
						FeeProration = (DG.DB.currency) System.Math.Round((double) -Fee * ((double) ReceivablePayable.Distributions[i].Amount / (double) cAmountTotal), 2);
					}
					else
					{
						//So cAmountTotal is 0, we are going to prorate by an even distribution.
						FeeProration = (DG.DB.currency) System.Math.Round((double) -Fee * ((double) 1 / (double) ReceivablePayable.Distributions.Count), 2);
					}
					FeeTotal = FeeTotal + FeeProration;
					ReceivablePayable.Distributions[i].Fee += FeeProration;
				}
				// Rounding to two places can leave the sum different from -Fee. The difference is
				// moved onto the largest distribution, and only if one was recorded.
				if (FeeTotal != - Fee && ReceivablePayable.LargestApplicationIndex != DG.Utils.Consts.INDEX_INVALID)
				{
					ReceivablePayable.Distributions[ReceivablePayable.LargestApplicationIndex].Fee -= FeeTotal + Fee;
				}
			}
			
			//If there is an unapplied portion of the receipt
			//Note, depending on reasoning, the TOTAL object ADD+APPLY receipt field Unapplied can only equal
			//cAmtUnappAmt, which is the unapplied from the em_detail container of applications. The TOTAL
			//receipt still might be 30 and the only detail might be a 25 ADJUSTMENT
			//AND
			//The earlier ADJUSTMENT stage cleared the UNAPPLIED variable per reversing
			//and clearing of the detail amount
			//AND
			//The next Apply To stage will add 25 back if an APPLY TO was added after an ADJ (for example)
			//The three stages will finally arrive at if there is to be an UNAPPLIED distribution, and if so,
			//it will be applied before ADJ, and APPLY TO.
			if (Unapplied != 0 && ! bDoZeroAmountUnappliedReceipts)
			{
				CoARAPReceivablePayableDist oUnappliedReceivableDist = new CoARAPReceivablePayableDist();
				oUnappliedReceivableDist.BalanceSheetGroupID = this.BalanceSheetGroupID;
				oUnappliedReceivableDist.DivisionID = this.DivisionID;
				oUnappliedReceivableDist.BranchID = this.BranchID;
				oUnappliedReceivableDist.GLTypeID = 2;
				oUnappliedReceivableDist.DistTypeID = 2;
				oUnappliedReceivableDist.GLID = this.UnappliedGLID;
				// The distribution carries the negated unapplied amount, both as its amount and as
				// its open amount.
				oUnappliedReceivableDist.Amount = -Unapplied;
				oUnappliedReceivableDist.OpenAmount = -Unapplied;
				iMasterUnappliedApplicationDistIndex = _objReceivablePayable.Distributions.Count;
				ReceivablePayable.Distributions.Add(oUnappliedReceivableDist);
				oUnappliedReceivableDist = null;
				// For unapplied receipts, exsiting Fee and GL should both be added
				if (_objReceivablePayable.Distributions.Count == 1)
				{
					_objReceivablePayable.Distributions[0].Fee = -Fee;
				}
				
			}
		}
		
		// Uses applications from Apply To and ADJ
		//    and interjects them into master distributions one by 
		//    one. Sets bContinueLooping when detail distribution amounts remain that were not matched.
		private void DistributeApplicationsToMasterDistributions(CoARAPReceivablePayable oMaster, int iMode, ref bool bContinueLooping)
		{
			// Once a pass has matched everything, later passes do nothing. The caller relies on
			// this to skip the looser passes.
			if (!bContinueLooping)
			{
				return;
			}
			bContinueLooping = false;
			// Modes 1 to 3 consume only up to the master's open amount. Modes 4 to 6 push whatever
			// remains, even onto masters with no open amount.
			bool bGrabAndThrow = (iMode > 3); // activate in the second group of 3 filters
			//This will subtract away the available amount in a receipt to the destination of unapplied ARRDAs in the results together.
			//Set the structures to match each master accordingly.
			for (int d = 0; d < Details.Count - 1; d++)
			{
				for (int dD = 0; dD <= Details[d].ReceivablePayableApplication.Distributions.Count - 1; dD++)
				{
					// For each detail, for each distribtuion, we need to go through each master distribution
					CoARAPReceivablePayableApplicationDist AppDist = Details[d].ReceivablePayableApplication.Distributions[dD];
					if (iMode == 1)
					{
						//In the end unfound and net 0 distributions will generate receipts
						// of 0 dollars for apply distributions
						AppDist.TempAmount = AppDist.Amount;
					}
					// A distribution with nothing left is skipped; later distributions of the same
					// detail are still placed in this pass.
					if (AppDist.TempAmount == 0)
					{
						//Last loop set the values to zero, go on to the next "For iDist"
						continue;
					}
					for (int m = 0; m <= oMaster.Distributions.Count - 1; m++)
					{
						CoARAPReceivablePayableDist ARPDist = oMaster.Distributions[m];
						// Only masters with GLTypeID 1 receive amounts.
						if (ARPDist.GLTypeID == 1 && (ARPDist.TempOpenAmount != 0 || bGrabAndThrow) && AppDist.TempAmount != 0)
						{
							bool bDoMark = false;
							switch (iMode)
							{
								// Modes 1 and 4 match on division and branch, modes 2 and 5 on
								// balance sheet group, and modes 3 and 6 match any master.
								case 1 : 
									if ((ARPDist.DivisionID == AppDist.DivisionID) && (ARPDist.BranchID == AppDist.BranchID))
									{
										bDoMark = true;
									}
									break;
								case 2 : 
									//case 1 is slightly stronger than this since BSG wont be here
									if ((ARPDist.BalanceSheetGroupID == AppDist.BalanceSheetGroupID))
									{
										bDoMark = true;
									}
									break;
								case 3 : 
									bDoMark = true;
									break;
								case 4 : 
									if ((ARPDist.DivisionID == AppDist.DivisionID) && (ARPDist.BranchID == AppDist.BranchID))
									{
										bDoMark = true;
									}
									break;
								case 5 : 
									//case 4 is slightly stronger than this since BSG wont be here
									if ((ARPDist.BalanceSheetGroupID == AppDist.BalanceSheetGroupID))
									{
										bDoMark = true;
									}
									break;
								case 6 : 
									bDoMark = true;
									break;
							}
							//left over = the master cash amount not yet keyed off against the known details
							if (bDoMark)
							{
								DG.DB.currency TotalAmount = (DG.DB.currency) 0;
								if (!bGrabAndThrow)
								{
									// The amount taken is limited toward zero by the master's open
									// amount. For example, TempAmount 50 against an open amount of
									// 30 takes -30, which leaves 20 for later.
									if ((double) ARPDist.TempOpenAmount > 0)
									{
										TotalAmount = (DG.DB.currency) (- System.Math.Min((double) AppDist.TempAmount, (double) ARPDist.TempOpenAmount));
									}
									else
									{
										TotalAmount = (DG.DB.currency) (- System.Math.Max((double) AppDist.TempAmount, (double) ARPDist.TempOpenAmount));
									}
								}
								else
								{
									TotalAmount = - AppDist.TempAmount;
								}
								// Each matched piece becomes a cloned distribution tied to that
								// master's branch, division and balance sheet group, and it is
								// added to the detail's temporary application.
								DG.EA.BL.CoARAPReceivablePayableApplicationDist MasterARADist = (DG.EA.BL.CoARAPReceivablePayableApplicationDist) AppDist.Clone();
								AppDist.TempAmount += TotalAmount;
								ARPDist.TempOpenAmount += TotalAmount;
								MasterARADist.Amount = - TotalAmount;
								//unapplied application amount
								Details[d].TempReceivablePayableApplication.Amount += - TotalAmount;
								MasterARADist.MasterReceivablePayableID = ARPDist.ReceivablePayableID;
								MasterARADist.MasterReceivablePayableDistributionID = ARPDist.ID;
								MasterARADist.MasterReceivablePayableDistribution = ARPDist;
								MasterARADist.BranchID = ARPDist.BranchID;
								MasterARADist.DivisionID = ARPDist.DivisionID;
								MasterARADist.BalanceSheetGroupID = ARPDist.BalanceSheetGroupID;
								Details[d].TempReceivablePayableApplication.Distributions.Add(MasterARADist);
								if (AppDist.TempAmount == 0)
								{
									//Created another distribution in the master, so go to the next detail to count the rest of the remaining money
									break;
								}
							}
						}
					}
					//iMasterDistIndex
					if (AppDist.TempAmount != 0)
					{
						//The amount wasnt completely dissolved against
						// generic masters of similar but not exact hierarchies
						bContinueLooping = true;
					}
				}
				//Important: TempReceivablePayableApplication must be set to zero before this function is run once in PopulateReceivablePayableDistributions.
				if (iMode == 1)
				{
					Details[d].TempReceivablePayableApplication.ApplyToReceivablePayable = Details[d].ReceivablePayableApplication.ApplyToReceivablePayable;
					_objReceivablePayable.Applications.Add(Details[d].TempReceivablePayableApplication);
				}
			}
			//iDetail
		}
		
		//Debug Features:
		public void DebugApplicationDistributions()
		{
			// The text is built and then discarded, so calling this method has no effect on state.
			for (int d = 0; d <= Details.Count - 1; d++)
			{
				DG.EA.BL.CoARAPReceivablePayableApplication APApp = Details[d].ReceivablePayableApplication;
				for (int dD = 0; dD <= APApp.Distributions.Count - 1; dD++)
				{
					DG.EA.BL.CoARAPReceivablePayableApplicationDist APDist = APApp.Distributions[dD];
					System.Text.StringBuilder sTest = new System.Text.StringBuilder();
					sTest.Append("RP: " + APApp.ReceivablePayableID.ToString() + " MRP: " + APApp.MasterReceivablePayableID.ToString() + " Amount: " + APApp.Amount.ToString() + " MRPD: " + APDist.MasterReceivablePayableDistributionID.ToString() + " MRPD: " + APDist.MasterReceivablePayableDistributionID.ToString() + " ARPD: " + APDist.ApplyToReceivablePayableDistributionID.ToString() + " Amount: " + APDist.Amount.ToString() + " TD Amount: " + APDist.TermDiscount.ToString());
				}
			}
		}
		
		public bool IsLevel3Eligible
		{
			get
			{
				bool isLevel3Eligible = true;
				DG.DB.currency total = (DG.DB.currency) 0;
				
				//Make sure we have no details with total that does not equal invoice due
				for (int i = 0; i < Details.Count; ++i)
				{
					DG.EA.BL.CoShDepositDetail item = Details[i];
					total += item.Amount;
					DG.DB.currency amount = item.Amount + item.TermDiscount;
					//It does not equal invoice due, we can exit the loop, and determine that any over, under, or write off amount given, means this invoice has ben altered
					//So it is not level 3 eligible
					if ((amount != item.Total) || (amount != item.InvoiceDue))
					{
						isLevel3Eligible = false;
						break;
					}
				}
				
				// Finally, we will also return false if the header.amount differs from details.amount
				if (Amount != total)
				{
					isLevel3Eligible = false;
				}
				
				return isLevel3Eligible;
			}
		}
		
		/// <summary>This method gets the first detail item of the deposit batch, if it exist.
		/// This should always be the ship to for level 3 data, because no level 3 action
		/// is really performed if more than one ship to exists. </summary>
		/// <returns>CoAddress object that is the ship to for level 3 data /returns>
		/// <remarks>Two things to notice: 1. The fields found in the struct, and SP accept much
		/// larger sizes than the receipt interface does for its own data fields.
		/// 2. Keep in mind there is a cust fin state and also a cust country, howeve level 3 data (8583) only
		/// has a country
		/// </remarks>
		public DG.EA.BL.CoAddress GetShipToAddressLevel3()
		{
			DG.EA.BL.CoAddress retVal = new DG.EA.BL.CoAddress();
			
			// With no details, the address comes from the customer record. If the query fails, an
			// empty address is returned.
			if (Details.Count == 0)
			{
				DG.DB.Results results = new DG.DB.Results();
				string query = "SELECT \r\n                        cust.CustomerName,\r\n                        cust.Address,\r\n                        cust.City,\r\n                        cust.State,\r\n                        cust.Zip,\r\n                        cust.Country\r\n                        FROM\r\n\t                        ARCustomers cust\r\n                        WHERE cust.CustomerID = " + CustomerID.ToString();
				if (DG.DB.Connection.GetResults(query, out results) == true)
				{
					//If we have no deposit details, we'll get the shipTo address from the ARCustomers
					retVal.Name = results.FieldValueString("CustomerName");
					retVal.Street = results.FieldValueString("Address");
					retVal.City = results.FieldValueString("City");
					retVal.State = results.FieldValueString("State");
					retVal.Zip = results.FieldValueString("Zip");
					retVal.Country = results.FieldValueString("Country");
				}
				
				return retVal;
			}
			else
			{
				// This is the detail's own ShipTo object and not a copy, so the "Multiple"
				// placeholders below overwrite that detail's address.
				retVal = Details[0].ShipTo;
				
				if (Details.Count > 1)
				{
					// Any difference between ship-to addresses replaces the result with
					// placeholders. This suppresses level 3 address data.
					for (int i = 1; i < Details.Count; ++i)
					{
						//If our base address does not equal the current element's address in the collection,
						//we'll clear the address and make this 2 different ship to's, so there will be no level 3 data output
						if (retVal.Equals(Details[i].ShipTo) == false)
						{
							retVal.Name = "Multiple";
							retVal.Street = "--";
							retVal.City = "--";
							retVal.State = "--";
							retVal.Zip = "--";
							retVal.Country = "--";
							break;
						}
					}
				}
			}

			return retVal;
		}
		
		/// Sums up the total term discounts from the details.
		public DG.DB.currency GetTotalTermDiscount()
		{
			DG.DB.currency Amt = (DG.DB.currency) 0;
			for (int i = 0; i < Details.Count; ++i)
			{
				Amt += Details[i].TermDiscount;
			}
			
			return Amt;
		}
		
		/// Sums up the total discounts from the details.
		public DG.DB.currency GetTotalDiscount()
		{
			DG.DB.currency Amt = (DG.DB.currency) 0;
			for (int i = 0; i < Details.Count; ++i)
			{
				Amt += Details[i].Discount;
			}
			
			return Amt;
		}
		
		/// Sums up the total taxes from the details.
		public DG.DB.currency GetTotalTaxes()
		{
			DG.DB.currency Amt = (DG.DB.currency) 0;
			for (int i = 0; i < Details.Count; ++i)
			{
				Amt += Details[i].Tax;
			}
			
			return Amt;
		}
		
		/// Sums up the total freigt from the details.
		public DG.DB.currency GetTotalShipping()
		{
			DG.DB.currency Amt = (DG.DB.currency) 0;
			for (int i = 0; i < Details.Count; ++i)
			{
				Amt += Details[i].Freight;
			}
			
			return Amt;
		}
		
		public bool ChargeAccountExists
		{
			get
			{
				// This checks the backing field directly, so it does not create an account the way
				// the ChargeAccount getter does.
				return this._objChargeAccount != null;
			}
		}
		
		
		public CoARChargeAccount ChargeAccount
		{
			get
			{
				if (_objChargeAccount == null)
				{
					_objChargeAccount = new CoARChargeAccount();
				}
				return _objChargeAccount;
			}
			set
			{
				_objChargeAccount = value;
			}
		}
		private CoARChargeAccount _objChargeAccount;
		
		public CoARAPReceivablePayable ReceivablePayable
		{
			get
			{
				// The receivable payable is created on first access.
				// PopulateReceivablePayableDistributions uses the backing field directly in
				// places, so ReceivablePayable has already been read there before those uses.
				if (_objReceivablePayable == null)
				{
					_objReceivablePayable = new DG.EA.BL.CoARAPReceivablePayable();
				}
				return _objReceivablePayable;
			}
			set
			{
				_objReceivablePayable = value;
			}
		}
		private DG.EA.BL.CoARAPReceivablePayable _objReceivablePayable;
		
		
		public void LoadChargeAccountInfoFromInvoiceID(int lInvoiceID)
		{
			if (_objChargeAccount == null)
			{
				_objChargeAccount = new CoARChargeAccount();
			}
			
			_objChargeAccount.LoadByTransaction(lInvoiceID, CoARChargeAccount.enumChargeAccountDestType.cadtARInvoiceTransaction);
			// Loading from an invoice also retargets the charge account destination. Loading from
			// a receipt does not.
			_objChargeAccount.SetNewChargeAccountDest((int)CoARChargeAccount.enumChargeAccountDestType.cadtARReceiptTransaction, true);
		}
		
		public void LoadChargeAccountInfo(int lReceiptID)
		{
			if (_objChargeAccount == null)
			{
				_objChargeAccount = new CoARChargeAccount();
			}
			
			_objChargeAccount.LoadByTransaction(lReceiptID, CoARChargeAccount.enumChargeAccountDestType.cadtARReceiptTransaction);
		}
		
		/// <summary>This method validates the term discount checbox and the Terms Discount Department field
		///  If the term discount exceeds zero, then the Term discount Dept must exceed zero,
		///  for the batch to be able to properly save.Therefor we check and return the index of the detail that is in error to the caller,
		///  so the caller can set the values accordingly.Note:  if there are null details, for each null detail, this function "passes" over them.</summary>
		public int CheckForMissingDept()
		{
			int iFunctionRetVal = DG.Utils.Consts.INDEX_INVALID;
			
			if (Details != null)
			{
				for (int i = 0; i <= Details.Count - 1; i++)
				{
					//Check Items
					if (Details[i].TermDiscount != (DG.DB.currency) 0 && Details[i].TermDiscountDeptID < 1)
					{
						return i;
					}
				}
			}
			return iFunctionRetVal;
		}
	}
}
