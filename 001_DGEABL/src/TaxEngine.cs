namespace DG.EA.BL
{
  using System;
  using System.Collections.Generic;

  using DG.DB;
  using DG.Exceptions;
  using DG.Utils.LBI;

  public class TaxEngine
  {
    public const string TaxDisplayUnknownValue = "???";

    // Dictionary to map engine types to terminology in tools/teams
    private static Dictionary<TaxEngines, string> TaxEngineNames =
      new Dictionary<TaxEngines, string>() {
        {TaxEngines.AVALARA, "AvaTaxEngine"},
        {TaxEngines.DGI, "DGITaxEngine"},
        {TaxEngines.EXACTOR, "CommonTaxEngine"},
        {TaxEngines.NOTAPPLICABLE, ""}
      };

    #region Engine instances
    private static ITaxEngine _AvaTaxEngine = null;
    private static ITaxEngine _DGITaxEngine = null;
    private static ITaxEngine _ExactorTaxEngine = null;

    private static ITaxEngine AvaTaxEngine
    {
      get
      {
        return GetAndPopulateTaxEngineStateVar(ref _AvaTaxEngine, TaxEngines.AVALARA);
      }
    }

    private static ITaxEngine DGITaxEngine
    {
      get
      {
        return GetAndPopulateTaxEngineStateVar(ref _DGITaxEngine,TaxEngines.DGI);
      }
    }

    private static ITaxEngine ExactorTaxEngine
    {
      get
      {
        return GetAndPopulateTaxEngineStateVar(ref _ExactorTaxEngine, TaxEngines.EXACTOR);
      }
    }

    /// <summary>
    /// Creates the engine on first use only; a null load result is not cached, so the next access
    /// retries the load.
    /// </summary>
    private static ITaxEngine GetAndPopulateTaxEngineStateVar(ref ITaxEngine stateVar, TaxEngines taxEngine)
    {
      if (null == stateVar)
      {
        stateVar = GetTaxEngineAndLoadProperties(taxEngine);
      }

      return stateVar;
    }

    /// <summary>
    /// Loads the engine type named in TaxEngineNames from the coshTX assembly and reads its stored
    /// properties before first use.
    /// </summary>
    private static ITaxEngine GetTaxEngineAndLoadProperties(TaxEngines taxEngine)
    {
      var transactionEngine =
        (ITaxEngine)DG.Utils.LBI.AssemblyLoader.GetAssemblyObject("coshTX", TaxEngineNames[taxEngine]);

      if (transactionEngine != null) transactionEngine.PropertiesLoad();

      return transactionEngine;
    }
    #endregion

    #region EngineType
    public enum TaxEngines
    {
      DGI,
      AVALARA,
      EXACTOR,
      NOTAPPLICABLE = -1
    }

    public static TaxEngines EngineGet(string engineTypeName)
    {
      return (TaxEngines)Enum.Parse(typeof(TaxEngines), engineTypeName);
    }

    /// <summary>
    /// NOTAPPLICABLE yields null, and callers treat a null engine as "no engine", so every caller
    /// must check for null.
    /// </summary>
    public static ITaxEngine EngineGet(TaxEngines engineType)
    {
      switch (engineType)
      {
        case TaxEngines.NOTAPPLICABLE: { return null; }
        case TaxEngines.DGI: { return DGITaxEngine; }
        case TaxEngines.AVALARA: { return AvaTaxEngine; }
        case TaxEngines.EXACTOR: { return ExactorTaxEngine; }
        default: { throw new FatalException("Sales Tax engine not properly configured, invalid engine selected."); }
      }
    }

    public static bool IsDGITaxEngineEnabled()
    {
      return DGITaxEngine.Properties.GetBoolValue("Enabled");
    }

    /// <summary>
    /// Throws for NOTAPPLICABLE because EngineGet returns null for it; EnginesGetInfo skips that
    /// value for this reason.
    /// </summary>
    public static Dictionary<string, object> EngineGetInfo(TaxEngines e)
    {
      return new Dictionary<string, object>() { 
                { "name", e.ToString() },
                { "enabled", EngineGet(e).Properties.GetBoolValue("Enabled") }
            };
    }

    public static List<Dictionary<string, object>> EnginesGetInfo()
    {
      List<Dictionary<string, object>> l = new List<Dictionary<string, object>>();
      foreach (TaxEngines val in Enum.GetValues(typeof(TaxEngines)))
      {
        if (TaxEngines.NOTAPPLICABLE == val) continue;
        l.Add(EngineGetInfo(val));
      }
      return l;
    }

    /// <summary>
    /// Each engine is loaded if needed and its Enabled flag is saved as false; NOTAPPLICABLE has no
    /// engine and is skipped.
    /// </summary>
    public static void DisableAllEngines()
    {
      foreach (TaxEngines val in Enum.GetValues(typeof(TaxEngines)))
      {
        if (TaxEngines.NOTAPPLICABLE == val) continue;
        ITaxEngine engine = EngineGet(val);
        ITaxEngineProperties p = engine.Properties;
        p.SetValue("Enabled", false);
        engine.PropertiesSave(p);
      }
    }

    public static bool AllEnginesDisabled
    {
      get
      {
        foreach (TaxEngines val in Enum.GetValues(typeof(TaxEngines)))
        {
          if (TaxEngines.NOTAPPLICABLE == val) continue;
          ITaxEngine engine = EngineGet(val);
          if (engine.Properties.GetBoolValue("Enabled")) return false;
        }
        return true;
      }
    }
    #endregion

    #region TaxCalculation
    /// <summary>
    /// Null TaxDetails means another component set up the invoice, so 0 is returned and no engine
    /// is consulted.
    /// </summary>
    public static DG.DB.currency CalcTax(CoDGInvoiceBase oInvoice)
    {
      if (oInvoice.TaxDetails == null)
      {
        // eCommerce may have initialized this rather than DGI
        return (DG.DB.currency)0;
      }

      var engine = EngineGetForTransaction(oInvoice);

      // With no engine, existing details are cleared so that stale per-authority lines never
      // outlive a zero total.
      if (engine == null)
      {
        oInvoice.TaxDetails.Clear();
        return (DG.DB.currency)0;
      }
      else
      {
        return (DG.DB.currency)engine.CalcTax(oInvoice);
      }
    }

    public static void CommitTax(CoDGInvoiceBase oInvoice, bool bRollback)
    {
      ITaxEngine engine = EngineGetForTransaction(oInvoice);
      if (engine != null) engine.CommitTax(oInvoice, bRollback);
    }

    public static void CommitTax(
      CoDGInvoiceBase objSCARInvoice,
      string sTaxTempTransNumber,
      string sTaxCompanyCode,
      DG.DB.currency cTaxTotalAmount,
      DG.DB.currency cTaxTotalTax)
    {
      var engine = EngineGetForTransaction(objSCARInvoice);
      if (engine != null) engine.CommitTax(objSCARInvoice, sTaxTempTransNumber, sTaxCompanyCode, cTaxTotalAmount, cTaxTotalTax);
    }

    public static void CancelTax(TaxEngines enEngine, string CompanyCode, string sTempTransNumber)
    {
      var engine = EngineGet(enEngine);
      if (engine != null) engine.CancelTax(CompanyCode, sTempTransNumber);
    }

    #endregion

    #region TaxReporting
    public static string TaxCompanyCode(CoDGInvoiceBase oInvoice)
    {
      ITaxEngine engine = EngineGetForTransaction(oInvoice);
      return engine != null ? engine.TaxCompanyCode(oInvoice) : "";
    }

    /// <summary>
    /// An invoice with no real tax code is always treated as delayed, before any engine lookup, so
    /// it cannot throw for a missing enabled engine.
    /// </summary>
    public static bool EngineCalcDelayed(CoDGInvoiceBase oInvoice)
    {
      if (IsTaxEngineNotApplicable(oInvoice))
        return true;

      var engine = EngineGetForTransaction(oInvoice);
      return (engine == null || engine.TaxCalcDelayed);
    }

    /// <summary>
    /// With an engine, results show only when it allows it and at least one detail exists;
    /// TaxDetails must not be null here.
    /// </summary>
    public static bool EngineResultsShow(CoDGInvoiceBase oInvoice)
    {
      var engine = EngineGetForTransaction(oInvoice);
      return engine == null || (engine.TaxResultsShow && oInvoice.TaxDetails.Count > 0);
    }

    public static ITaxEngine EngineGetForTransaction(CoDGInvoiceBase oInvoice)
    {
      return EngineGet(EngineTypeGetForTransaction(oInvoice));
    }

    public static void ThrowInconsistentTaxEngineException()
    {
      throw new InformationalException("[One of the tax codes specified invokes a configured tax engine, while others are present that do not match that engine.  The tax amount cannot be calculated with an integrated tax engine unless all tax codes on the transaction are consistent with that engine.]");
    }
    #endregion

    #region TaxModules
    public enum TaxModule
    {
      // receivables
      SOF = 0,
      AR,
      SO,

      // contracts
      SC,
      SCI,

      // payables
      AP,

      // purchasing
      PO
    }

    public static bool IsInvoiceAccountsPayable(CoDGInvoiceBase theInvoice)
    {
      TaxModule mod = InvoiceTaxModuleGet(theInvoice);
      return (TaxModule.AP == mod || TaxModule.PO == mod);
    }

    /// <summary>
    /// True when there are no distinct tax codes, or the only one is the null ID.
    /// </summary>
    public static bool IsTaxEngineNotApplicable(CoDGInvoiceBase theInvoice)
    {
      return
        theInvoice.TaxCodesDistinctList == null ||
        0 == theInvoice.TaxCodesDistinctList.Length ||
        (1 == theInvoice.TaxCodesDistinctList.Length && DG.DB.Utils.Basic.IDNull == theInvoice.TaxCodesDistinctList[0]);
    }

    /// <summary>
    /// A void is reverted with an external engine only when its single distinct tax code equals
    /// that engine's TaxCodeID; anything else, including zero or several codes, goes to DGI.
    /// TaxCodesDistinctList must not be null here.
    /// </summary>
    private static TaxEngines EngineTypeGetForVoidTransaction(CoDGInvoiceBase voidInvoice)
    {
      // For a void transaction, we need to:
      //   1) Determine whether this transaction was calculated by an integrated tax engine
      //   2) Do our very best to revert with that engine, or throw an exception gracefully (we cannot complete the transaction if we cannot revert the tax)

      // We make a series of assumptions:
      //    a) it is virtually impossible that an integrated tax engine would ever be chosen as a tax code for a non-eCommerce transaction because those codes are never exposed
      //    b) no integrated tax engine enterprise would ever configure two TC records using an integrated tax engine as an actual TC for transactions (one TC record should have integrated AND taxability enabled, the other should be disabled)
      
      // So for a void transaction, if there are not exactly 1 distinct TC on the transaction, the void is definitely not using an integrated tax engine
      if (1 == voidInvoice.TaxCodesDistinctList.Length)
      {
        // so essentially, if this void objectInstance has an integrated tax engine applied...
        if (voidInvoice.TaxCodesDistinctList[0] == AvaTaxEngine.TaxCodeID)
        {
          // by definition, the engine is Avalara
          return TaxEngines.AVALARA;
        }
        else if (voidInvoice.TaxCodesDistinctList[0] == ExactorTaxEngine.TaxCodeID)
        {
          // by definition, the engine is Exactor
          return TaxEngines.EXACTOR;
        }
      }

      // if the invoice we're voiding doesn't meet the two aforementioned criteria, we need to revert the tax with the internal engine
      return TaxEngines.DGI;
    }

    /// <summary>
    /// Payables and purchasing always use DGI and voids are routed by tax code, both before any
    /// Enabled check. Otherwise the order DGI, Avalara, Exactor sets priority when more than one is
    /// enabled.
    /// </summary>
    private static TaxEngines EngineTypeGetForTransaction(CoDGInvoiceBase oInvoice)
    {
      if (IsInvoiceAccountsPayable(oInvoice)) { return TaxEngines.DGI; }

      // this stips any voids of the need to check if a particular engine applies to the transaction
      // we accommalate for this scenario later...
      if (oInvoice.IsVoid) { return EngineTypeGetForVoidTransaction(oInvoice); }

      // these checks are performed in a specific order, DGI Integrated Tax Enginer has priority over Avalar and/or Exactor

      if (DGITaxEngine.Properties.GetBoolValue("Enabled")) { return TaxEngines.DGI; }

      if (AvaTaxEngine.Properties.GetBoolValue("Enabled")) { return TaxEngines.AVALARA; }

      if (ExactorTaxEngine.Properties.GetBoolValue("Enabled")) { return TaxEngines.EXACTOR; }

      // if we have not yet returned a tax engine type at this point, none are enabled so throw an exception
      throw new InformationalException("There is no enabled tax engine...It is necessary to enable one and only one tax engine in tools/options.");
    }

    /// <summary>
    /// Dropping the cached references forces the next access to reload each engine and its
    /// properties; objects already handed out stay usable.
    /// </summary>
    public static void ResetEngines()
    {
      // we purposefully do not destroy the instances because they can possible be used down the chain as a reference still
      _AvaTaxEngine = null;
      _DGITaxEngine = null;
      _ExactorTaxEngine = null;
    }

    /// <summary>
    /// Maps the numeric transaction type to its module; an unlisted type throws rather than falling
    /// back to a default module.
    /// </summary>
    public static TaxModule InvoiceTaxModuleGet(CoDGInvoiceBase oInvoice)
    {
      switch (oInvoice.TransactionTypeID)
      {
        case 1:  // TRANSTYPE_SHIP_REGULAR_INV:
        case 2:  // TRANSTYPE_SHIP_CONT_INV:
        case 3:  // TRANSTYPE_SHIP_SVC_CHG:
        case 12: // TRANSTYPE_INVOICE:
        case 13: // TRANSTYPE_CHARGE:
        case 31: // TRANSTYPE_TERMINAL_BILLING
          {
            return TaxEngine.TaxModule.SOF;
          }

        case 4: // TRANSTYPE_BILL_REGULAR_INV:
        case 5: // TRANSTYPE_BILL_CONT_INV:
        case 6: // TRANSTYPE_BILLING
          {
            return TaxEngine.TaxModule.AR;
          }

        case 107: // TRANSTYPE_COMMERCE_ORDER:
          {
            return TaxEngine.TaxModule.SO;
          }

        case 7:  //TRANSTYPE_CONTRACT_FIXED
        case 8:  //TRANSTYPE_CONTRACT_FLEXIBLE
          {
            return TaxEngine.TaxModule.SC;
          }

        case 9:  //TRANSTYPE_CONTRACT_INVOICE_REGULAR
        case 10: //TRANSTYPE_CONTRACT_INVOICE_CONT
        case 11: //TRANSTYPE_CONTRACT_INVOICE_BASE
          {
            return TaxEngine.TaxModule.SCI;
          }

        case 40: //TRANSTYPE_AP_INVOICE_REGULAR
        case 41: //TRANSTYPE_AP_INVOICE_CONT
        case 42: // TRANSTYPE_AP_INVOICE
          {
            return TaxEngine.TaxModule.AP;
          }

        case 43: // TRANSTYPE_PO_REGULAR
        case 44: // TRANSTYPE_PO_CONTMNT
        case 45: // TRANSTYPE_PURCH_ORDER
          {
            return TaxEngine.TaxModule.PO;
          }

        default: throw new ApplicationException("Unknown taxed object.  Tax cannot be calculated.");
      }
    }
    #endregion
  }
}
