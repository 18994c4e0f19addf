/*
 * Splits a group's billed Amount and DiscAmount into distribution lines in Distributions, one per
 * fraction row that is either read from the database or copied from a passed-in list. The base
 * path picks billing or accrual GL accounts for each line and sets its amount to the rounded
 * fraction of Amount. For base-type lines it can also apply a last-cycle true-up through the
 * injected billing-cycle object. The overage path prices lines whose method matches
 * SUBSEQ_BILLING_BASED_ON_BillableCopies from BillableCopies, and the other lines from what is
 * left of Amount. Both paths put the rounding remainder on one line, and both throw an
 * InformationalException naming the code when the database has no rows. The group's properties
 * must be set before a Populate call, because each line copies branch, division, tax and location
 * values from them.
 */
using System;
using DG.DB;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using static DG.DB.Utils.Basic;
using static DG.Utils.Consts;

namespace DG.EA.BL {
  /// <summary>
  /// Each Populate call appends to Distributions and never clears it, so the remainder corrections
  /// at the end of each method index into whatever the collection already holds.
  /// </summary>
  public class CoSCBillingDistributionGroup : ICoCollectable  {
    #region member variables
    /// <summary>
    /// Passed to Strings.MessageStringGet as the scope under which the error message keys are
    /// looked up.
    /// </summary>
    const string ME_NAME = "CoSCBillingDistributionGroup";
    const int DEFAULT_DISTRIBUTION_METHOD = 1;
    /// <summary>
    /// Evaluates to 2; overage rows whose DistributionMethodID equals it are priced from
    /// BillableCopies instead of from Amount.
    /// </summary>
    const int SUBSEQ_BILLING_BASED_ON_BillableCopies = (DEFAULT_DISTRIBUTION_METHOD + 1);
    /// <summary>
    /// Only AdjustAccrualBaseAmountForLastBillingCycle uses this field, to fetch billed and accrued
    /// totals for the true-up.
    /// </summary>
    private Interfaces.ISCBillingCycle _SCBillingCycle;
    #endregion //member variables
    #region properties
    /// <summary>
    /// Fallback branch for a line whose distribution row has a branch of 0.
    /// </summary>
    public int BranchID { get; set; } = IDNull;
    /// <summary>
    /// Fallback division for a line whose distribution row has a division of 0.
    /// </summary>
    public int DivisionID { get; set; } = IDNull;
    public int BalanceSheetGroupID { get; set; } = IDNull;
    /// <summary>
    /// Selects the rows of SCContractBaseDistCodeDetails in the base path; the overage path also
    /// copies it onto each line as DistCodeID.
    /// </summary>
    public int BaseDistributionCodeID { get; set; } = IDNull;
    public int BaseLevel { get; set; }
    /// <summary>
    /// Selects the rows of SCContractOverageTypeDetails in the overage path.
    /// </summary>
    public int OverageDistributionCodeID { get; set; } = IDNull;
    public int BaseLevelRecordID { get; set; } = IDNull;
    public int TaxCodeID { get; set; } = IDNull;
    public int TaxExemptCodeID { get; set; }
    public bool Taxable { get; set; }
    /// <summary>
    /// Defaults to -1 rather than IDNull; both paths copy it unchanged onto each line.
    /// </summary>
    public int LocationID { get; set; } = -1;
    public string Address { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Zip { get; set; } = string.Empty;
    public string County { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    /// <summary>
    /// Total the base lines are made to sum to; the overage path splits whatever part of it remains
    /// after the copies-based lines.
    /// </summary>
    public currency Amount { get; set; } = 0;
    public currency DiscAmount { get; set; } = 0;
    public currency PrincipalAmount { get; set; } = 0;
    public currency InterestAmount { get; set; } = 0;
    /// <summary>
    /// Multiplied by a row's Distribution for copies-based overage lines. For example, 1000 copies
    /// at 0.02 gives 20.
    /// </summary>
    public double BillableCopies { get; set; }
    /// <summary>
    /// Filters the base query by BaseDistCodeDetailTypeID and decides the GL choice. enPrincipal
    /// always uses the billing GL, and only enBase lines get the true-up.
    /// </summary>
    public CoSCContractBaseDistributionDetail.enumDistCodeDetailType DistCodeDetailTypeID { get; set; } = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase;
    /// <summary>
    /// For non-principal base lines, true selects the Accrual GL, department and discount GL
    /// instead of the Billing ones.
    /// </summary>
    public bool Accrual { get; set; }
    public bool RemoveIfAmountIsZero { get; set; }

    /// <summary>
    /// Output of the Populate methods; index 0, or the first non-copies index in the overage path,
    /// absorbs rounding differences.
    /// </summary>
    public CoSCBillingDistributionList Distributions { get; set; } = new CoSCBillingDistributionList();
    #endregion //properties
    #region public methods

    /// <summary>
    /// Retrieve the base distributions for the distribution code.
    /// It uses the BaseDistributionCodeID from the oBillingContract and inserts the resulting
    /// distributions in the Distributions collection.
    /// </summary>
    /// <param name="oBillingContract"></param>
    public void PopulateBaseDistributions(CoSCBillingContract oBillingContract) {
      // A null list makes the overload read the fraction rows from the database.
      PopulateBaseDistributions(oBillingContract, null);
    }

    /// <summary>
    /// Builds a default SCBillingCycle so the true-up has a source for its totals.
    /// </summary>
    public CoSCBillingDistributionGroup() : this(new SCBillingCycle()) {
    }

    #endregion //public methods
    #region public internal functions

    /// <summary>
    /// Lets a caller supply any ISCBillingCycle as the source of the billed and accrued totals used
    /// by the true-up.
    /// </summary>
    internal CoSCBillingDistributionGroup(Interfaces.ISCBillingCycle scBillingCycle) {
      _SCBillingCycle = scBillingCycle;
    }

    /// <summary>
    /// Retrieve the base distributions for the distribution code.
    /// If oDistributions is null it uses the BaseDistributionCodeID and inserts the resulting
    /// distributions in the Distributions collection.
    /// Otherwise it uses the passed in distributions to calculate the amounts for this collection
    /// </summary>
    /// <param name="oBillingContract"></param>
    /// <param name="oDistributions"></param>
    public void PopulateBaseDistributions(CoSCBillingContract oBillingContract, CoSCBillingDistributionList oDistributions) {
      Results oResults = null;
      CoSCBillingDistribution oBilling = null;
      currency curDistributed = 0;
      currency curDistributedDisc = 0;

      // Null means the fraction rows come from SCContractBaseDistCodeDetails for this code and
      // detail type; otherwise the passed list's fractions and GL accounts are reused with this
      // group's amounts.
      if (oDistributions == null) {
        SQLString sqlRetrieveDistribution = new SQLString();
        sqlRetrieveDistribution.Append("SELECT BillingGLID, BillingDeptID, AccrualGLID, AccrualDeptID, Distribution, BillingDiscGLID, AccrualDiscGLID, TaxFlag, TaxFlagID, BillingBranchID, BillingDivisionID ");
        sqlRetrieveDistribution.Append("FROM SCContractBaseDistCodeDetails ");
        sqlRetrieveDistribution.Append("WHERE BaseDistributionCodeID = [@DistributionCodeID] AND BaseDistCodeDetailTypeID = [@DistCodeDetailTypeID] ");
        // Largest fraction first, so Distributions[0], which later takes the rounding remainder,
        // is the largest share when the collection started empty.
        sqlRetrieveDistribution.Append("ORDER BY Distribution DESC");
        sqlRetrieveDistribution.addInt("@DistributionCodeID", this.BaseDistributionCodeID);
        sqlRetrieveDistribution.addInt("@DistCodeDetailTypeID", (int)this.DistCodeDetailTypeID);

        // A false result skips the loop and goes to the else branch, which looks up the code name
        // and throws.
        if (Connection.ExecuteSQLStringWithRs(sqlRetrieveDistribution, out oResults)) {
          while (oResults.HasMoreRecords()) {
            oBilling = new CoSCBillingDistribution();

            oBilling.BillingGLID = oResults.FieldValueInt("BillingGLID");
            oBilling.BillingDeptID = oResults.NZFieldValueInt("BillingDeptID");
            oBilling.BillingDiscGLID = oResults.NZFieldValueInt("BillingDiscGLID");
            oBilling.AccrualGLID = oResults.NZFieldValueInt("AccrualGLID");
            oBilling.AccrualDeptID = oResults.NZFieldValueInt("AccrualDeptID");
            oBilling.AccrualDiscGLID = oResults.NZFieldValueInt("AccrualDiscGLID");

            oBilling.DistCodeDetailTypeID = this.DistCodeDetailTypeID;

            // Determine the GLID to use for distribution
            // If principal or we are not supposed to accrual then just use the billing GL.
            // 
            if (this.DistCodeDetailTypeID != CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enPrincipal) {
              // Accrual is required to have an accrual GL on every row. If one is IDNull, the code
              // name is fetched and the message differs for base and other detail types.
              if (this.Accrual) {
                if (oBilling.AccrualGLID == IDNull) {
                  sqlRetrieveDistribution = new SQLString();
                  sqlRetrieveDistribution.Append("SELECT BaseDistributionCode FROM SCContractBaseDistCodes ");
                  sqlRetrieveDistribution.Append("WHERE BaseDistributionCodeID = [@DistributionCodeID] ");
                  sqlRetrieveDistribution.addInt("@DistributionCodeID", this.BaseDistributionCodeID);
                  string distributionCodeName = Connection.GetSingleDBValueNZString(sqlRetrieveDistribution.getSQLString());

                  if (this.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase) {
                    throw new InformationalException(Strings.MessageStringGet(ME_NAME, "TheBaseDistributionCodeXXXOnContractXXXIsNotSetToUseAccruals", new object[] { distributionCodeName, oBillingContract.ContractNumber }));
                  } else {
                    throw new InformationalException(Strings.MessageStringGet(ME_NAME, "TheLeaseDistributionCodeXXXOnContractXXXIsNotSetToUseAccruals", new object[] { distributionCodeName, oBillingContract.ContractNumber, CoSCContractBaseDistributionDetail.GetTextForDistCodeDetailType(this.DistCodeDetailTypeID) }));
                  }
                }
                // Posting GL, department and discount GL all switch together to the accrual set.
                oBilling.GLID = oBilling.AccrualGLID;
                oBilling.DeptID = oBilling.AccrualDeptID;
                oBilling.DiscGLID = oBilling.AccrualDiscGLID;
                oBilling.Accrual = true;
              } else {
                oBilling.GLID = oBilling.BillingGLID;
                oBilling.DeptID = oBilling.BillingDeptID;
                oBilling.DiscGLID = oBilling.BillingDiscGLID;
                oBilling.Accrual = false;
              }
            } else {
              // Principal will use just the billing GL ID for both as they may not be configured differently.
              oBilling.AccrualGLID = oBilling.BillingGLID;
              // A principal line keeps only the billing GL, mirrored into AccrualGLID, and clears
              // the department and discount accounts.
              oBilling.AccrualDeptID = IDNull;
              oBilling.AccrualDiscGLID = IDNull;
              // we use the billing GL ID for both GL ID's as the will split out into accrual and billing GLID as applicable.
              oBilling.GLID = oBilling.BillingGLID;
              oBilling.DeptID = IDNull;
              oBilling.DiscGLID = IDNull;
              oBilling.Accrual = false;
            }

            // Fraction of Amount and DiscAmount that this line receives.
            oBilling.Distribution = oResults.FieldValueDouble("Distribution");
            oBilling.TaxFlagID = oResults.FieldValueInt("TaxFlagID");
            oBilling.TaxFlag = oResults.FieldValueInt("TaxFlag");
            oBilling.DistCodeID = this.BaseDistributionCodeID;

            oBilling.TaxCodeID = TaxCodeID;
            oBilling.TaxExemptCodeID = TaxExemptCodeID;
            oBilling.Taxable = Taxable;

            oBilling.LocationID = LocationID;
            oBilling.Address = Address;
            oBilling.City = City;
            oBilling.State = State;
            oBilling.Zip = Zip;
            oBilling.County = County;
            oBilling.Country = Country;

            oBilling.DistributionBranchID = (int)oResults.NZFieldValueInt("BillingBranchID");
            // A nonzero branch on the row overrides the group's. For example, a row branch of 0
            // with BranchID 7 gives 7.
            oBilling.BranchID = (oBilling.DistributionBranchID != 0) ? oBilling.DistributionBranchID : this.BranchID;
            oBilling.DistributionDivisionID = (int)oResults.NZFieldValueInt("BillingDivisionID");
            oBilling.DivisionID = (oBilling.DistributionDivisionID != 0) ? oBilling.DistributionDivisionID : this.DivisionID;
            // The balance sheet group depends on the resolved branch and division pair, so it must
            // be looked up after both overrides.
            oBilling.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBilling.BranchID, oBilling.DivisionID, "SCQBillingBases");

            oBilling.BaseLevel = this.BaseLevel;

            // For example, with Amount 100 and three rows of 0.3333, each line rounds to 33.33;
            // the 0.01 shortfall is fixed after the loop.
            oBilling.Amount = Numeric.RoundCurrency((currency)(oResults.FieldValueDouble("Distribution") * this.Amount));
            //Make modification to distribution amounts in base when there are still previous incomplete billing cycles...
            if (oBillingContract.DoLastAccrualCycleTrueUp && (oBilling.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase)) {
              // The true-up totals are keyed by the billing GL and the resolved branch, not by the
              // posting GLID chosen above.
              oBilling.Amount = (currency)AdjustAccrualBaseAmountForLastBillingCycle(oBilling.BillingGLID, oBilling.BranchID, oBillingContract.ContractID, oBilling.Amount, oBillingContract.AccrualBaseFromDate, oBillingContract.AccrualBaseToDate, oBillingContract.BaseFromDate, oBillingContract.BaseToDate, oBillingContract.StartDateEx, oBillingContract.ExpDateEx, oBillingContract.Terminated);
            }
            // The discount share is never trued up; it is just the rounded fraction of DiscAmount.
            oBilling.DiscAmount = Numeric.RoundCurrency((currency)(oResults.FieldValueDouble("Distribution") * this.DiscAmount));
            // The running totals include any true-up change, so the correction after the loop
            // pulls the total back to Amount.
            curDistributed += oBilling.Amount;
            curDistributedDisc += oBilling.DiscAmount;

            this.Distributions.Add(oBilling);

            oBilling = null;

            oResults.MoveNext();
          }
        } else {
          // There are no distributions so check for it before and throw a useful message.
          sqlRetrieveDistribution = new SQLString();
          sqlRetrieveDistribution.Append("SELECT BaseDistributionCode FROM SCContractBaseDistCodes ");
          sqlRetrieveDistribution.Append("WHERE BaseDistributionCodeID = [@DistributionCodeID] ");
          sqlRetrieveDistribution.addInt("@DistributionCodeID", this.BaseDistributionCodeID);
          string distributionCodeName = Connection.GetSingleDBValueNZString(sqlRetrieveDistribution.getSQLString());
          if (this.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase) {
            throw new InformationalException(Strings.MessageStringGet(ME_NAME, "TheBaseDistributionCodeXXXOnContractXXXIsMissingStandardDistributions", new object[] { distributionCodeName, oBillingContract.ContractNumber }));
          } else {
            throw new InformationalException(Strings.MessageStringGet(ME_NAME, "TheLeaseDistributionCodeXXXOnContractXXXIsMissingTheYYYDistributions", new object[] { distributionCodeName, oBillingContract.ContractNumber, CoSCContractBaseDistributionDetail.GetTextForDistCodeDetailType(this.DistCodeDetailTypeID) }));
          }
        }

        // Reached only after the loop has read every row; the no-rows branch throws before it.
        Connection.CloseResults(oResults);
      } else {
        // Builds a parallel set of lines from the passed list's GL accounts, fractions and tax
        // flags, but with this group's amounts, location and tax codes.
        for (int i = 0; i < oDistributions.Count; i++) {
          oBilling = new CoSCBillingDistribution();

          oBilling.BillingGLID = oDistributions[i].BillingGLID;
          oBilling.BillingDeptID = oDistributions[i].BillingDeptID;
          oBilling.BillingDiscGLID = oDistributions[i].BillingDiscGLID;
          oBilling.AccrualGLID = oDistributions[i].AccrualGLID;
          oBilling.AccrualDeptID = oDistributions[i].AccrualDeptID;
          oBilling.AccrualDiscGLID = oDistributions[i].AccrualDiscGLID;

          oBilling.DistCodeDetailTypeID = this.DistCodeDetailTypeID;

          // Determine the GLID to use for distribution
          // If principal or we are not supposed to accrual then just use the billing GL.
          // 
          if (this.DistCodeDetailTypeID != CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enPrincipal) {
            if (this.Accrual) {
              // The accrual accounts are taken from the source line as they are; this path makes
              // no IDNull check on them.
              oBilling.GLID = oDistributions[i].AccrualGLID;
              oBilling.DeptID = oDistributions[i].AccrualDeptID;
              oBilling.DiscGLID = oDistributions[i].AccrualDiscGLID;
              oBilling.Accrual = true;
            } else {
              oBilling.GLID = oDistributions[i].BillingGLID;
              oBilling.DeptID = oDistributions[i].BillingDeptID;
              oBilling.DiscGLID = oDistributions[i].BillingDiscGLID;
              oBilling.Accrual = false;
            }
          } else {
            // Principal will use just the billing GL ID for both as they may not be configured differently.
            oBilling.AccrualGLID = oDistributions[i].BillingGLID;
            oBilling.AccrualDeptID = IDNull;
            oBilling.AccrualDiscGLID = IDNull;
            // The billing department is cleared here as well, so principal lines carry only the
            // billing GL.
            oBilling.BillingGLID = oDistributions[i].BillingGLID;
            oBilling.BillingDeptID = IDNull;
            // we use the billing GL ID for both GL ID's as the will split out into accrual and billing GLID as applicable.
            oBilling.GLID = oBilling.BillingGLID;
            oBilling.DeptID = IDNull;
            oBilling.Accrual = false;
          }

          oBilling.Distribution = oDistributions[i].Distribution;
          oBilling.TaxFlagID = oDistributions[i].TaxFlagID;
          oBilling.TaxFlag = oDistributions[i].TaxFlag;
          oBilling.DistCodeID = this.BaseDistributionCodeID;

          oBilling.TaxCodeID = TaxCodeID;
          oBilling.TaxExemptCodeID = TaxExemptCodeID;
          oBilling.Taxable = Taxable;

          oBilling.LocationID = LocationID;
          oBilling.Address = Address;
          oBilling.City = City;
          oBilling.State = State;
          oBilling.Zip = Zip;
          oBilling.County = County;
          oBilling.Country = Country;

          // The branch and division overrides come from the source line's DistributionBranchID and
          // DistributionDivisionID, with the same zero fallback as the database path.
          oBilling.BranchID = oDistributions[i].DistributionBranchID != 0 ? oDistributions[i].DistributionBranchID : this.BranchID;
          oBilling.DivisionID = oDistributions[i].DistributionDivisionID != 0 ? oDistributions[i].DistributionDivisionID : this.DivisionID;
          oBilling.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBilling.BranchID, oBilling.DivisionID, "SCQBillingBases");

          oBilling.BaseLevel = this.BaseLevel;

          // Same rounded fraction times Amount as the database path, so both paths split the same
          // Amount in the same way.
          oBilling.Amount = Numeric.RoundCurrency((currency)(oDistributions[i].Distribution * this.Amount));
          //Make modification to distribution amounts in base when there are still previous incomplete billing cycles...
          //Check to see if we have a prior incomplete cycle and configured to true up...
          if (oBillingContract.DoLastAccrualCycleTrueUp && (oBilling.DistCodeDetailTypeID == CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase)) {
            oBilling.Amount = (currency)AdjustAccrualBaseAmountForLastBillingCycle(oBilling.BillingGLID, oBilling.BranchID, oBillingContract.ContractID, oBilling.Amount, oBillingContract.AccrualBaseFromDate, oBillingContract.AccrualBaseToDate, oBillingContract.BaseFromDate, oBillingContract.BaseToDate, oBillingContract.StartDateEx, oBillingContract.ExpDateEx, oBillingContract.Terminated);
          }
          oBilling.DiscAmount = Numeric.RoundCurrency((currency)(oDistributions[i].Distribution * this.DiscAmount));

          curDistributed += oBilling.Amount;
          curDistributedDisc += oBilling.DiscAmount;

          this.Distributions.Add(oBilling);

          oBilling = null;
        }
      }

      // Makes the lines sum exactly to Amount, true-up included, when Distributions started empty.
      // For example, 33.33 × 3 = 99.99 against 100 adds 0.01 to index 0.
      if (curDistributed != this.Amount) {
        this.Distributions[0].Amount += (this.Amount - curDistributed);
      }
      // Same correction for the discount: the first line takes DiscAmount minus the sum of rounded
      // discount shares.
      if (curDistributedDisc != this.DiscAmount) {
        this.Distributions[0].DiscAmount += (this.DiscAmount - curDistributedDisc);
      }
    }
    #region AdjustAccrualBaseAmountForLastBillingCycle
    /// <summary>
    /// When a contracts true-up occurs an account may not have enough accrued for the amount to be billed.
    /// When this occurs we will need to make an adjustment to the base accrue amount.
    /// Ex. With a contract ending mid-month there might not have been accrual for when the contract is terminated.
    /// </summary>
    double AdjustAccrualBaseAmountForLastBillingCycle(int billingGLID, int branchID, int contractID, double distributedAmount, DateTime accrualFromDate, DateTime accrualToDate, DateTime baseFromDate, DateTime baseToDate, DateTime contractStartDate, DateTime contractEndDate, DateTime contractTerminate) {
      // Returns distributedAmount unchanged unless it is within 1% of the amount still unaccrued
      // (billed total minus accrued total). In that case it returns that unaccrued amount instead.
      currency curAdjustedDistributionAmount = (currency)distributedAmount;
      currency curTotalBillingAmount = 0, curTotalAccruedAmount = 0, curRemainingBaseAmount = 0, curAllowedDistributionDiffAmount = 0;
      // When the contract ends on the base period's end date, both totals cover the whole contract
      // from start to end.
      if (contractEndDate == baseToDate) {
        curTotalBillingAmount = (currency)_SCBillingCycle.GetTotalAmountInBillingTimePeriod(billingGLID, branchID, contractID, contractStartDate, contractEndDate);
        curTotalAccruedAmount = (currency)_SCBillingCycle.GetTotalAmountInAccruedTimePeriod(billingGLID, branchID, contractID, contractStartDate, contractEndDate);
      } else {
        curTotalBillingAmount = (currency)_SCBillingCycle.GetTotalAmountInBillingTimePeriod(billingGLID, branchID, contractID, accrualFromDate, accrualToDate);
        // Otherwise billing uses the accrual dates. Accrued also uses the accrual dates when a
        // termination date is set, and the base dates when it is not.
        curTotalAccruedAmount = (currency)_SCBillingCycle.GetTotalAmountInAccruedTimePeriod(billingGLID, branchID, contractID, contractTerminate != DateNull ? accrualFromDate : baseFromDate, contractTerminate != DateNull ? accrualToDate : baseToDate);
      }
      // The amount billed but not yet accrued is what this line should bring the account up to.
      curRemainingBaseAmount = curTotalBillingAmount - curTotalAccruedAmount;
      curAllowedDistributionDiffAmount = curRemainingBaseAmount - (currency)distributedAmount;
      //only allow a percentage difference in the distribution...
      if ((curAllowedDistributionDiffAmount != 0) && (Math.Abs((double)curAllowedDistributionDiffAmount / (double)curRemainingBaseAmount) < 0.01)) {
        curAdjustedDistributionAmount += curAllowedDistributionDiffAmount;
      }
      return (double)curAdjustedDistributionAmount;
    }
    #endregion
    /// <summary>
    /// Retrieve the overage distributions for the distribution code.
    /// It uses the OverageDistributionCodeID and inserts the resulting distributions in the Distributions collection.
    /// </summary>
    public void PopulateOverageDistributions(CoSCBillingContract oBillingContract) {
      // A null list makes the overload read the fraction rows from the database.
      PopulateOverageDistributions(oBillingContract, null);
    }

    /// <summary>
    /// Retrieve the overage distributions for the distribution code.
    /// If oDistributions is null it uses the OverageDistributionCodeID and inserts the resulting
    /// distributions in the Distributions collection.
    /// Otherwise it uses the passed in distributions to calculate the amounts for this collection.
    /// </summary>
    public void PopulateOverageDistributions(CoSCBillingContract oBillingContract, CoSCBillingDistributionList oDistributions) {
      Results oResults = null;
      CoSCBillingDistribution oBilling = null;
      // Sum of the copies-based lines; every later non-copies line takes its fraction of Amount
      // minus this sum.
      currency curNonFixedDistributed = 0;
      currency curDistributed = 0;
      currency curAmountLeftForNonFixedDistribution = 0;
      bool hasAbsoluteAmounts = false;
      // Index in Distributions of the first line priced from Amount; only that line receives the
      // rounding remainder.
      int firstNonFixedIndex = INDEX_INVALID; //need to keep track of the index of the first non-fixed distribution
      int distributionMethodUsingBillableCopies = SUBSEQ_BILLING_BASED_ON_BillableCopies;

      if (oDistributions == null) {
        SQLString sqlRetrieveDistribution = new SQLString();
        sqlRetrieveDistribution.Append("SELECT BillingGLID, BillingDeptID, Distribution, DistributionMethodID, TaxFlagID, TaxFlag, BillingBranchID, BillingDivisionID ");
        sqlRetrieveDistribution.Append("FROM SCContractOverageTypeDetails ");
        sqlRetrieveDistribution.Append("WHERE ContractOverageTypeID = [@DistributionCodeID] ");
        // With methods 1 and 2, descending order puts the copies-based rows first, so
        // curNonFixedDistributed is complete before any Amount-based row uses it.
        sqlRetrieveDistribution.Append("ORDER BY DistributionMethodID DESC, Distribution DESC");
        sqlRetrieveDistribution.addInt("@DistributionCodeID", this.OverageDistributionCodeID);

        if (Connection.ExecuteSQLStringWithRs(sqlRetrieveDistribution, out oResults)) {
          while (oResults.HasMoreRecords()) {
            oBilling = new CoSCBillingDistribution();

            oBilling.BillingGLID = oResults.FieldValueInt("BillingGLID");
            oBilling.BillingDeptID = oResults.NZFieldValueInt("BillingDeptID");
            // Overage lines always post to the billing GL and department; no accrual choice is
            // made.
            oBilling.GLID = oBilling.BillingGLID;
            oBilling.DeptID = oBilling.BillingDeptID;
            oBilling.Distribution = oResults.FieldValueDouble("Distribution");
            oBilling.TaxFlagID = oResults.FieldValueInt("TaxFlagID");
            oBilling.TaxFlag = oResults.FieldValueInt("TaxFlag");
            oBilling.DistCodeID = this.BaseDistributionCodeID;

            oBilling.TaxCodeID = TaxCodeID;
            oBilling.TaxExemptCodeID = TaxExemptCodeID;
            oBilling.Taxable = Taxable;

            oBilling.LocationID = LocationID;
            oBilling.Address = Address;
            oBilling.City = City;
            oBilling.State = State;
            oBilling.Zip = Zip;
            oBilling.County = County;
            oBilling.Country = Country;

            oBilling.DistributionBranchID = (int)oResults.NZFieldValueInt("BillingBranchID");
            oBilling.BranchID = (oBilling.DistributionBranchID != 0) ? oBilling.DistributionBranchID : this.BranchID;
            oBilling.DistributionDivisionID = (int)oResults.NZFieldValueInt("BillingDivisionID");
            oBilling.DivisionID = (oBilling.DistributionDivisionID != 0) ? oBilling.DistributionDivisionID : this.DivisionID;
            // Same balance-sheet lookup as the base path, but under the "SCQBillingOverages" tag.
            oBilling.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBilling.BranchID, oBilling.DivisionID, "SCQBillingOverages");

            oBilling.BaseLevel = this.BaseLevel;
            // Only overage lines carry BaseLevelRecordID.
            oBilling.BaseLevelRecordID = this.BaseLevelRecordID;
            oBilling.DistributionMethodID = oResults.FieldValueInt("DistributionMethodID");

            // For example, with Amount 50, 1000 copies at 0.02 give 20. Two later rows at 0.5 each
            // then get 0.5 × (50 − 20) = 15, for a total of 50.
            if (oBilling.DistributionMethodID == distributionMethodUsingBillableCopies) {
              oBilling.Amount = Numeric.RoundCurrency((currency)(oResults.FieldValueDouble("Distribution") * this.BillableCopies));
              curNonFixedDistributed += oBilling.Amount;
            } else {
              oBilling.Amount = Numeric.RoundCurrency((currency)(oResults.FieldValueDouble("Distribution") * (this.Amount - curNonFixedDistributed)));
              if (firstNonFixedIndex == INDEX_INVALID) {
                // Count before Add is the index the line is about to take.
                firstNonFixedIndex = this.Distributions.Count;
              }
            }

            curDistributed += oBilling.Amount;

            this.Distributions.Add(oBilling);

            oBilling = null;

            oResults.MoveNext();
          }
        } else { // No distribution code info - return a useful error for the user
          sqlRetrieveDistribution = new SQLString();
          sqlRetrieveDistribution.Append("SELECT ContractOverageType FROM SCContractOverageTypes ");
          sqlRetrieveDistribution.Append("WHERE ContractOverageTypeID = [@ContractOverageTypeID] ");
          sqlRetrieveDistribution.addInt("@ContractOverageTypeID", this.OverageDistributionCodeID);
          string distributionCodeName = Connection.GetSingleDBValueNZString(sqlRetrieveDistribution.getSQLString());
          throw new InformationalException(Strings.MessageStringGet(ME_NAME, "TheOverageDistributionCodeXXXOnContractXXXIsMissingDistributions", new object[] { distributionCodeName, oBillingContract.ContractNumber }));
        }

        // Reached only after every row is read; the no-rows branch throws first.
        Connection.CloseResults(oResults);
      } else {
        // Reuses the passed lines' fractions and methods, but prices them from this group's
        // BillableCopies and Amount.
        for (int i = 0; i < oDistributions.Count; i++) {
          oBilling = new CoSCBillingDistribution();

          oBilling.BillingGLID = oDistributions[i].BillingGLID;
          oBilling.BillingDeptID = oDistributions[i].BillingDeptID;
          // GLID and DeptID take the billing accounts, while AccrualGLID and DiscGLID are also
          // copied from the source line.
          oBilling.GLID = oDistributions[i].BillingGLID;
          oBilling.DeptID = oDistributions[i].BillingDeptID;
          oBilling.AccrualGLID = oDistributions[i].AccrualGLID;
          oBilling.AccrualDeptID = oDistributions[i].AccrualDeptID;
          oBilling.Distribution = oDistributions[i].Distribution;
          oBilling.DiscGLID = oDistributions[i].DiscGLID;
          oBilling.TaxFlagID = oDistributions[i].TaxFlagID;
          oBilling.TaxFlag = oDistributions[i].TaxFlag;
          oBilling.DistCodeID = this.BaseDistributionCodeID;

          oBilling.TaxCodeID = TaxCodeID;
          oBilling.TaxExemptCodeID = TaxExemptCodeID;
          oBilling.Taxable = Taxable;

          oBilling.LocationID = LocationID;
          oBilling.Address = Address;
          oBilling.City = City;
          oBilling.State = State;
          oBilling.Zip = Zip;
          oBilling.County = County;
          oBilling.Country = Country;

          oBilling.BranchID = oDistributions[i].DistributionBranchID != 0 ? oDistributions[i].DistributionBranchID : this.BranchID;
          oBilling.DivisionID = oDistributions[i].DistributionDivisionID != 0 ? oDistributions[i].DistributionDivisionID : this.DivisionID;
          oBilling.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oBilling.BranchID, oBilling.DivisionID, "SCQBillingOverages");

          oBilling.BaseLevel = this.BaseLevel;
          oBilling.BaseLevelRecordID = this.BaseLevelRecordID;
          oBilling.DistributionMethodID = oDistributions[i].DistributionMethodID;

          // Same split as the database path. If a copies-based line comes after an Amount-based
          // one, the earlier line's share ignores it.
          if (oBilling.DistributionMethodID == distributionMethodUsingBillableCopies) {
            oBilling.Amount = Numeric.RoundCurrency((currency)(oDistributions[i].Distribution * this.BillableCopies));
            curNonFixedDistributed += oBilling.Amount;
          } else {
            oBilling.Amount = Numeric.RoundCurrency((currency)(oDistributions[i].Distribution * (this.Amount - curNonFixedDistributed)));
            if (firstNonFixedIndex == INDEX_INVALID) {
              firstNonFixedIndex = this.Distributions.Count;
            }
          }

          curDistributed += oBilling.Amount;

          this.Distributions.Add(oBilling);

          oBilling = null;
        }
      }

      if (hasAbsoluteAmounts) {
        throw new InformationalException("We have not upgraded Absolute distributions at this point in time");
      }

      // Only Amount-based lines absorb the difference. If every line is copies-based, the total is
      // left as computed, even when it differs from Amount.
      if (curDistributed != this.Amount && firstNonFixedIndex != INDEX_INVALID) {
        this.Distributions[firstNonFixedIndex].Amount += (this.Amount - curDistributed);
      }
    }
    #endregion //public internal functions
  }

}
