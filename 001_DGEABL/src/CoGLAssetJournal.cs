  /*
   * Builds and posts fixed-asset depreciation journals. CreateQueue loads each selected asset and
   * computes a depreciation amount with calcStraightLine or calcAcceleratedDeclining, chosen by
   * the asset code's method ID. It adds one detail per asset to Details and replaces the current
   * user's rows in the GLQ queue tables. PostQJournalToJournal then turns that queue into one
   * journal per asset code through a stored procedure. Post writes the header, Details and their
   * Dists and calls GL_PostAssetJournal, while Void reloads a posted journal with Load, negates
   * its amounts and posts it again. The writing methods run their SQL inside named transactions
   * and call RollbackTrans in finally when the error flag is left set.
   */
  using System;
  using System.Collections.Generic;
  using System.Data;
  using DG.DB;
  using DG.DB.Utils;
  using DG.Utils;
  using static DG.DB.Utils.Basic;

namespace DG.EA.BL {
  using DG.Environment;
  /// <summary>
  /// Summary description for CoGLAssetJournal.
  /// Handles the interface between database / app  for the collection object of GL batch
  /// </summary>
  [System.Runtime.InteropServices.ProgId("CoGLAssetJournal_NET.CoGLAssetJournal")]
  public class CoGLAssetJournal
  {
    private const string ME_NAME = "CoGLAssetJournal";
    #region public variables
    public int JournalID { get; set; } = Basic.IDNull;

    public string JournalNumber { get; set; } = string.Empty;

    public string JournalType { get; set; } = string.Empty;

    /// <summary>
    /// Filled by Load from the TransactionTypeID column; the TransactionTypeID property never reads
    /// it.
    /// </summary>
    private int _lTransactionTypeID = Basic.IDNull;

    public DateTime TransDate { get; set; } = Basic.DateNull;

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Post writes Period and DatePeriod as given, and PostQJournalToJournal passes them to its
    /// procedure, so both must be set before those calls.
    /// </summary>
    public int Period { get; set; }

    public int DatePeriod { get; set; }

    private CoGLAssetJournalDetails _oDetails;
    #endregion


    #region properties

    /// <summary>
    /// Created on first access and kept for the object's lifetime. CreateQueue and Load append to
    /// it, and only Load with IDNull clears it.
    /// </summary>
    public CoGLAssetJournalDetails Details
    {
      get
      {
        if (_oDetails == null)
        {
          _oDetails = new CoGLAssetJournalDetails();
        }
        return _oDetails;
      }
    }

    /// <summary>
    /// Derived from JournalType on every read: "AD" gives 58, "DR" gives 57, and any other value
    /// gives IDNull. Post writes this derived value, not the one Load stored in
    /// _lTransactionTypeID.
    /// </summary>
    public int TransactionTypeID
    {
      get
      {
        int lID = IDNull;

        switch (JournalType)
        {
          case "AD":
            lID = 58;
            break;
          case "DR":
            lID = 57;
            break;
        }

        return lID;
      }
    }

    #endregion

    public CoGLAssetJournal()
    {

    }

    /// <summary>
    /// Checks delete rights first. Every amount and balance sheet group is computed before the
    /// transaction begins, so an exception while loading assets leaves the queue tables as they
    /// were. Returns true only after the queue procedure has run.
    /// </summary>
    public  bool CreateQueue(CoLongs oAssets, DateTime dDate)
    {

      bool bRet = false;
      bool isErrorSet = false;

      try
      {
        SQLStatement oStmt = null;
        CoGLAssetJournalDetail oTmpDetail = null;
        CoGLAsset oTmpAsset = null;
        currency cCal = 0;


        Core.CheckRights("GLAssetJournal", Core.CO_RIGHTS_ENUM.CO_DELETE);

        // Each entry of oAssets is passed to CoGLAsset.Load, so the asset code's method, the dates
        // and the branch and division are available for the calculation.
        for (int i = 0; i < oAssets.Count; i++)
        {
          oTmpAsset = new CoGLAsset();
          oTmpAsset.Load(oAssets[i]);
          oTmpDetail = new CoGLAssetJournalDetail();

          // Method ID 1 uses calcStraightLine; IDs 2 and 3 use calcAcceleratedDeclining with
          // decline rates 2 and 1.5.
          if (oTmpAsset.AssetCode_obj.AssetDeprMethodID == 1)
          {
            cCal = calcStraightLine(oTmpAsset);
          }
          else if (oTmpAsset.AssetCode_obj.AssetDeprMethodID == 2)
          {
            cCal = calcAcceleratedDeclining(oTmpAsset, (float)2);
          }
          else if (oTmpAsset.AssetCode_obj.AssetDeprMethodID == 3)
          {
            cCal = calcAcceleratedDeclining(oTmpAsset, (float)1.5);
          }

          oTmpDetail.AssetID = oTmpAsset.AssetID;
          // The detail covers LastDeprDate up to the day before NextDeprDate; a next date of 1
          // March ends the range on the last day of February.
          oTmpDetail.DeprFromDate = oTmpAsset.LastDeprDate;
          oTmpDetail.DeprToDate = oTmpAsset.NextDeprDate.AddDays(-1);
          oTmpDetail.GLID = IDNull;
          oTmpDetail.BranchID = oTmpAsset.BranchID;
          oTmpDetail.DivisionID = oTmpAsset.DivisionID;
          oTmpDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oTmpDetail.BranchID, oTmpDetail.DivisionID, "GLAssetJournalDetail");
          // The queue row carries only the accumulated-depreciation side. Amount is 0 and
          // AccumDepAmount holds the calculated value, which the calc methods negate before
          // returning, rounded to two places (-123.456 becomes -123.46).
          oTmpDetail.Amount = 0;
          oTmpDetail.AccumDepGLID = oTmpAsset.AssetCode_obj.AccumDeprGLID;
          oTmpDetail.AccumDepAmount = (currency)Math.Round((double)cCal, 2);
          Details.Add(oTmpDetail);
          oTmpDetail = null;
          oTmpAsset = null;

        }

        oStmt = new SQLStatement();
        SQLString oSQL = new SQLString();
        // Within one transaction the current user's queued dists are deleted, then the queued
        // details, then each detail is inserted with CreatorID set to that user, and finally
        // GL_QCreateAssetJournalDetailDists is executed for the same user.
        Connection.BeginTrans("CreateQueue", ref isErrorSet);
        oSQL.Append("DELETE FROM GLQAssetJournalDetailDists WHERE CreatorID = [@CreatorID]; DELETE FROM GLQAssetJournalDetails WHERE CreatorID = [@CreatorID]");
        oSQL.addString("@CreatorID", Common.AppUserName);
        DG.DB.Connection.ExecuteSQLString(oSQL);
        for (int j = 0; j < Details.Count; j++)
        {
          oStmt.Reset("GLQAssetJournalDetails");
          oStmt.addInt("AssetID", Details[j].AssetID);
          oStmt.addZNDate("DeprFromDate", Details[j].DeprFromDate);
          oStmt.addZNDate("DeprToDate", Details[j].DeprToDate);
          oStmt.addCurrency("Amount", Details[j].Amount);
          oStmt.addZNInt("GLID", Details[j].GLID);
          oStmt.addInt("BranchID", Details[j].BranchID);
          oStmt.addInt("DivisionID", Details[j].DivisionID);
          oStmt.addInt("BalanceSheetGroupID", Details[j].BalanceSheetGroupID);
          oStmt.addCurrency("AccumDepAmount", Details[j].AccumDepAmount);
          oStmt.addInt("AccumDepGLID", Details[j].AccumDepGLID);
          oStmt.addString("CreatorID", Common.AppUserName);
          Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Insert, false);
        }

        oSQL.Reset();
        oSQL.Append("EXEC GL_QCreateAssetJournalDetailDists [@CreatorID]");
        oSQL.addString("@CreatorID", Common.AppUserName);
        Connection.ExecuteSQLString(oSQL);
        bRet = true;
        Connection.CommitTrans("CreateQueue", ref isErrorSet);

        oSQL = null;
        oStmt = null;
      }
      finally
      {
        //Cleanup
        if (isErrorSet)
        {
          Connection.RollbackTrans("CreateQueue", isErrorSet);
        }
      }
      return bRet;
    }

    /// <summary>
    /// Returns one cycle's depreciation as a negative amount. The monthly amount is (CostOrBasis -
    /// SalvageValue) / RecoveryPeriodBook, multiplied by the cycle's months plus years times 12
    /// plus days / 30. With cost 12000, salvage 0 and a recovery of 60, the monthly amount is 200,
    /// so a one-month cycle returns -200.
    /// </summary>
    private currency calcStraightLine(CoGLAsset oAsset)
    {
      currency curCost = 0;
      currency curResult = 0;

      DateTime dStart = DateNull;
      DateTime dEnd = DateNull;
      bool bApplyDailyDepreciation = false;

      currency curRecoveryAmount = 0;

      curRecoveryAmount = 0;

      // curCost becomes the whole result on disposal, and it bounds the result so that curCost
      // plus the result never goes below zero.
      curCost = oAsset.CostOrBasis + oAsset.AccumDeprBook;


      dStart = oAsset.LastDeprDate;
      dEnd = oAsset.NextDeprDate;

      // An asset activated after its last depreciation date counts from the activation date, and
      // its amount is then based on elapsed days instead of the cycle.
      if (dStart < oAsset.ActivatedDate)
      {
        dStart = oAsset.ActivatedDate;
        bApplyDailyDepreciation = true;
      }

      // With a RecoveryPeriodBook of 0 or less the monthly amount stays 0, so only the disposal
      // rule can produce a charge.
      if (oAsset.RecoveryPeriodBook > 0)
      {
        curRecoveryAmount = (currency)(((double)oAsset.CostOrBasis - (double)oAsset.SalvageValue) / oAsset.RecoveryPeriodBook);
      }

      if (oAsset.DeprCycle.Months > 0)
      {
        curResult = (currency)((double)curRecoveryAmount * oAsset.DeprCycle.Months);
      }
      if (oAsset.DeprCycle.Years > 0)
      {
        curResult += (currency)((double)curRecoveryAmount * oAsset.DeprCycle.Years * 12);
      }

      if (oAsset.DeprCycle.IncludesDays())
      {
        curResult += (currency)((double)curRecoveryAmount * oAsset.DeprCycle.Days / 30);
        bApplyDailyDepreciation = true;
      }

      // Daily mode replaces the cycle amount with whole 30-day blocks between dStart and the day
      // before dEnd, using integer division. From 15 January to 28 February is 44 days; 44 / 30 =
      // 1 block, so a monthly amount of 200 gives 200.
      if (bApplyDailyDepreciation)
      {
        curResult = (currency)((double)(currency)((int)(dEnd.AddDays(-1) - dStart).TotalDays / 30) * (double)curRecoveryAmount);
      }

      // When the asset has a disposal date earlier than NextDeprDate, the whole of curCost is
      // taken.
      if (!Basic.IsDateNull(oAsset.DisposalDate) && dEnd > oAsset.DisposalDate)
        curResult = curCost;

      curResult = (currency)(-(double)curResult);

      // Caps the charge at the remaining value: with curCost 150 and a result of -200, the result
      // becomes -150.
      if ((double)(curCost + curResult) < 0)
        curResult = (currency)(-(double)curCost);

      return curResult;
    }

    /// <summary>
    /// Works from the asset's balance at the start of the posting year and a yearly rate of
    /// sinDeclineRate divided by the recovery life in years. A date period is handled as a digit
    /// string: the first four characters give the year part and the last two give the period, so
    /// 202304 yields first period 202301 and period number 4. The year amount is then limited by
    /// the remaining life and the salvage value. The method returns a per-period share for
    /// one-month cycles, otherwise the whole year amount, and negates either one.
    /// </summary>
    private currency calcAcceleratedDeclining(CoGLAsset oAsset, float sinDeclineRate)
    {

      double dcDecRate = 0;
      currency curresult = 0;
      int sinPerUtilized = 0;
      int sinPerAvailable = 0;
      double sinMonthsAvailable = 0;
      currency curYearStartAmt = 0;
      currency curYearAmt = 0;
      double curTotalAcc = 0;
      int lDatePeriod = 0;
      double monthLastYrdep = 0;
      int intTax1Basis = 0;

      // lDatePeriod is the date period of ActivatedDate; lPostPeriod is the date period of the day
      // before NextDeprDate, which is the period being depreciated.
      lDatePeriod = GLLibrary.GL_MakeDatePeriod(CoDBUtilities.GL_GetPeriods, CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), oAsset.ActivatedDate);

      int lPostPeriod = GLLibrary.GL_MakeDatePeriod(CoDBUtilities.GL_GetPeriods, CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), oAsset.NextDeprDate.AddDays(-1));

      DateTime CurrentYearStart;
      DateTime PrevYearStart;

      CurrentYearStart = DateNull;
      PrevYearStart = DateNull;

      // CurrentYearStart starts the first period of the activation year and PrevYearStart starts
      // the first period of the posting year. currAssetYear and prevAssetYear are those starts
      // converted back to date periods.
      CurrentYearStart = GLLibrary.GL_GetPeriodStartDate(Int32.Parse(lDatePeriod.ToString().Substring(0, Math.Min(lDatePeriod.ToString().Length, 4)) + "01"));
      PrevYearStart = GLLibrary.GL_GetPeriodStartDate(Int32.Parse(lPostPeriod.ToString().Substring(0, Math.Min(lPostPeriod.ToString().Length, 4)) + "01"));

      int currAssetYear = GLLibrary.GL_MakeDatePeriod(CoDBUtilities.GL_GetPeriods, CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), CurrentYearStart);
      int prevAssetYear = GLLibrary.GL_MakeDatePeriod(CoDBUtilities.GL_GetPeriods, CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.GL), PrevYearStart);

      // The posting year's opening balance is the base for every amount below.
      curYearStartAmt = (currency)oAsset.get_BeginYearBalance(PrevYearStart);

      // Yearly rate, e.g. 2 / (60 / 12) = 0.4.
      dcDecRate = sinDeclineRate / (oAsset.RecoveryPeriodBook / 12.0);
      // Counts activation's period through period 12: activation in period 4 gives 13 - 4 = 9.
      // intTax1Basis below is the activation period number itself.
      sinPerUtilized = 13 - int.Parse(lDatePeriod.ToString().Substring(lDatePeriod.ToString().Length - Math.Min(lDatePeriod.ToString().Length, 2)));
      sinMonthsAvailable = oAsset.DeprCycle.Months + (oAsset.DeprCycle.Years * 12);
      intTax1Basis = 0;
      intTax1Basis = int.Parse(lDatePeriod.ToString().Substring(lDatePeriod.ToString().Length - Math.Min(lDatePeriod.ToString().Length, 2)));

      // Convention ID 2 turns the activation period into a quarter by rounding period / 3 up, so
      // period 4 gives 2 and period 3 gives 1. Other conventions keep the period number.
      if (oAsset.AssetCode_obj.DeprConventionID == 2)
      {
        sinPerAvailable = (int)Math.Floor(intTax1Basis / 3.0) == intTax1Basis / 3.0 ? (int)Math.Floor(intTax1Basis / 3.0) : (int)Math.Floor(intTax1Basis / 3.0) + 1;
      }
      else
      {
        sinPerAvailable = intTax1Basis;
      }


      bool blnAccelerated = false;

      // The first-year rule applies when activation and posting fall in the same year. It also
      // applies to a 12-month cycle when the posting year's first period is at most 100 above the
      // activation year's (202301 to 202401 is 100) and the asset was not activated in period 01.
      blnAccelerated = currAssetYear == prevAssetYear || (sinMonthsAvailable == 12 && prevAssetYear - currAssetYear <= 100 && !lDatePeriod.ToString().EndsWith("01"));

      if (blnAccelerated)
      {
        // Months counted in the first year: ID 1 counts 6; ID 2 counts 10.5, 7.5, 4.5 or 1.5 for
        // quarters 1 to 4; ID 3 counts 12.5 minus the period; ID 4 counts 13 minus the period; ID
        // 5 counts the days from activation to the end of the activation year over 365.25, times
        // 12.
        switch (oAsset.AssetCode_obj.DeprConventionID)
        {
          case 1:
            monthLastYrdep = 6;
            break;
          case 2:
            switch (sinPerAvailable)
            {
              case 1:
                monthLastYrdep = 10.5;
                break;
              case 2:
                monthLastYrdep = 7.5;
                break;
              case 3:
                monthLastYrdep = 4.5;
                break;
              case 4:
                monthLastYrdep = 1.5;
                break;
            }
            break;
          case 3:
            monthLastYrdep = 12.5 - sinPerAvailable;
            break;
          case 4:
            monthLastYrdep = 13 - sinPerAvailable;
            break;
          case 5:
            DateTime NextYearStart;
            NextYearStart = CurrentYearStart.AddYears(1);
            monthLastYrdep = (int)(NextYearStart.AddDays(-1) - oAsset.ActivatedDate).TotalDays / 365.25 * 12;
            break;
        }

        // Dividing by 12 / monthLastYrdep is the same as multiplying by monthLastYrdep / 12: a
        // balance of 10000 at rate 0.4 with 6 months gives 2000.
        curYearAmt = (currency)((double)curYearStartAmt * dcDecRate / (12 / monthLastYrdep));
      }
      else
      {
        curYearAmt = (currency)((double)curYearStartAmt * dcDecRate);
      }

      // curTotalAcc starts as the calendar years from the posting year's start to the end of the
      // recovery life (ActivatedDate plus RecoveryPeriodBook months). A 12-month cycle whose
      // NextDeprDate is not in January adds one more year.
      DateTime dtTemp = oAsset.ActivatedDate;
      dtTemp = dtTemp.AddMonths(oAsset.RecoveryPeriodBook);
      curTotalAcc = dtTemp.Year - PrevYearStart.Year;

      if (sinMonthsAvailable == 12)
      {
        dtTemp = oAsset.NextDeprDate;
        if (dtTemp.Month != 1)
        {
          curTotalAcc = curTotalAcc + 1;
        }
      }

      //Total Accounting Time
      switch (oAsset.AssetCode_obj.DeprConventionID)
      {
        // Each convention adds a fraction of a year: ID 1 adds 0.5; ID 2 adds 0.125 to 0.875 by
        // quarter; ID 3 adds (period - 0.5) / 12; ID 4 adds (period - 1) / 12. ID 5 replaces the
        // count with the exact days from PrevYearStart to the end of the recovery life over
        // 365.25.
        case 1:
          curTotalAcc = curTotalAcc + 0.5;
          break;
        case 2:
          switch (sinPerAvailable)
          {
            case 1:
              curTotalAcc += .125;
              break;
            case 2:
              curTotalAcc += .375;
              break;
            case 3:
              curTotalAcc += .625;
              break;
            case 4:
              curTotalAcc += .875;
              break;
          }
          break;
        case 3:
          curTotalAcc = curTotalAcc + (sinPerAvailable - .5) / 12;
          break;
        case 4:
          curTotalAcc = curTotalAcc + (sinPerAvailable - 1) / 12.0;
          break;
        case 5:
          dtTemp = oAsset.ActivatedDate;
          curTotalAcc = (dtTemp.AddMonths(oAsset.RecoveryPeriodBook) - PrevYearStart).TotalDays / 365.25;
          break;
      }



      // With no remaining life the whole opening balance is taken. Otherwise, outside the first
      // year, an even spread over the remaining life is used when it is larger: 3000 over 2 years
      // gives 1500, which replaces 3000 at rate 0.4 (1200).
      if (curTotalAcc <= 0)
      {
        curYearAmt = curYearStartAmt;
      }
      else
      {
        if (!blnAccelerated && ((double)curYearStartAmt / curTotalAcc) > (double)curYearAmt)
        {
          curYearAmt = (currency)((double)curYearStartAmt / curTotalAcc);
        }
      }

      // The year amount never takes the balance below salvage value. When the balance is already
      // at or below salvage, the amount is 0.
      if ((double)curYearAmt > ((double)curYearStartAmt - (double)oAsset.SalvageValue))
      {
        if ((double)curYearStartAmt - (double)oAsset.SalvageValue > 0)
        {
          curYearAmt = (currency)((double)curYearStartAmt - (double)oAsset.SalvageValue);
        }
        else
        {
          curYearAmt = 0;
          curresult = 0;
        }
      }

      // In the first year the year amount is split over the periods left after activation. When at
      // most one year of life remains and sinPerUtilized is not 12, it is split over 12 -
      // sinPerUtilized; the check keeps that divisor from being 0. Otherwise it is split over 12.
      if (blnAccelerated)
      {
        curresult = (currency)((double)curYearAmt / sinPerUtilized);
      }
      else if (curTotalAcc <= 1 && sinPerUtilized != 12)
      {
        curresult = (currency)((double)curYearAmt / (12 - sinPerUtilized));
      }
      else
      {
        curresult = (currency)((double)curYearAmt / 12);
      }

      // For monthly cycles, in a post period ending in 12 or once the recovery life ends by
      // NextDeprDate, the share is replaced by the year amount minus DepThisYear. This way the
      // year's postings add up to the year amount.
      if (sinMonthsAvailable == 1 && (double)curYearAmt > 0)
      {
        bool bApplyYearRemainder = true;
        if (!lPostPeriod.ToString().EndsWith("12"))
        {
          dtTemp = oAsset.ActivatedDate;
          bApplyYearRemainder = dtTemp.AddMonths(oAsset.RecoveryPeriodBook) <= oAsset.NextDeprDate;
        }
        if (bApplyYearRemainder)
        {
          curresult = (currency)((double)curYearAmt - (double)oAsset.DepThisYear(ref PrevYearStart));
        }
      }

      // Only a cycle of exactly one month returns the per-period amount; any other cycle returns
      // the whole year amount.
      if (oAsset.DeprCycle.Months + (oAsset.DeprCycle.Years * 12) == 1)
        return (currency)(-(double)curresult);
      else
        return (currency)(-(double)curYearAmt);

    }

    /// <summary>
    /// Writes the header, the details and their non-zero dists, then calls GL_PostAssetJournal, all
    /// in one transaction, and returns the JournalID from the header insert. A positive lVoidID
    /// sets both the Void and RollDates flags. With bDispose set, assets whose cost and accumulated
    /// depreciation are both 0 at that point in the transaction are disposed.
    /// </summary>
    public int Post(int lVoidID, bool bDispose)
    {
      int lRetItemID = IDNull;
      bool isErrorSet = false;
      DG.DB.SQLStatement oStmt = null;
      int n;
      try
      {
        oStmt = new SQLStatement();
        Core.CheckRights("GLAssetJournal", Core.CO_RIGHTS_ENUM.CO_DELETE);
        Connection.BeginTrans("PostJournal", ref isErrorSet);

        bool Loop;
        Results oResults;
        SQLString oTmpSQLStr;

        Loop = false;

        // For a next-counter key, numbers are drawn from the GLAJ counter until one is not used by
        // any GLAssetJournal row. The loop ends once ExecuteSQLStringWithRs returns false for the
        // candidate.
        if (Consts.IsNextRegCounterKey(JournalNumber))
        {
          Loop = true;
          oTmpSQLStr = new SQLString();

          // Create SQL to check for an existing journal number
          oTmpSQLStr.Append("SELECT 1 FROM GLAssetJournal WHERE JournalNumber = [@JournalNumber]");

          // If the number exists, keep getting new numbers until one doesn't exist
          while (Loop)
          {
            // Get a new number
            JournalNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.GLPosting, "GLAJ");
            // The SELECT text is kept, and only its parameter is replaced for each candidate
            // number.
            oTmpSQLStr.ResetParams();
            oTmpSQLStr.addString("@JournalNumber", JournalNumber);

            if (Connection.ExecuteSQLStringWithRs(oTmpSQLStr, out oResults) == false)
            {
              Loop = false;
            }
            Connection.CloseResults(oResults);
          }
          oTmpSQLStr = null;
        }

        oStmt.Reset("GLAssetJournal");
        oStmt.addString("JournalNumber", JournalNumber);
        oStmt.addString("Type", JournalType);
        oStmt.addDate("Date", TransDate);
        oStmt.addInt("DatePeriod", DatePeriod);
        oStmt.addInt("Period", Period);
        oStmt.addString("Description", Description);
        oStmt.addInt("TransactionTypeID", TransactionTypeID);
        oStmt.addBool("Void", lVoidID > 0);
        oStmt.addString("CreatorID", Common.AppUserName);
        oStmt.addString("UpdatorID", Common.AppUserName);
        lRetItemID = Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Insert);


        // Detail IDs are renumbered 1, 2, 3 in collection order, ignoring any DetailID that was
        // loaded, and each dist row reuses its detail's number to link to it.
        for (int i = 0; i < Details.Count; i++)
        {
          oStmt.Reset("GLAssetJournalDetails");
          oStmt.addInt("JournalID", lRetItemID);
          oStmt.addInt("DetailID", i + 1);
          oStmt.addInt("AssetID", Details[i].AssetID);
          oStmt.addZNDateTime("DeprFromDate", Details[i].DeprFromDate);
          oStmt.addZNDateTime("DeprToDate", Details[i].DeprToDate);
          oStmt.addCurrency("Amount", Details[i].Amount);
          oStmt.addZNInt("GLID", Details[i].GLID);
          oStmt.addInt("BranchID", Details[i].BranchID);
          oStmt.addInt("DivisionID", Details[i].DivisionID);
          oStmt.addInt("BalanceSheetGroupID", Details[i].BalanceSheetGroupID);
          oStmt.addCurrency("AccumDepAmount", Details[i].AccumDepAmount);
          oStmt.addZNInt("AccumDepGLID", Details[i].AccumDepGLID);
          oStmt.addString("CreatorID", Common.AppUserName);
          oStmt.addString("UpdatorID", Common.AppUserName);
          Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Insert, false);


          // For a detail with a positive JournalID, the first read of Dists loads its rows from
          // the database.
          for (int j = 0; j < Details[i].Dists.Count; j++)
          {
            if (Details[i].Dists[j].Amount != 0)
            {
              oStmt.Reset("GLAssetJournalDetailDists");
              oStmt.addInt("JournalID", lRetItemID);
              oStmt.addInt("DetailID", i + 1);
              oStmt.addCurrency("Amount", Details[i].Dists[j].Amount);
              oStmt.addZNInt("GLID", Details[i].Dists[j].GLID);
              oStmt.addZNInt("DeptID", Details[i].Dists[j].DeptID);
              oStmt.addString("CreatorID", Common.AppUserName);
              oStmt.addString("UpdatorID", Common.AppUserName);
              Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Insert, false);
            }
          }

        }

        Command oCmd = new Command();
        oCmd.SetProcedure("GL_PostAssetJournal", 12);
        oCmd.AddID("@vi_AssetJournalID", lRetItemID);
        oCmd.AddString("@vs_JournalNumber", JournalNumber, 15);
        oCmd.AddString("@vs_Type", JournalType);
        oCmd.AddDate("@vd_Date", TransDate);
        oCmd.AddInt("@vi_DatePeriod", DatePeriod);
        oCmd.AddInt("@vi_Period", Period);
        oCmd.AddString("@vs_JournalDescription", Description, 255);
        oCmd.AddString("@vs_UserID", Common.AppUserName, 8);
        oCmd.AddInt("@vi_TransactionTypeID", TransactionTypeID);
        oCmd.AddBool("@vb_Void", lVoidID > 0);
        oCmd.AddBool("@vb_RollDates", lVoidID > 0);
        // The procedure receives a void ID of at least 0, while the flags are true only for a
        // positive lVoidID.
        oCmd.AddID("@vi_VoidID", Math.Max(lVoidID, 0));
        Connection.ExecuteCommand(oCmd);

        //Disposed Assets
        if (bDispose)
        {
          // Each detail's asset is checked after GL_PostAssetJournal has run in the same
          // transaction. A matching asset gets TransDate as its disposal date and is marked
          // inactive; if it has a warehouse, MoveInventory("I", ...) is also called for it.
          for (int i = 0; i < Details.Count; i++)
          {
            if (Connection.GetSingleDBValueNZDouble("AssetID", "GLAssets", "AssetID = " + (Details[i].AssetID).ToString() + " AND CostOrBasis = 0 AND AccumDeprBook = 0") > 0)
            {
              oStmt.Reset("GLAssets");
              oStmt.addDateTime("DisposalDate", TransDate);
              oStmt.addBool("Active", false);

              oStmt.Where.Append("AssetID = [@AssetID]");
              oStmt.Where.addInt("@AssetID", Details[i].AssetID);
              Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Update, false);

              if (Details[i].Asset_obj.WarehouseID != IDNull)
              {
                Details[i].Asset_obj.MoveInventory("I", Details[i].AssetID);
              }
            }
          }
        }

        oCmd = null;
        Connection.CommitTrans("PostJournal", ref isErrorSet);
        oStmt = null;
        n = lRetItemID;
      }
      finally
      {
        //Cleanup
        if (isErrorSet)
        {
          Connection.RollbackTrans("PostJournal", isErrorSet);
        }
      }
      return n;
    }
    /// <summary>
    /// Posts without disposal handling.
    /// </summary>
    public int Post(int lVoidID)
    {
      return Post(lVoidID, false);
    }

    /// <summary>
    /// Posts with lVoidID set to IDNull and without disposal handling.
    /// </summary>
    public int Post()
    {
      return Post(IDNull, false);
    }

    /// <summary>
    /// Turns the current user's queue into journals, one for each distinct asset code in
    /// GLQAssetJournalDetails. Each journal is created by GL_PostAssetQJournalToJournal with a
    /// fresh GLAJ number. Returns the JournalID of the last journal created, or IDNull when the
    /// user has no queued rows.
    /// </summary>
    public int PostQJournalToJournal(String strBatch, String strDescription, DateTime dDate)
    {
      int lRetItemID = IDNull;
      String strJournalNumber = string.Empty;
      bool isErrorSet = false;
      try
      {
        //Security check
        Core.CheckRights("GLAssetJournal", Core.CO_RIGHTS_ENUM.CO_DELETE);

        bool bLoop = false;
        Results oRs = null;
        SQLString oSQL = new SQLString();
        Command oCmd = null;

        oSQL.Append("SELECT DISTINCT a.AssetCodeID, ac.AssetCode ");
        oSQL.Append("FROM GLQAssetJournalDetails d ");
        oSQL.Append(" INNER JOIN GLAssets a ON a.AssetID = d.AssetID ");
        oSQL.Append(" INNER JOIN GLAssetCodes ac ON ac.AssetCodeID = a.AssetCodeID ");
        oSQL.Append(" WHERE d.CreatorID = [@CreatorID] ");

        oSQL.addString("@CreatorID", Common.AppUserName);

        List<CoGLAssetCode> lstAssetCode = new List<CoGLAssetCode>();

        if (Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
        {
          while (oRs.HasMoreRecords())
          {
            CoGLAssetCode coAssetCode = new CoGLAssetCode();
            coAssetCode.ID = oRs.FieldValueInt("AssetCodeID");
            coAssetCode.AssetCode = oRs.FieldValueString("AssetCode");
            lstAssetCode.Add(coAssetCode);
            oRs.MoveNext();
            coAssetCode = null;
          }
        }

        Connection.CloseResults(oRs);

        //loop through each unique asset code
        for (int i = 0; i < lstAssetCode.Count; i++)
        {
          CoGLAssetCode coAssetCode = lstAssetCode[i];

          strJournalNumber = "";
          // Each asset code gets its own transaction, committed before the next code starts, so
          // journals committed for earlier codes stay in place if a later code fails.
          Connection.BeginTrans("PostQJournalToJournal", ref isErrorSet);

          bLoop = true;
          while (bLoop)
          {
            // Uses the same numbering loop as Post, but the query is built with a quoted literal
            // instead of a parameter.
            strJournalNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.GLPosting, "GLAJ");
            if (!Connection.GetResults("SELECT 1 FROM GLAssetJournal WHERE JournalNumber = " + Basic.SQLQuotedString(strJournalNumber), out oRs))
            {
              bLoop = false;
            }
            Connection.CloseResults(oRs);
          }

          oCmd = new Command();
          oCmd.SetProcedure("GL_PostAssetQJournalToJournal", 9);
          oCmd.AddID("@vi_JournalID", 0, DG.DB.Command.ParameterDirection.Output);
          oCmd.AddString("@vs_JournalNumber", strJournalNumber, 32);
          oCmd.AddID("@vi_AssetCodeID", coAssetCode.ID);
          oCmd.AddString("@vs_UserID", Common.AppUserName, 10);
          oCmd.AddDate("@vd_Date", dDate);
          oCmd.AddInt("@vi_Period", Period);
          oCmd.AddInt("@vi_DatePeriod", DatePeriod);
          oCmd.AddString("@vs_Batch", strBatch, 32);
          oCmd.AddString("@vs_Description", strDescription, 128);
          oCmd.AddString("@vs_AssetCode", coAssetCode.AssetCode, 32);
          Connection.ExecuteCommand(oCmd);
          // The new journal's ID arrives through the output parameter and overwrites the previous
          // one, so only the last ID is returned.
          lRetItemID = oCmd.ParameterInt("@vi_JournalID");
          Connection.CommitTrans("PostQJournalToJournal", ref isErrorSet);
          oCmd = null;


          coAssetCode = null;
        }

        lstAssetCode = null;
        return lRetItemID;
      }
      finally
      {
        //Cleanup
        if (isErrorSet)
        {
          Connection.RollbackTrans("PostQJournalToJournal", isErrorSet);
        }
      }

    }


    /// <summary>
    /// Reloads journal lItemID and turns it into a new journal dated dtVoidDate, with every detail
    /// and dist amount negated. It then posts that journal with lItemID as the void ID. A positive
    /// lVoidingPeriod becomes the posting period; otherwise the period is derived from the void
    /// date's date period.
    /// </summary>
    public int Void(ref int lItemID, int lVoidingPeriod, DateTime dtVoidDate)
    {
      Core.CheckRights("GLAssetJournal", Core.CO_RIGHTS_ENUM.CO_VOID);

      // First load the form
      Load(lItemID);
      JournalID = IDNull;
      // Replaces the loaded number, so Post checks this value with Consts.IsNextRegCounterKey
      // instead of reusing the original number.
      JournalNumber = "(Next)";
      TransDate = dtVoidDate;
      DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(CoConnection.Instance.GL.GetPostPeriod(), dtVoidDate);
      if (lVoidingPeriod > 0)
      {
        Period = lVoidingPeriod;
      }
      else
      {
        Period = CoConnection.Instance.GL.MakePostPeriod(CoConnection.Instance.GL.GetPostPeriod(), DatePeriod);
      }
      Description = "Void: " + Description;

      CoGLAssetJournalDetail oDetail;

      for (int i = 0; i < Details.Count; i++)
      {
        oDetail = Details[i];
        Details[i].Amount = -Details[i].Amount;
        oDetail.AccumDepAmount = -oDetail.AccumDepAmount;
        // Load does not read BalanceSheetGroupID, so it is looked up again before Post writes it.
        oDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oDetail.BranchID, oDetail.DivisionID, "AssetJournalDetail");

        // Load set JournalID on each detail, so when that ID is positive this read of Dists loads
        // the original dists from the database before they are negated.
        for (int j = 0; j < oDetail.Dists.Count; j++)
        {
          oDetail.Dists[j].Amount = -oDetail.Dists[j].Amount;
        }

        oDetail = null;
      }
      return Post(lItemID);
    }

    /// <summary>
    /// With IDNull, resets every field and clears Details. Otherwise reads the header and its
    /// details in one batch and appends each detail to Details without clearing it first. If
    /// GetResults returns false, the object keeps its previous values.
    /// </summary>
    public void Load(int lItemID)
    {
      Results oRs = null;
      CoGLAssetJournalDetail oDetail = null;
      string strSQL = "";

      if (lItemID == IDNull)
      {
        JournalID = IDNull;
        JournalNumber = "";
        JournalType = "";
        _lTransactionTypeID = IDNull;
        TransDate = DateNull;
        Period = 0;
        DatePeriod = 0;
        Description = "";
        Details.Clear();
        return;
      }

      // The line break separates two SELECTs, so one call returns two result sets, read in order
      // through NextResults.
      strSQL = "SELECT * FROM GLAssetJournal WHERE JournalID = " + lItemID.ToString() + "\r\n";
      strSQL += "SELECT * FROM GLAssetJournalDetails d WHERE d.JournalID = " + lItemID.ToString();
      try
      {
        if (Connection.GetResults(strSQL, out oRs))
        {

          JournalID = oRs.FieldValueInt("JournalID");
          JournalNumber = oRs.FieldValueString("JournalNumber");
          JournalType = oRs.FieldValueString("Type");
          _lTransactionTypeID = oRs.FieldValueInt("TransactionTypeID");
          TransDate = oRs.FieldValueDateTime("Date");
          Period = oRs.FieldValueInt("Period");
          DatePeriod = oRs.FieldValueInt("DatePeriod");
          Description = oRs.FieldValueString("Description");

          if (oRs.NextResults())
          {
            while (oRs.HasMoreRecords())
            {
              oDetail = new CoGLAssetJournalDetail();
              oDetail.JournalID = lItemID;
              oDetail.DetailID = oRs.FieldValueInt("DetailID");
              oDetail.AssetID = oRs.FieldValueInt("AssetID");
              oDetail.GLID = oRs.NZFieldValueInt("GLID");
              oDetail.BranchID = oRs.FieldValueInt("BranchID");
              oDetail.DivisionID = oRs.FieldValueInt("DivisionID");
              oDetail.DeprFromDate = oRs.NZFieldValueDateTime("DeprFromDate");
              oDetail.DeprToDate = oRs.NZFieldValueDateTime("DeprToDate");
              oDetail.Amount = oRs.NZFieldValueCurrency("Amount");
              oDetail.AccumDepGLID = oRs.NZFieldValueInt("AccumDepGLID");
              oDetail.AccumDepAmount = oRs.NZFieldValueCurrency("AccumDepAmount");

              Details.Add(oDetail);
              oDetail = null;
              oRs.MoveNext();
            }
          }
        }
      }
      finally
      {
        Connection.CloseResults(oRs);
      }
    }

    /// <summary>
    /// Needs void rights. With IDNull the WHERE clause is empty, so both statements delete every
    /// queued dist and detail row for all creators; otherwise only rows for lAssetID are deleted.
    /// Dists are deleted before details. Returns false on every path that returns.
    /// </summary>
    public bool DeleteQueue(int lAssetID)
    {

      bool isErrorSet = false;

      try
      {
        System.String strSQL = string.Empty;
        System.String strWhere = string.Empty;
        Core.CheckRights("GLAssetJournal", Core.CO_RIGHTS_ENUM.CO_VOID);

        if (lAssetID != IDNull)
        {
          strWhere = " WHERE AssetID = " + lAssetID.ToString();
        }
        strSQL = "DELETE FROM GLQAssetJournalDetailDists " + strWhere + " DELETE FROM GLQAssetJournalDetails " + strWhere;

        Connection.BeginTrans("DeleteQueue", ref isErrorSet);
        Connection.Execute(strSQL);
        Connection.CommitTrans("DeleteQueue", ref isErrorSet);
      }
      finally
      {
        //Cleanup
        if (isErrorSet)
        {
          Connection.RollbackTrans("DeleteQueue", isErrorSet);
        }
      }

      return false;
    }

  }
}
