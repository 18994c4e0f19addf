namespace DG.EA.BL
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DG.DB;
	using DG.DB.Utils;
	using DG.Utils;
	using DG.Exceptions;
	/// <summary>
	/// A Receivable/Payable application together with its application distributions
	/// </summary>
	public class	CoARAPReceivablePayableApplication  : DG.Utils.ICoCollectable
	{
		const string ME_NAME = "CoARAPReceivablePayableApplications";	// The name of this class, to be used in any exception or warning messages		

		#region Properties
		#region base class properties
		/// <summary>
		/// The value of the foreign key of the parent transaction which is to have details lines for this detail line.
		/// (e.g. the value of ID in the pay_receivable_payable table for rows in the ar_receivable_payable_application table)
		/// </summary>
		public int ReceivablePayableID
		{
			get;
			set;
		} = DB.Utils.Basic.IDNull;

		/// <summary>
		/// The value of the foreign key of the "master" version of the parent transaction which is to have details lines for this detail line.
		/// At this time in Eclipse this applies to Checks in PayReceivablePayable so ReceivablePayableID is the "Check Issue"
		/// and MasterReceivablePayableID is the "Void Check" (Which actually is the "master" of the "Check Issue")
		/// (e.g. the value of ID in the pay_receivable_payable table for rows in the ar_receivable_payable_application table)
		/// </summary>
		public int MasterReceivablePayableID
		{
			get;
			set;
		} = DB.Utils.Basic.IDNull;

		/// <summary>
		/// The value of the foreign key of the parent transaction which is being applied to (e.g. "paid" or "deposited")
		/// (e.g. the value of ID in the ar_receivable_payable table for rows in the ar_receivable_payable_application table)
		/// </summary>
		public int ApplyToReceivablePayableID
		{
			get;
			set;
		} = DB.Utils.Basic.IDNull;

		/// <summary>
		/// The value of the foreign key of the parent transaction type of the parent transaction which is being applied to (e.g. "paid" or "deposited")
		/// (e.g. the value of ID in the tclp_transaction_type for rows in the ar_receivable_payable_application table)
		/// </summary>
		public int ApplyToTransactionTypeID
		{
			get;
			set;
		} = DB.Utils.Basic.IDNull;

		/// <summary>
		/// The Apply To Base type - what type of transaction are we applying to?
		/// </summary>
		public CoARAPReceivablePayable.enumBaseTypeID ApplyToBaseTypeID
		{
			get;
			set;
		}

		/// <summary>
		/// Term discount on this Receivable payable application
		/// </summary>
		public currency TermDiscount
		{
			get;
			set;
		} = 0;

		private int _iTermDiscountDeptID = Basic.IDNull;

		/// <summary>
		/// Term discount department ID on this Receivable payable application. If set, this value will be propagated to the Distributions.
		/// </summary>
		public int TermDiscountDeptID
		{
			get
			{
				return _iTermDiscountDeptID;
			}
			set
			{
				_iTermDiscountDeptID = value;

				// Set the Discount Department on each Distribution
				for (int iIndex = 0; iIndex < this.Distributions.Count; iIndex++)
				{
					this.Distributions[iIndex].TermDiscountDeptID = this._iTermDiscountDeptID;
				}
			}
		}

		private int _iTermDiscountGLID = Basic.IDNull;

		/// <summary>
		/// Term discount GL account ID on this Receivable payable application. If set, this value will be propagated to the Distributions.
		/// </summary>
		public int TermDiscountGLID
		{
			get
			{
				return _iTermDiscountGLID;
			}
			set
			{
				_iTermDiscountGLID = value;

				// Set the Discount GL on each Distribution
				for (int iIndex = 0; iIndex < this.Distributions.Count; iIndex++)
				{
					this.Distributions[iIndex].TermDiscountGLID = this._iTermDiscountGLID;
				}
			}
		}

		/// <summary>
		/// The Amount applied to the ApplyTo transaction (payment amount minus discount)
		/// </summary>
		public currency Amount
		{
			get;
			set;
		} = 0;

		/// <summary>
		/// Gets or sets the Distributions
		/// </summary>
		public CoCollection<CoARAPReceivablePayableApplicationDist> Distributions
		{
			get
			{
				if (_m_Distributions == null)
				{
					_m_Distributions = new CoCollection<CoARAPReceivablePayableApplicationDist>();
				}
				return _m_Distributions;
			}
			set
			{
				_m_Distributions = value;
			}
		}

		private CoCollection<CoARAPReceivablePayableApplicationDist> _m_Distributions;

		/// <summary>
		/// This property will hold if this application is going to be the tax credit for a Sales Tax Transaction.
		/// </summary>
		public bool TaxAdjustment
		{
			get;
			set;
		}

		/// <summary>
		/// This property will hold the Credit Memo, if this application is going to be the tax credit for a Sales Tax Transaction.
		/// </summary>
		public CoARInvoice SalesTaxCreditMemo
		{
			get;
			set;
		}

		/// <summary>
		/// The Total Amount Applied to this application
		/// </summary>
		public currency TotalAppliedToMe
		{
			get;
			set;
		} = 0;

		/// <summary>
		/// The Total Amount Due based on ApplyTo schedule, defaults to open amount if the ApplyTo schedule has no payments
		/// </summary>
		public currency TotalPaymentDue
		{
			get;
			set;
		} = 0;

		/// <summary>
		/// The Current Payment Due based on ApplyTo schedule, defaults to open amount if the ApplyTo schedule has no payments
		/// </summary>
		public currency CurrentPaymentDue
		{
			get;
			set;
		} = 0;

		/// <summary>
		/// The Past Due Amount based on ApplyTo schedule, defaults to open amount if the ApplyTo schedule has no payments
		/// </summary>
		public currency PastDue
		{
			get;
			set;
		} = 0;

		/// <summary>
		/// The Scheduled Due Date of the ApplyTo schedule, if the ApplyTo schedule has no payments it uses the open amount due date
		/// </summary>
		public DateTime ScheduledDueDate
		{
			get;
			set;
		} = Basic.DateNull;

		/// <summary>
		/// The amount due by the next check run
		/// </summary>
		public currency NextCheckRunDue
		{
			get;
			set;
		} = 0;

		/// <summary>
		/// The underlying Apply To transaction in case it was needed
		/// </summary>
		public CoARAPReceivablePayable ApplyToReceivablePayable
		{
			// The apply-to transaction is created and loaded lazily on first access. If no ID is
			// set, it is an empty transaction that is not loaded. Reading this property caches the
			// result, so a later change to the ID is ignored.
			get
			{
				if (_oApplyToReceivablePayable == null)
				{
					_oApplyToReceivablePayable = new CoARAPReceivablePayable();
					if (ApplyToReceivablePayableID != Basic.IDNull)
					{
						// ApplyToBaseTypeID must be set before the first access, because the load
						// uses it.
						_oApplyToReceivablePayable.Load(ApplyToReceivablePayableID, ApplyToBaseTypeID);
					}
				}
				return _oApplyToReceivablePayable;
			}
			set
			{
				_oApplyToReceivablePayable = value;
			}

		}
		private CoARAPReceivablePayable _oApplyToReceivablePayable;

		/// <summary>
		/// The id of the underlying Apply To transaction for C# compatibility
		/// </summary>
		public int ApplyToID
		{
			get;
			set;
		} = Basic.IDNull;

		/// <summary>
		/// The Reference Number of the underlying Apply To transaction for C# compatibility
		/// </summary>
		public string ApplyToReferenceNumber
		{
			get;
			set;
		} = "";

		/// <summary>
		/// The Reference Number 2 of the underlying Apply To transaction for C# compatibility
		/// </summary>
		public string ApplyToReferenceNumber2
		{
			get;
			set;
		} = "";

		/// <summary>
		/// The type of the underlying Apply To transaction for C# compatibility
		/// </summary>
		public string ApplyToType
		{
			get;
			set;
		} = "";

		/// <summary>
		/// The Due Date of the underlying Apply To transaction for C# compatibility
		/// </summary>
		public DateTime ApplyToDueDate
		{
			get;
			set;
		} = Basic.DateNull;

		/// <summary>
		/// The Term Discount Date of the underlying Apply To transaction for C# compatibility
		/// </summary>
		public DateTime ApplyToTermDiscDate
		{
			get;
			set;
		} = Basic.DateNull;

		/// <summary>
		/// The Open Amount of the underlying Apply To transaction for C# compatibility
		/// </summary>
		public currency ApplyToOpenAmount
		{
			get;
			set;
		} = 0;

		/// <summary>
		/// The GL of the underlying Apply To transaction for C# compatibility
		/// </summary>
		public int ApplyToGLID
		{
			get;
			set;
		} = Basic.IDNull;

		/// <summary>
		/// True if this applies to the Master Unapplied amounts. This will be used when UnApplying an application but a Collection actually stores the
		/// distributions referenced when UnApplying so we need a flag to indicate we are in the Unapplying code or not
		/// </summary>
		public bool IsAApplyToMasterUnappliedApplication
		{
			get;
			set;
		}
		#endregion		// base class properties

		#region new properties

		/// <summary>
		/// The ID of this Receivable/Payable Application
		/// </summary>
		public int ID
		{
			get
			{
				return _lngReceivablePayableApplicationID;
			}
			set
			{
				_lngReceivablePayableApplicationID = value;
			}
		}
		#endregion	// new properties

		#endregion		// Properties

		#region Member variables
		private int _lngReceivablePayableApplicationID = 0;
		#endregion		//Member variables

		#region methods

		#region new methods

		/// <summary>
		/// Distribute amount to distributions.  
		/// </summary>
		/// <remarks>
		/// This distributes the amount in the order receivable being applied to.  Upon completion if any amount remains
		/// undistributed we make up the difference in the first distribution. 		
		/// </remarks>
		/// <param name="oSourceReceivablePayable"></param>
		public void DistributeAmountToDistributions(CoARAPReceivablePayable oSourceReceivablePayable)
		{
			// This distributes the application's own Amount and TermDiscount, using Amount as the
			// discount base. Tax is included, master IDs are set, and the transaction is not
			// treated as a void.
			DistributeAmountToDistributions(oSourceReceivablePayable, this.Amount, this.TermDiscount, this.Amount, false, true, false);
		}

		public void DistributeAmountToDistributions(CoARAPReceivablePayable oSourceReceivablePayable, currency cAmountToDistribute, currency cTermDiscountToDistribute)
		{
			DistributeAmountToDistributions(oSourceReceivablePayable, cAmountToDistribute, cTermDiscountToDistribute, this.Amount, false, true, false);
		}

		public void DistributeAmountToDistributions(CoARAPReceivablePayable oSourceReceivablePayable, currency cAmountToDistribute, currency cTermDiscountToDistribute, currency cTermDiscountBaseAmount, bool bExcludeTax, bool bSetMasterIDs)
		{
			DistributeAmountToDistributions(oSourceReceivablePayable, cAmountToDistribute, cTermDiscountToDistribute, cTermDiscountBaseAmount, bExcludeTax, bSetMasterIDs, false);
		}

		/// <summary>
		/// Distribute amount to distributions.  
		/// </summary>
		/// <remarks>
		/// This distributes the amount in the order receivable being applied to.  Upon completion if any amount remains
		/// undistributed we make up the difference in the first distribution. 		
		/// </remarks>
		/// <param name="oSourceReceivablePayable"></param>
		/// <param name="cAmountToDistribute">If you want a custom amount distributed, use this parameter (by default the Amount property is distributed)</param>
		/// <param name="cTermDiscountToDistribute">If you want a custom Discount distributed, use this parameter (by default the TermDiscount property is distributed)</param>
		/// <param name="cTermDiscountBaseAmount">Discount Base (default is the Amount param)</param>
		/// <param name="bExcludeTax">In cases where the amount to discount needs to exclude the tax for customer reporting (default false)</param>
		/// <param name="bSetMasterIDs">By default, we set the MasterReceivablePayableID and the MasterReceivablePayableDistributionID in the ApplicationDistributions in this method.  However, that is not always the best approach (e.g. for unapplies, we do not want to overwrite things.)</param>
		public void DistributeAmountToDistributions(CoARAPReceivablePayable oSourceReceivablePayable, currency cAmountToDistribute, currency cTermDiscountToDistribute, currency cTermDiscountBaseAmount, bool bExcludeTax, bool bSetMasterIDs, bool bIsVoidingTransaction)
		{
			currency cSumOfAmounts = 0;
			currency cSumOfTermDiscounts = 0;

			// When there is no source, Amount is spread in proportion across the apply-to lines.
			// When there is a source, its open lines are matched against the apply-to lines, and
			// Amount is increased as amounts are applied.
			if (oSourceReceivablePayable == null)
			{
				#region Setup to Update the ApplyToReceivablePayable

				currency cGrossApplyToOpenAmount = 0;
				currency cApplyToOpenAmount = 0;
				currency cApplyToTaxAmount = 0;
				bool bCreditsWillGoNegative = false;

				cGrossApplyToOpenAmount = (currency)ApplyToReceivablePayable.OpenAmount;

				// update our cache of Distributions
				Distributions.Clear();

				if (bExcludeTax == true)
				{
					for (int i = 0; i < ApplyToReceivablePayable.Distributions.Count; i++)
					{
						cApplyToTaxAmount += ApplyToReceivablePayable.Distributions[i].Tax;
					}
				}

				cGrossApplyToOpenAmount -= cApplyToTaxAmount;
				// This compares the amount plus discount with the negated open amount, so it only
				// matches when the application clears a credit exactly. In that case each line is
				// set to its own open amount instead of a rounded share, so every credit line
				// lands on zero with no rounding residue.
				if ((cAmountToDistribute + cTermDiscountToDistribute) == -cGrossApplyToOpenAmount)
				{
					bCreditsWillGoNegative = true;  //The amount to distribute is the total open segment for a credit, the credits will all end up zero.  Catch this condition later on.
				}

				#endregion

				for (int lngDistributions = 0; lngDistributions < ApplyToReceivablePayable.Distributions.Count; lngDistributions++)
				{
					var oTargetApplicationDist = new CoARAPReceivablePayableApplicationDist();
					var oTargetReceivablePayableDist = ApplyToReceivablePayable.Distributions[lngDistributions];

					oTargetApplicationDist = oTargetReceivablePayableDist.CreateApplicationDistributionFromMe(0, oTargetReceivablePayableDist, false);

					if (bExcludeTax == false)
					{
						cApplyToOpenAmount = oTargetReceivablePayableDist.OpenAmount;
					}
					else
					{
						cApplyToOpenAmount = oTargetReceivablePayableDist.OpenAmount - oTargetReceivablePayableDist.Tax;
					}

					if (cGrossApplyToOpenAmount != 0)
					{
						// set Term Discount Amount and Dept/GL

						if (cTermDiscountToDistribute != 0)
						{
							if (oTargetApplicationDist.TermDiscountBaseAmount != 0)
							{
								// The discount is split in proportion to each line's discount base
								// over the header's discount base. For example, a discount of
								// 10.00 on a line base of 300 out of a header base of 1000 gives
								// 3.00. Lines whose base is zero get no share here, and the first
								// line absorbs any rounding difference below.
								oTargetApplicationDist.TermDiscount = (currency)(Math.Round((double)cTermDiscountToDistribute * ((double)oTargetApplicationDist.TermDiscountBaseAmount / ApplyToReceivablePayable.TermDiscountBaseAmount), 2));
							}
							oTargetApplicationDist.TermDiscountDeptID = this.TermDiscountDeptID;
							oTargetApplicationDist.TermDiscountGLID = this.TermDiscountGLID;
						}

						if (bCreditsWillGoNegative == true)
						{
							oTargetApplicationDist.Amount = (-(cApplyToOpenAmount + oTargetApplicationDist.TermDiscount));
						}
						else
						{
							// The amount is split in proportion to each line's open amount over
							// the gross open amount, after tax is removed when bExcludeTax is set.
							// For example, applying 50.00 to a line with 30.00 open out of 90.00
							// gives 16.67. The gross is checked against zero above so this
							// division cannot divide by zero.
							oTargetApplicationDist.Amount = (currency)Math.Round((double)cAmountToDistribute * ((double)cApplyToOpenAmount / (double)cGrossApplyToOpenAmount), 2);
						}

					}

					cSumOfTermDiscounts += oTargetApplicationDist.TermDiscount;
					cSumOfAmounts += oTargetApplicationDist.Amount;

					Distributions.Add(oTargetApplicationDist);
					oTargetApplicationDist = null;
					oTargetReceivablePayableDist = null;
				}

				if (Distributions.Count > 0)
				{
					// Rounding each share to cents can leave the total a few cents off. The
					// difference is added to the first distribution so the lines always sum
					// exactly to cAmountToDistribute.
					if (cAmountToDistribute != cSumOfAmounts)
					{
						Distributions[0].Amount += cAmountToDistribute - cSumOfAmounts;
					}

					// The same rounding catch-up is done for the discount, including the amount
					// that lines with a zero discount base did not receive.
					if (cTermDiscountToDistribute != cSumOfTermDiscounts)
					{
						Distributions[0].TermDiscount += (cTermDiscountToDistribute - cSumOfTermDiscounts);
					}
				}
			}
			else
			{
				#region Setup to Update the ApplyToReceivablePayable

				// TempOpenAmount holds the source's open amount with its sign flipped. The three
				// passes below work on this negated working value, and it is flipped back into
				// OpenAmount only after the third pass.
				oSourceReceivablePayable.TempOpenAmount = -oSourceReceivablePayable.OpenAmount;

				#endregion

				#region 1) Apply by DivisionID & BranchID (exact match between target and source distributions)

				for (int lngSourceDistIndex = 0; lngSourceDistIndex < oSourceReceivablePayable.Distributions.Count; lngSourceDistIndex++)
				{
					CoARAPReceivablePayableDist oSourceDist = oSourceReceivablePayable.Distributions[lngSourceDistIndex];
					// The sign-flipped working value for this source line is seeded only here in
					// the first pass. The second and third passes rely on it, so this pass must
					// run first.
					oSourceDist.TempOpenAmount = -oSourceDist.OpenAmount;

					if (oSourceDist.TempOpenAmount != 0)
					{
						#region Find the Target Dist - if it is the right dist, then Apply.

						for (int lngTargetDistIndex = 0; lngTargetDistIndex < ApplyToReceivablePayable.Distributions.Count; lngTargetDistIndex++)
						{
							CoARAPReceivablePayableDist oApplyToDist = ApplyToReceivablePayable.Distributions[lngTargetDistIndex];

							// Matches are tried from most specific to least: an exact Division and
							// Branch match here, then the same balance sheet group, then any line
							// that is still open. Lines that are already fully applied are skipped
							// unless this is a void, where every line may take the reversal.
							if ((oApplyToDist.TempOpenAmount != 0 || bIsVoidingTransaction) &&
								(oSourceDist.DivisionID == oApplyToDist.DivisionID &&
								oSourceDist.BranchID == oApplyToDist.BranchID)
								)
							{
								currency cAmountToApply = 0;
								if (bIsVoidingTransaction)
								{
									// When voiding, the whole remaining source amount is moved to
									// the first matching target, whatever that target has open.
									cAmountToApply = -oSourceDist.TempOpenAmount;
								}
								else if (oApplyToDist.Amount > 0)
								{
									cAmountToApply = -(Math.Min(oApplyToDist.TempOpenAmount, oSourceDist.TempOpenAmount));
								}
								else
								{
									cAmountToApply = -(Math.Max(oApplyToDist.TempOpenAmount, oSourceDist.TempOpenAmount));
								}

								oApplyToDist.TempOpenAmount += cAmountToApply;
								oSourceDist.TempOpenAmount += cAmountToApply;

								oSourceReceivablePayable.TempOpenAmount += cAmountToApply;

								Distributions.Add(oApplyToDist.CreateApplicationDistributionFromMe(cAmountToApply, oSourceDist, bSetMasterIDs));

								this.Amount += cAmountToApply;

								// Only in this first pass does the inner loop stop after one
								// target. The later passes keep scanning targets, and a source
								// line may spread over several of them.
								break;
							}
							oApplyToDist = null;
						}

						#endregion
					}
				}

				#endregion

				#region 2) Apply by BalanceSheetGroupID

				for (int lngSourceDistIndex = 0; lngSourceDistIndex < oSourceReceivablePayable.Distributions.Count; lngSourceDistIndex++)
				{
					CoARAPReceivablePayableDist oSourceDist = oSourceReceivablePayable.Distributions[lngSourceDistIndex];

					if (oSourceDist.TempOpenAmount != 0)
					{
						#region Find the Target Dist - if it is the right dist, then Apply.

						for (int lngTargetDistIndex = 0; lngTargetDistIndex < ApplyToReceivablePayable.Distributions.Count; lngTargetDistIndex++)
						{
							CoARAPReceivablePayableDist oApplyToDist = ApplyToReceivablePayable.Distributions[lngTargetDistIndex];

							if ((oApplyToDist.TempOpenAmount != 0 || bIsVoidingTransaction) &&
								(oSourceDist.BalanceSheetGroupID == oApplyToDist.BalanceSheetGroupID)
								)
							{
								currency cAmountToApply = 0;
								if (bIsVoidingTransaction)
								{
									cAmountToApply = -oSourceDist.TempOpenAmount;
								}
								else if (oApplyToDist.Amount > 0)
								{
									cAmountToApply = -(Math.Min(oApplyToDist.TempOpenAmount, oSourceDist.TempOpenAmount));
								}
								else
								{
									cAmountToApply = -(Math.Max(oApplyToDist.TempOpenAmount, oSourceDist.TempOpenAmount));
								}

								oApplyToDist.TempOpenAmount += cAmountToApply;
								oSourceDist.TempOpenAmount += cAmountToApply;

								oSourceReceivablePayable.TempOpenAmount += cAmountToApply;

								Distributions.Add(oApplyToDist.CreateApplicationDistributionFromMe(cAmountToApply, oSourceDist, bSetMasterIDs));

								this.Amount += cAmountToApply;
							}

							oApplyToDist = null;
						}

						#endregion
					}
				}

				#endregion

				#region 3) Apply to whatever is left

				for (int lngSourceDistIndex = 0; lngSourceDistIndex < oSourceReceivablePayable.Distributions.Count; lngSourceDistIndex++)
				{
					CoARAPReceivablePayableDist oSourceDist = oSourceReceivablePayable.Distributions[lngSourceDistIndex];

					if (oSourceDist.TempOpenAmount != 0)
					{
						#region Find the Target Dist - if it is the right dist, then Apply.

						for (int lngTargetDistIndex = 0; lngTargetDistIndex < ApplyToReceivablePayable.Distributions.Count; lngTargetDistIndex++)
						{
							CoARAPReceivablePayableDist oApplyToDist = ApplyToReceivablePayable.Distributions[lngTargetDistIndex];

							if (oApplyToDist.TempOpenAmount != 0 || (bIsVoidingTransaction))
							{
								currency cAmountToApply = 0;
								if (bIsVoidingTransaction)
								{
									cAmountToApply = -oSourceDist.TempOpenAmount;
								}
								else if (oApplyToDist.Amount > 0)
								{
									cAmountToApply = -(Math.Min(oApplyToDist.TempOpenAmount, oSourceDist.TempOpenAmount));
								}
								else
								{
									cAmountToApply = -(Math.Max(oApplyToDist.TempOpenAmount, oSourceDist.TempOpenAmount));
								}

								oApplyToDist.TempOpenAmount += cAmountToApply;
								oSourceDist.TempOpenAmount += cAmountToApply;

								oSourceReceivablePayable.TempOpenAmount += cAmountToApply;

								Distributions.Add(oApplyToDist.CreateApplicationDistributionFromMe(cAmountToApply, oSourceDist, bSetMasterIDs));

								this.Amount += cAmountToApply;
							}

							oApplyToDist = null;
						}
					}

					#endregion

					// OpenAmount is written back for every source line, including lines that had
					// nothing left to apply, so the stored value always reflects this run.
					oSourceDist.OpenAmount = -(oSourceDist.TempOpenAmount);
				}

				oSourceReceivablePayable.OpenAmount = -oSourceReceivablePayable.TempOpenAmount;

				#endregion
			}
		}

		/// <summary>
		/// Distribute an amount to the Master Unapplied distributions - used when a ReceivablePayable is applied to a Unapplied master transaction.
		/// </summary>
		/// <param name="cNewAppliedPaymentAmountToDistribute">Amount of payment to apply to the Unapplied distribution</param>
		/// <param name="iBranchID">BranchID to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="iDivisionID">DivisionID to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="iUnappliedGLID">UnappliedGL to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="bSetMasterIDs">If True then we need to set the IDs of the MasterDistribution and MasterReceivablePayable, otherwise no.</param>
		public void DistributeAmountToMasterUnappliedDistribution(currency cNewAppliedPaymentAmountToDistribute, int iBranchID, int iDivisionID, int iUnappliedGLID, bool bSetMasterIDs)
		{
			DistributeAmountToMasterUnappliedDistribution(cNewAppliedPaymentAmountToDistribute, iBranchID, iDivisionID, iUnappliedGLID, bSetMasterIDs, DG.Utils.Consts.INDEX_INVALID, true, 0, null);
		}

		/// <summary>
		/// Distribute an amount to the Master Unapplied distributions - used when a ReceivablePayable is applied to a Unapplied master transaction.
		/// </summary>
		/// <param name="cNewAppliedPaymentAmountToDistribute">Amount of payment to apply to the Unapplied distribution</param>
		/// <param name="iBranchID">BranchID to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="iDivisionID">DivisionID to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="iUnappliedGLID">UnappliedGL to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="bSetMasterIDs">If True then we need to set the IDs of the MasterDistribution and MasterReceivablePayable, otherwise no.</param>
		/// <param name="iMasterUnappliedDistIndex">Normally we do not know where this distribution exists in the source transaction, or in the case of Posting, where it will be once all distributions are factored.  In which case we send invalid and reference the lngBranchID/lngDivisionID/lngUnappliedGLID.  In other cases like Batching, we know where the distribution is since we consolidated all the distributions.</param>
		public void DistributeAmountToMasterUnappliedDistribution(currency cNewAppliedPaymentAmountToDistribute, int iBranchID, int iDivisionID, int iUnappliedGLID, bool bSetMasterIDs, int iMasterUnappliedDistIndex)
		{
			DistributeAmountToMasterUnappliedDistribution(cNewAppliedPaymentAmountToDistribute, iBranchID, iDivisionID, iUnappliedGLID, bSetMasterIDs, iMasterUnappliedDistIndex, true, 0, null);
		}

		/// <summary>
		/// Distribute an amount to the Master Unapplied distribution when Unapplying a Payment.
		/// </summary>
		/// <param name="cNewAppliedPaymentAmountToDistribute">New amount of payment to apply after the Unapply is complete, this is typically not zero because there is a new separate Application that has some amount, otherwise there would be no reason to UnApply....</param>
		/// <param name="iBranchID">BranchID to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="iDivisionID">DivisionID to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="iUnappliedGLID">UnappliedGL to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="bSetMasterIDs">If True then we need to set the IDs of the MasterDistribution and MasterReceivablePayable, otherwise no.</param>
		/// <param name="iMasterUnappliedDistIndex">Normally we do not know where this distribution exists in the source transaction, or in the case of Posting, where it will be once all distributions are factored.  In which case we send invalid and reference the lngBranchID/lngDivisionID/lngUnappliedGLID.  In other cases like Batching, we know where the distribution is since we consolidated all the distributions.</param>
		/// <param name="AtLeastOneNewAppliedPaymentExists">Pass this as false if your Unapply is going to leave it unapplied.  If you need to add a new "New Payment" back in to the Apply To AR Invoice then set this as true.</param>
		/// <param name="cUnapplyAmount">Amount of the cash which is being Unapplied, so we need to add this back to the Unapplied Dist.  IE cUnNewlyAppliedPaymentAmountToDistribute = cNewAppliedPaymentAmountToDistribute + cUnappliedAmount</param>
		/// <param name="oUnApplyingApplications">The Application distributions since we need to come back to the Master Distributions on an Unapply and bump the Unapplied amounts back up, and we need to do it the way it was removed.</param>
		public void DistributeAmountToMasterUnappliedDistribution(currency cNewAppliedPaymentAmountToDistribute, int iBranchID, int iDivisionID, int iUnappliedGLID, bool bSetMasterIDs, int iMasterUnappliedDistIndex, bool AtLeastOneNewAppliedPaymentExists, currency cUnapplyAmount, List<CoARAPReceivablePayableApplicationDist> oUnApplyingApplications)
		{
			CoARAPReceivablePayableDist oMasterUnappliedDist = null;

			if (iMasterUnappliedDistIndex != DG.Utils.Consts.INDEX_INVALID)
			{
				oMasterUnappliedDist = ApplyToReceivablePayable.Distributions[iMasterUnappliedDistIndex];
			}
			else
			{
				// When no index is given, the master unapplied line is found by matching on an
				// ActualAmount distribution of type UnappliedGL with the same Branch, Division and
				// balance sheet group. If none exists, a new one is built below. The new line is
				// not added to ApplyToReceivablePayable.Distributions here.
				var iMasterUnappliedDistBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(iBranchID, iDivisionID, "DistributeAmountToMasterUnappliedDist");
				for (int iDistIndex = 0; iDistIndex < ApplyToReceivablePayable.Distributions.Count; iDistIndex++)
				{
					oMasterUnappliedDist = ApplyToReceivablePayable.Distributions[iDistIndex];
					if (oMasterUnappliedDist.DistTypeID == (int)CoARAPReceivablePayableDist.enumDistributionTypeID.ActualAmount &&
							oMasterUnappliedDist.GLTypeID == (int)CoARAPReceivablePayableDist.enumGLTypeID.UnappliedGL &&
							oMasterUnappliedDist.BranchID == iBranchID &&
							oMasterUnappliedDist.DivisionID == iDivisionID &&
							oMasterUnappliedDist.BalanceSheetGroupID == iMasterUnappliedDistBalanceSheetGroupID)
					{
						iMasterUnappliedDistIndex = iDistIndex;
						break;
					}
				}

				if (iMasterUnappliedDistIndex == DG.Utils.Consts.INDEX_INVALID)
				{
					#region Create new Distribution
					{
						oMasterUnappliedDist = new CoARAPReceivablePayableDist();
						oMasterUnappliedDist.BalanceSheetGroupID = iMasterUnappliedDistBalanceSheetGroupID;
						oMasterUnappliedDist.DivisionID = iDivisionID;
						oMasterUnappliedDist.BranchID = iBranchID;
						oMasterUnappliedDist.GLTypeID = (int)CoARAPReceivablePayableDist.enumGLTypeID.UnappliedGL;
						oMasterUnappliedDist.DistTypeID = (int)CoARAPReceivablePayableDist.enumDistributionTypeID.ActualAmount;
						oMasterUnappliedDist.GLID = iUnappliedGLID;
						oMasterUnappliedDist.ReceivablePayableID = this.ApplyToReceivablePayable.ID;
						// The new line starts with the net open amount, which is the new payment
						// minus the amount being unapplied.
						oMasterUnappliedDist.OpenAmount = cNewAppliedPaymentAmountToDistribute - cUnapplyAmount;
					}
					#endregion
				}
			}

			if (oUnApplyingApplications != null)
			{
				currency cSumOfAmounts = 0;
				int lngDistCount = Distributions.Count;
				for (int lngRemovedDistIndex = 0; lngRemovedDistIndex < oUnApplyingApplications.Count; lngRemovedDistIndex++)
				{
					CoARAPReceivablePayableApplicationDist oApplyingDist = oUnApplyingApplications[lngRemovedDistIndex];
					int iExistingMasterApplicationDistIndex = DG.Utils.Consts.INDEX_INVALID;
					// The search starts at lngDistCount, so only the reversing lines added during
					// this call are merged with each other. Removed applications that share a
					// master line, balance sheet group, Branch and Division are summed into a
					// single reversing line.
					for (int lngDistIndex = lngDistCount; lngDistIndex < Distributions.Count; lngDistIndex++)
					{
						if (Distributions[lngDistIndex].MasterReceivablePayableDistributionID == oApplyingDist.MasterReceivablePayableDistributionID &&
								Distributions[lngDistIndex].BalanceSheetGroupID == oApplyingDist.BalanceSheetGroupID &&
								Distributions[lngDistIndex].BranchID == oApplyingDist.BranchID &&
								Distributions[lngDistIndex].DivisionID == oApplyingDist.DivisionID)
						{
							iExistingMasterApplicationDistIndex = lngDistIndex;
							break;
						}
					}

					if (iExistingMasterApplicationDistIndex == DG.Utils.Consts.INDEX_INVALID)
					{
						var oMasterApplicationDist = new CoARAPReceivablePayableApplicationDist();

						oMasterApplicationDist.ApplyToReceivablePayableID = oMasterUnappliedDist.ReceivablePayableID;
						oMasterApplicationDist.ApplyToReceivablePayableDistribution = oMasterUnappliedDist;
						oMasterApplicationDist.ApplyToReceivablePayableDistributionID = oMasterUnappliedDist.ID;

						oMasterApplicationDist.ApplyToBalanceSheetGroupID = oMasterUnappliedDist.BalanceSheetGroupID;
						oMasterApplicationDist.ApplyToBalanceSheetGroupNumber = oMasterUnappliedDist.BalanceSheetGroupNumber;
						oMasterApplicationDist.ApplyToBalanceSheetGroupName = oMasterUnappliedDist.BalanceSheetGroupName;

						oMasterApplicationDist.ApplyToDivisionID = oMasterUnappliedDist.DivisionID;
						oMasterApplicationDist.ApplyToDivisionNumber = oMasterUnappliedDist.DivisionNumber;
						oMasterApplicationDist.ApplyToDivisionName = oMasterUnappliedDist.DivisionName;

						oMasterApplicationDist.ApplyToBranchID = oMasterUnappliedDist.BranchID;
						oMasterApplicationDist.ApplyToBranchNumber = oMasterUnappliedDist.BranchNumber;
						oMasterApplicationDist.ApplyToBranchName = oMasterUnappliedDist.BranchName;

						oMasterApplicationDist.BalanceSheetGroupID = oApplyingDist.BalanceSheetGroupID;
						oMasterApplicationDist.BalanceSheetGroupNumber = oApplyingDist.BalanceSheetGroupNumber;
						oMasterApplicationDist.BalanceSheetGroupName = oApplyingDist.BalanceSheetGroupName;

						oMasterApplicationDist.DivisionID = oApplyingDist.DivisionID;
						oMasterApplicationDist.DivisionNumber = oApplyingDist.DivisionNumber;
						oMasterApplicationDist.DivisionName = oApplyingDist.DivisionName;

						oMasterApplicationDist.BranchID = oApplyingDist.BranchID;
						oMasterApplicationDist.BranchNumber = oApplyingDist.BranchNumber;
						oMasterApplicationDist.BranchName = oApplyingDist.BranchName;

						oMasterApplicationDist.GLID = oMasterUnappliedDist.GLID;
						oMasterApplicationDist.GLTypeID = oMasterUnappliedDist.GLTypeID;

						oMasterApplicationDist.MasterReceivablePayableDistributionID = oApplyingDist.MasterReceivablePayableDistributionID;
						oMasterApplicationDist.MasterReceivablePayableID = oApplyingDist.MasterReceivablePayableID;
						oMasterApplicationDist.MasterReceivablePayableDistribution = oApplyingDist.MasterReceivablePayableDistribution;
						oMasterApplicationDist.ReceivablePayableDistribution = oMasterUnappliedDist;

						oMasterApplicationDist.ReversingDist = true;

						iExistingMasterApplicationDistIndex = Distributions.Count;
						Distributions.Add(oMasterApplicationDist);
						oMasterApplicationDist = null;
					}

					// Each reversing line carries the negated removed amount, which moves cash
					// back onto the unapplied line.
					Distributions[iExistingMasterApplicationDistIndex].Amount += -(oApplyingDist.Amount);
					Distributions[iExistingMasterApplicationDistIndex].TermDiscountBaseAmount += oApplyingDist.TermDiscountBaseAmount;

					cSumOfAmounts += -(oApplyingDist.Amount);

					oApplyingDist = null;
				}

				// The reversed amounts must add up to exactly the negated unapply amount.
				// Otherwise the caller's removed list and cUnapplyAmount disagree, and an
				// exception is thrown before anything else is changed.
				if (cSumOfAmounts != -cUnapplyAmount)
				{
					throw new AssertionFailedException("CoARAPReceivablePayableApplication.DistributeAmountToMasterUnappliedDistribution: cSumOfAmounts != cAmountToDistribute");
				}
			}
			if (AtLeastOneNewAppliedPaymentExists == true)
			{
				Distributions.Add(oMasterUnappliedDist.CreateApplicationDistributionFromMe(cNewAppliedPaymentAmountToDistribute, oMasterUnappliedDist, bSetMasterIDs));
			}

			// Amount changes by the net effect: the new payment applied minus the cash returned to
			// unapplied.
			this.Amount += cNewAppliedPaymentAmountToDistribute - cUnapplyAmount;

			// This flag marks the application as one aimed at the master unapplied distribution,
			// so later code can tell the unapply case apart.
			this.IsAApplyToMasterUnappliedApplication = true;

			oMasterUnappliedDist = null;
		}

		/// <summary>
		/// Distribute an amount to the Master Unapplied distribution when Unapplying a Payment.
		/// </summary>
		/// <param name="iBranchID">BranchID to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="iDivisionID">DivisionID to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="iUnappliedGLID">UnappliedGL to post to the distribution, indicates the type of Unapplied cash</param>
		/// <param name="cUnapplyAmount">Amount of the cash which is being Unapplied, so we need to add this back to the Unapplied Dist.</param>
		/// <param name="oUnApplyingApplications">The Application distributions which were removed, these we need to come back to the Master Distributions on an Unapply and bump the Unapplied amounts back up, and we need to do it the way it was removed.</param>
		public void ReDistributeUnApplyAmountsBackToMasterDistributions(int iBranchID, int iDivisionID, int iUnappliedGLID, currency cUnapplyAmount, List<CoARAPReceivablePayableApplicationDist> oUnApplyingApplications)
		{
			currency cSumOfAmounts = 0;

			for (int lngRemovedDistIndex = 0; lngRemovedDistIndex < oUnApplyingApplications.Count; lngRemovedDistIndex++)
			{
				CoARAPReceivablePayableApplicationDist oApplyingDist = oUnApplyingApplications[lngRemovedDistIndex];

				int iExistingMasterApplicationDistIndex = DG.Utils.Consts.INDEX_INVALID;
				for (int lngDistIndex = 0; lngDistIndex < ApplyToReceivablePayable.Distributions.Count; lngDistIndex++)
				{
					if (ApplyToReceivablePayable.Distributions[lngDistIndex].MasterReceivablePayableDistributionID == oApplyingDist.MasterReceivablePayableDistributionID &&
							ApplyToReceivablePayable.Distributions[lngDistIndex].BalanceSheetGroupID == oApplyingDist.BalanceSheetGroupID &&
							ApplyToReceivablePayable.Distributions[lngDistIndex].BranchID == oApplyingDist.BranchID &&
							ApplyToReceivablePayable.Distributions[lngDistIndex].DivisionID == oApplyingDist.DivisionID)
					{
						iExistingMasterApplicationDistIndex = lngDistIndex;
						break;
					}
				}

				// This assumes a matching distribution exists on the apply-to transaction. If none
				// is found, the index stays INDEX_INVALID and is used as it is.
				var oDistToUnapply = ApplyToReceivablePayable.Distributions[iExistingMasterApplicationDistIndex];

				var oMasterApplicationDist = new CoARAPReceivablePayableApplicationDist();

				oMasterApplicationDist.ApplyToReceivablePayableID = oDistToUnapply.ReceivablePayableID;
				oMasterApplicationDist.ApplyToReceivablePayableDistribution = oDistToUnapply;
				oMasterApplicationDist.ApplyToReceivablePayableDistributionID = oDistToUnapply.ID;

				oMasterApplicationDist.ApplyToBalanceSheetGroupID = oDistToUnapply.BalanceSheetGroupID;
				oMasterApplicationDist.ApplyToBalanceSheetGroupNumber = oDistToUnapply.BalanceSheetGroupNumber;
				oMasterApplicationDist.ApplyToBalanceSheetGroupName = oDistToUnapply.BalanceSheetGroupName;

				oMasterApplicationDist.ApplyToDivisionID = oDistToUnapply.DivisionID;
				oMasterApplicationDist.ApplyToDivisionNumber = oDistToUnapply.DivisionNumber;
				oMasterApplicationDist.ApplyToDivisionName = oDistToUnapply.DivisionName;

				oMasterApplicationDist.ApplyToBranchID = oDistToUnapply.BranchID;
				oMasterApplicationDist.ApplyToBranchNumber = oDistToUnapply.BranchNumber;
				oMasterApplicationDist.ApplyToBranchName = oDistToUnapply.BranchName;

				oMasterApplicationDist.BalanceSheetGroupID = oApplyingDist.BalanceSheetGroupID;
				oMasterApplicationDist.BalanceSheetGroupNumber = oApplyingDist.BalanceSheetGroupNumber;
				oMasterApplicationDist.BalanceSheetGroupName = oApplyingDist.BalanceSheetGroupName;

				oMasterApplicationDist.DivisionID = oApplyingDist.DivisionID;
				oMasterApplicationDist.DivisionNumber = oApplyingDist.DivisionNumber;
				oMasterApplicationDist.DivisionName = oApplyingDist.DivisionName;

				oMasterApplicationDist.BranchID = oApplyingDist.BranchID;
				oMasterApplicationDist.BranchNumber = oApplyingDist.BranchNumber;
				oMasterApplicationDist.BranchName = oApplyingDist.BranchName;

				oMasterApplicationDist.GLID = oDistToUnapply.GLID;
				oMasterApplicationDist.GLTypeID = oDistToUnapply.GLTypeID;

				oMasterApplicationDist.MasterReceivablePayableDistributionID = oApplyingDist.MasterReceivablePayableDistributionID;
				oMasterApplicationDist.MasterReceivablePayableID = oApplyingDist.MasterReceivablePayableID;
				oMasterApplicationDist.MasterReceivablePayableDistribution = oApplyingDist.MasterReceivablePayableDistribution;
				oMasterApplicationDist.ReceivablePayableDistribution = oDistToUnapply;

				oMasterApplicationDist.ReversingDist = true;

				oMasterApplicationDist.Amount -= (oApplyingDist.Amount);
				oMasterApplicationDist.TermDiscountBaseAmount = oApplyingDist.TermDiscountBaseAmount;

				cSumOfAmounts -= (oApplyingDist.Amount);

				Distributions.Add(oMasterApplicationDist);
				oMasterApplicationDist = null;

				oApplyingDist = null;
			}

			if (cSumOfAmounts != -cUnapplyAmount)
			{
				throw new AssertionFailedException("CoARAPReceivablePayableApplication.DistributeAmountToMasterUnappliedDistribution: cSumOfAmounts != cAmountToDistribute");
			}

			// Amount is replaced rather than added to, so any earlier Amount on this application
			// is discarded.
			this.Amount = -cUnapplyAmount;
		}

		/// <summary>
		/// Assigns the values from one OldReceivablePayableApplication to our member variables - there are no transaction to transaction Properties that belong to the ApplicationDistribution
		/// </summary>
		/// <param name="oRVal"></param>
		public void Assign(CoARAPReceivablePayableApplication oRVal)
		{
			this.ReceivablePayableID = oRVal.ReceivablePayableID;
			this.MasterReceivablePayableID = oRVal.MasterReceivablePayableID;
			this.ApplyToReceivablePayableID = oRVal.ApplyToReceivablePayableID;
			this.ApplyToTransactionTypeID = oRVal.ApplyToTransactionTypeID;
			this.ApplyToBaseTypeID = oRVal.ApplyToBaseTypeID;
			this.TermDiscount = oRVal.TermDiscount;
			// Setting this goes through the property setter, which would push the value to
			// distributions. At this point Distributions holds only whatever was there before, and
			// the copied lines below take their own values.
			this.TermDiscountDeptID = oRVal.TermDiscountDeptID;
			this.TermDiscountGLID = oRVal.TermDiscountGLID;
			this.Amount = oRVal.Amount;
			this.TaxAdjustment = oRVal.TaxAdjustment;
			this.SalesTaxCreditMemo = oRVal.SalesTaxCreditMemo;
			// The cached apply-to transaction is shared with the source, not copied. The
			// distribution methods change its lines' temporary open amounts, so those changes show
			// up on both objects.
			this._oApplyToReceivablePayable = oRVal._oApplyToReceivablePayable;

			this.IsAApplyToMasterUnappliedApplication = oRVal.IsAApplyToMasterUnappliedApplication;

			this.ApplyToID = oRVal.ApplyToID;
			this.ApplyToReferenceNumber = oRVal.ApplyToReferenceNumber;
			this.ApplyToDueDate = oRVal.ApplyToDueDate;
			this.ApplyToTermDiscDate = oRVal.ApplyToTermDiscDate;
			this.ApplyToOpenAmount = oRVal.ApplyToOpenAmount;
			this.ApplyToGLID = oRVal.ApplyToGLID;

			// Distributions are appended to the existing list, not replacing it, so an application
			// that already has lines ends up with both sets. Clone starts empty, so it gets an
			// exact copy.
			for (int lngDistIndex = 0; lngDistIndex < oRVal.Distributions.Count; lngDistIndex++)
			{
				var oSourceDist = oRVal.Distributions[lngDistIndex];
				var oNewDist = new CoARAPReceivablePayableApplicationDist();
				oNewDist.ReceivablePayableApplicationID = oSourceDist.ReceivablePayableApplicationID;

				oNewDist.ApplyToReceivablePayableID = oSourceDist.ApplyToReceivablePayableID;
				oNewDist.ApplyToReceivablePayableDistribution = oSourceDist.ApplyToReceivablePayableDistribution;
				oNewDist.ApplyToReceivablePayableDistributionID = oSourceDist.ApplyToReceivablePayableDistributionID;

				oNewDist.ApplyToBalanceSheetGroupID = oSourceDist.ApplyToBalanceSheetGroupID;
				oNewDist.ApplyToBalanceSheetGroupNumber = oSourceDist.ApplyToBalanceSheetGroupNumber;
				oNewDist.ApplyToBalanceSheetGroupName = oSourceDist.ApplyToBalanceSheetGroupName;

				oNewDist.ApplyToDivisionID = oSourceDist.ApplyToDivisionID;
				oNewDist.ApplyToDivisionNumber = oSourceDist.ApplyToDivisionNumber;
				oNewDist.ApplyToDivisionName = oSourceDist.ApplyToDivisionName;

				oNewDist.ApplyToBranchID = oSourceDist.ApplyToBranchID;
				oNewDist.ApplyToBranchNumber = oSourceDist.ApplyToBranchNumber;
				oNewDist.ApplyToBranchName = oSourceDist.ApplyToBranchName;

				oNewDist.BalanceSheetGroupID = oSourceDist.BalanceSheetGroupID;
				oNewDist.BalanceSheetGroupNumber = oSourceDist.BalanceSheetGroupNumber;
				oNewDist.BalanceSheetGroupName = oSourceDist.BalanceSheetGroupName;

				oNewDist.DivisionID = oSourceDist.DivisionID;
				oNewDist.DivisionNumber = oSourceDist.DivisionNumber;
				oNewDist.DivisionName = oSourceDist.DivisionName;

				oNewDist.BranchID = oSourceDist.BranchID;
				oNewDist.BranchNumber = oSourceDist.BranchNumber;
				oNewDist.BranchName = oSourceDist.BranchName;

				oNewDist.Amount = oSourceDist.Amount;
				oNewDist.TermDiscount = oSourceDist.TermDiscount;
				oNewDist.GLID = oSourceDist.GLID;
				oNewDist.GLTypeID = oSourceDist.GLTypeID;
				oNewDist.TermDiscountGLID = oSourceDist.TermDiscountGLID;
				oNewDist.TermDiscountDeptID = oSourceDist.TermDiscountDeptID;
				oNewDist.MasterReceivablePayableDistributionID = oSourceDist.MasterReceivablePayableDistributionID;

				oNewDist.MasterReceivablePayableID = oSourceDist.MasterReceivablePayableID;
				oNewDist.MasterReceivablePayableDistribution = oSourceDist.MasterReceivablePayableDistribution;

				this.Distributions.Add(oNewDist);
			}
		}

		/// <summary>
		/// For the loaded Application's ApplyTo Invoice, this calculates the payment due according to the ApplyTo Invoice schedule
		/// </summary>
		/// <param name="bIsDue">Out parameter to determine whether the ApplyTo Invoice is past due</param>
		public void CalcInstallmentAmountsFromApplyToReceivablePayable(out bool bIsDue)
		{
			if (this.ApplyToReceivablePayable.Schedule.Payments.Count > 0)
			{
				// The apply-to Amount is stored with the opposite sign to OpenAmount, so the total
				// applied equals the negated Amount minus what is still open.
				TotalAppliedToMe = (currency)(-this.ApplyToReceivablePayable.Amount) - this.ApplyToOpenAmount;

				var schedule = this.ApplyToReceivablePayable.Schedule;
				// The payments are sorted by date in place, which reorders the shared Schedule.
				// The NthPayment filters below assume that installment numbers follow the date
				// order.
				schedule.Payments.Sort((CoARAPSchedulePayment payment1, CoARAPSchedulePayment payment2) => payment1.Date.CompareTo(payment2.Date));
				// The current installment is the first one due today or later. Everything
				// scheduled up to it, minus what has been applied, is the total due, floored at
				// zero. If every date has passed, the whole open amount counts as due.
				var scheduledPayment = schedule.Payments.FirstOrDefault(p => DateTime.Now.Date <= p.Date.Date);
				if (scheduledPayment != null)
				{
					this.TotalPaymentDue = (currency)schedule.Payments.Where((p) => p.NthPayment <= scheduledPayment.NthPayment).Sum((p) => (double)p.Amount) - TotalAppliedToMe;
					if (this.TotalPaymentDue < 0)
					{
						this.TotalPaymentDue = 0;
					}

					// Only the part of the current installment that is still unpaid counts as
					// current. The rest of TotalPaymentDue is past due.
					this.CurrentPaymentDue = (currency)Math.Min((double)scheduledPayment.Amount, (double)this.TotalPaymentDue);
				}
				else
				{
					this.TotalPaymentDue = this.ApplyToOpenAmount;
				}

				this.PastDue = this.TotalPaymentDue - this.CurrentPaymentDue;

				// The first schedule payment whose running total (all installments up to and
				// including it) exceeds what has already been applied is the earliest one not
				// fully covered. For example, with installments of 100, 100 and 100 and 150
				// applied, the running totals are 100, 200 and 300, so the second installment's
				// date becomes the ScheduledDueDate. If everything is covered, ScheduledDueDate
				// keeps its previous value.
				var overdue = schedule.Payments.Where(p => schedule.Payments.Where(p2 => p2.NthPayment <= p.NthPayment).Sum(p2 => (double)p2.Amount) > TotalAppliedToMe).FirstOrDefault();
				if (overdue != null)
				{
					this.ScheduledDueDate = overdue.Date;
				}

				bIsDue = (this.CurrentPaymentDue > 0 || this.PastDue > 0) ? true : false;
			}
			else
			{
				// With no schedule, any non-zero open amount counts as due, whether it is positive
				// or negative.
				bIsDue = (this.ApplyToOpenAmount != 0) ? true : false;
			}
		}

		/// <summary>
		/// For the loaded Application's ApplyTo Invoice, this calculates the payment due by the next check run
		/// </summary>
		/// <param name="nextCheckRunDate">The date of the next check run</param>
		public void CalcNextCheckRunDueFromApplyToReceivablePayable(DateTime nextCheckRunDate)
		{
			this.NextCheckRunDue = 0;

			if (this.ApplyToReceivablePayable.Schedule.Payments.Count > 0)
			{
				var schedule = this.ApplyToReceivablePayable.Schedule;
				schedule.Payments.Sort((CoARAPSchedulePayment payment1, CoARAPSchedulePayment payment2) => payment1.Date.CompareTo(payment2.Date));
				// This picks the last installment dated on or before the check run. What is due is
				// everything scheduled up to that installment, minus TotalAppliedToMe, floored at
				// zero. This relies on TotalAppliedToMe having been set first, by
				// CalcInstallmentAmountsFromApplyToReceivablePayable.
				var scheduledPayment = schedule.Payments.LastOrDefault(p => nextCheckRunDate >= p.Date.Date);
				if (scheduledPayment != null)
				{
					this.NextCheckRunDue = (currency)schedule.Payments.Where((p) => p.NthPayment <= scheduledPayment.NthPayment).Sum((p) => (double)p.Amount) - TotalAppliedToMe;
					if (this.NextCheckRunDue < 0)
					{
						this.NextCheckRunDue = 0;
					}
				}
			}
		}
		#endregion		// other methods

		#endregion		// methods

		#region Constructors
		public CoARAPReceivablePayableApplication() { }
		#endregion		//	Constructors

		#region cloning
		/// <summary>
		/// Clone builds a new application and copies this one into it through Assign, including the
		/// shared apply-to transaction reference.
		/// </summary>
		public CoARAPReceivablePayableApplication Clone()
		{
			CoARAPReceivablePayableApplication oClone = null;

			oClone = new CoARAPReceivablePayableApplication();

			oClone.Assign(this);

			return oClone;
		}
        #endregion  //  cloning

		#region Destructors	
		#endregion		// Destructors
	}

}
