/*
 * Holds process-wide static helpers and caches for the business layer. It keeps the shared
 * connection instance, a lazily created client registry, and the GL posting-period list and year
 * flag, which are read from the GL registry subkey and kept until ClearCache resets them. It also
 * provides a position-based character scrambler and its inverse (plain or keyed), a posting-period
 * reader and advancer per module, and an equipment-history save. That save first links
 * sub-components to parents on the same transaction, then saves parents before their children, so
 * that children copy their parents' values after the parents have been updated.
 */
namespace DG.EA.BL
{

  using DG;
  using DG.DB.Utils;

  public static class CoDBUtilities
  {
    /// <summary>
    /// Set only through Setcocn. Every later use of cocn (branch lookups in the equipment code
    /// below) reads this one shared instance.
    /// </summary>
    private static CoConnectionInstance _CoConnection = null;

    public static CoConnectionInstance cocn
    {
      get { return _CoConnection; }
    }

    /// <summary>
    /// The cast throws InvalidCastException for any object that is not a CoConnectionInstance. A
    /// null passes the cast and clears the shared instance.
    /// </summary>
    internal static void Setcocn(object cn)
    {
      _CoConnection = (CoConnectionInstance)cn;
    }

    private const int CLS_ERROR_CODE = 81000;
    /// <summary>
    /// Fills both GL caches from the GL registry subkey. Both fields are reset to their "not
    /// loaded" values first, so if a read throws, the next getter access tries the whole load again
    /// instead of returning half-loaded data.
    /// </summary>
    private static void GLPostPeriodsLoad()
    {
      //placed this 'clear' here, so that when you access GL_GetPeriod(enumValue) all the keys get cleared
      //then the correct period gets loaded into the correct GL* variables
      _oGLPostPeriods = null;
      _iGLPostYearFlag = Utils.Consts.INDEX_INVALID;

      try
      {
        string lstrPeriods;
        string lstrPeriod;
        Utils.CoStrings lostrPeriods = new Utils.CoStrings();

        // PostPeriods is a comma-separated list with one entry per posting period. The number of
        // entries becomes the period count that GL_ClosePeriod wraps at.
        lstrPeriods = DG.DB.Utils.Core.GetRegValueEZString(DB.Utils.Core.REG_SUBKEY_ENUM.GL, "PostPeriods");

        // StrToken returns the next token and writes the rest of the string back into lstrPeriods.
        // The loop stops at the first empty token, so entries after an empty one are not added.
        lstrPeriod = DG.Utils.Token.StrToken(lstrPeriods, ",", ref lstrPeriods);
        while (lstrPeriod != "")
        {
          lostrPeriods.Add(lstrPeriod);
          lstrPeriod = DG.Utils.Token.StrToken(lstrPeriods, ",", ref lstrPeriods);
        }
        _oGLPostPeriods = lostrPeriods;
        lostrPeriods = null;
        //GL_PostYearFlag is blank because multiple branches can have multiple periods/years in GL
        //it just screws things up.
        _iGLPostYearFlag = DG.DB.Utils.Core.GetRegValueEZInt(DB.Utils.Core.REG_SUBKEY_ENUM.GL, "PostYearFlag");
      }
      catch
      {
        throw;
      }
    }

    /// <summary>
    /// Loads on first use. GL_GetPeriods and GL_PostYearFlag each trigger a full load, which
    /// refreshes both caches.
    /// </summary>
    public static Utils.CoStrings GL_GetPeriods
    {
      get
      {
        if (_oGLPostPeriods == null)
          GLPostPeriodsLoad();            
        
        return _oGLPostPeriods;
      }
    }

    public static int GL_PostYearFlag
    {
      get
      {
        // INDEX_INVALID is the "not loaded" sentinel. If the registry value itself equals that
        // sentinel, every access reloads from the registry.
        if (_iGLPostYearFlag == Utils.Consts.INDEX_INVALID)
          GLPostPeriodsLoad();

        return _iGLPostYearFlag;
      }
    }

    //bug 6302
    public static void ClearCache()
    {
      _oGLPostPeriods = null;
      _iGLPostYearFlag = Utils.Consts.INDEX_INVALID;

      ClientRegistry.ClearCache();
    }

    private static Utils.CoStrings _oGLPostPeriods = null;
    private static CoClientRegistry _objClientRegistry = null;
    private static int _iGLPostYearFlag = Utils.Consts.INDEX_INVALID;

    /// <summary>
    /// Created and initialized on first access, then reused for the life of the process until the
    /// static state is replaced.
    /// </summary>
    public static CoClientRegistry ClientRegistry
    {
      get
      {
        if (_objClientRegistry == null)
        {
          _objClientRegistry = new CoClientRegistry();
          _objClientRegistry.Init();
        }
        return _objClientRegistry;
      }
    }

    private const string ME_NAME = "CoDBUtilities";

    //This scrambler is a crippled version which copies functionality of the DOS scramler
    //as far as what it does to (and does not do) alpha/numberic/space/dash chars.
    private const string validchars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 -";
    /// <summary>
    /// Must equal validchars.Length. Both rotate helpers reduce modulo this value, so the result
    /// always indexes a character inside the set.
    /// </summary>
    private const int numchars = 64;

    /// <summary>
    /// One shared cryptographic generator, used only by MakeRandomKey for its leading random
    /// number.
    /// </summary>
    static private System.Security.Cryptography.RandomNumberGenerator _rnd = System.Security.Cryptography.RandomNumberGenerator.Create();

    /// <summary>
    /// Output has the same length as the input. Each character in the set is replaced by another
    /// character in the set, and the choice depends on its position i. The result is undone by
    /// DoUnScramble.
    /// </summary>
    public static string DoScramble(string TextToScramble)
    {
      System.Text.StringBuilder oToScramble = new System.Text.StringBuilder();
      oToScramble.Append(string.Empty);


      byte activechar = 0;
      // rots[0..2] are 1 and each later entry is the sum of the two before it, giving
      // 1,1,1,2,3,5,8,... Only indices 1..32 are read. Index 32 is never assigned and stays 0, so
      // positions 31, 63, ... are shifted by their position only.
      int[] rots = new int[33];
      var currentchar = string.Empty;

      if (TextToScramble.Length == 0)
      {
        return "";
      }

      for (int i = 0; i < 32; i++)
      {
        rots[i] = (i < 3 ? 1 : rots[i - 1] + rots[i - 2]);
      }

      for (int i = 0; i < TextToScramble.Length; i++)
      {
        currentchar = TextToScramble[i].ToString();

        // IndexOf returns -1 for characters not in the set, which becomes 0 here and sends the
        // character to the pass-through branch.
        activechar = (byte)(validchars.IndexOf(currentchar) + 1);
        if (activechar > 0)
        {
          // Example: "a" at i=0 has activechar 1. RotateByteRight(1, rots[1]=1) gives ((0+1)%64)+1
          // = 2, which is "b".
          activechar = RotateByteRight(activechar + i, rots[(i % 32) + 1]);
          oToScramble.Append(validchars[activechar - 1].ToString());
        }
        else
        {
          oToScramble.Append(currentchar);
        }
      }

      return oToScramble.ToString();
    }

    /// <summary>
    /// Inverse of DoScramble. It uses the same rotation table and the same position index,
    /// subtracting where DoScramble adds. Empty input gives an empty string because the loop never
    /// runs.
    /// </summary>
    public static string DoUnScramble(string TextToUnscramble)
    {

      System.Text.StringBuilder oToUnscramble = new System.Text.StringBuilder();
      oToUnscramble.Append(string.Empty);

      byte activechar = 0;
      var currentchar = string.Empty;
      int[] rots = new int[33];

      for (int i = 0; i < 32; i++)
      {
        rots[i] = (i < 3 ? 1 : rots[i - 1] + rots[i - 2]);
      }

      for (int i = 0; i < TextToUnscramble.Length; i++)
      {
        currentchar = TextToUnscramble[i].ToString();
        activechar = (byte)(validchars.IndexOf(currentchar) + 1);
        if (activechar > 0)
        {
          // activechar - i can be negative. RotateByteLeft wraps it back into 1..64. Example: "b"
          // at i=0 gives RotateByteLeft(2, 1) = ((1-1)%64)+1 = 1, which is "a".
          activechar = RotateByteLeft(activechar - i, rots[(i % 32) + 1]);
          oToUnscramble.Append(validchars[activechar - 1].ToString());
        }
        else
        {
          oToUnscramble.Append(currentchar);
        }
      }

      return oToUnscramble.ToString();
    }

    /// <summary>
    /// Same scheme as DoScramble, but each shift also adds the code of the key character at i %
    /// keyLen plus keySum. The same key is needed in DoKeyUnScramble to reverse it. Key must not be
    /// empty: with keyLen 0, the first in-set character throws DivideByZeroException at i % keyLen.
    /// </summary>
    public static string DoKeyScramble(string TextToScramble, string Key)
    {
      System.Text.StringBuilder oToScramble = new System.Text.StringBuilder();
      oToScramble.Append(string.Empty);

      byte activechar = 0;
      int[] rots = new int[33];
      var currentchar = string.Empty;
      int keySum = 0;

      if (TextToScramble.Length == 0)
      {
        return "";
      }

      for (int i = 0; i < 32; i++)
      {
        rots[i] = (i < 3 ? 1 : rots[i - 1] + rots[i - 2]);
      }

      var keyLen = Key.Length;
      // keySum weights each key character code by its index, so the first key character adds
      // nothing. Example: key "AB" gives 65*0 + 66*1 = 66.
      for (int i = 0; i < keyLen; i++)
      {
        keySum += (Key[i].ToString())[0] * i;
      }

      for (int i = 0; i < TextToScramble.Length; i++)
      {
        currentchar = TextToScramble[i].ToString();

        activechar = (byte)(validchars.IndexOf(currentchar) + 1);
        if (activechar > 0)
        {
          // Example: text "a", key "AB", i=0 gives 1+0+65+66 = 132. Then ((131+1)%64)+1 = 5, which
          // is "e".
          activechar = RotateByteRight(activechar + i + (Key[i % keyLen].ToString())[0] + keySum, rots[(i % 32) + 1]);
          oToScramble.Append(validchars[activechar - 1].ToString());
        }
        else
        {
          oToScramble.Append(currentchar);
        }
      }

      return oToScramble.ToString();
    }

    /// <summary>
    /// Reverses DoKeyScramble with the same Key by subtracting the identical key offsets and
    /// rotation.
    /// </summary>
    public static string DoKeyUnScramble(string TextToUnscramble, string Key)
    {

      System.Text.StringBuilder oToUnscramble = new System.Text.StringBuilder();
      oToUnscramble.Append(string.Empty);

      byte activechar = 0;
      var currentchar = string.Empty;
      int[] rots = new int[33];
      int keySum = 0;

      for (int i = 0; i < 32; i++)
      {
        rots[i] = (i < 3 ? 1 : rots[i - 1] + rots[i - 2]);
      }
      var keyLen = Key.Length;
      for (int i = 0; i < keyLen; i++)
      {
        keySum += (Key[i].ToString())[0] * i;
      }

      for (int i = 0; i < TextToUnscramble.Length; i++)
      {
        currentchar = TextToUnscramble[i].ToString();
        activechar = (byte)(validchars.IndexOf(currentchar) + 1);
        if (activechar > 0)
        {
          // Continuing the example: "e" gives 5-0-65-66 = -126. Then ((-127-1)%64)+1 = 0+1 = 1,
          // which is "a".
          activechar = RotateByteLeft(activechar - i - (Key[i % keyLen].ToString())[0] - keySum, rots[(i % 32) + 1]);
          oToUnscramble.Append(validchars[activechar - 1].ToString());
        }
        else
        {
          oToUnscramble.Append(currentchar);
        }
      }

      return oToUnscramble.ToString();
    }

    /// <summary>
    /// Treats Value as a 1-based position and returns a 1..64 position shifted forward by Rotation.
    /// Example: Value 64, Rotation 1 gives (64%64)+1 = 1, so "-" wraps to "a". Callers here pass
    /// non-negative values, so the remainder is never negative.
    /// </summary>
    static private byte RotateByteRight(int Value, int Rotation)
    {
      int lignumber = Value - 1;

      lignumber = (lignumber + Rotation);
      lignumber = (lignumber % numchars) + 1; //keep it in range

      return (byte)lignumber;
    }

    static private byte RotateByteLeft(int Value, int Rotation)
    {
      int lignumber = Value - 1;

      // C# % keeps the sign of the dividend, so a negative lignumber leaves a remainder in -63..0.
      lignumber = (lignumber - Rotation);
      lignumber = (lignumber % numchars) + 1; //keep it in range
      // Lifts the 0 and negative results into range. Example: remainder -62 plus 1 gives -61, plus
      // 64 gives 3.
      if (lignumber <= 0)
        lignumber += numchars;

      return (byte)lignumber;
    }



    /// <summary>
    /// Returns false without querying when the shared connection is closed. Otherwise lbooFound is
    /// the value GetResults returns for the lookup of the configured system database name.
    /// </summary>
    public static bool ServerInitialized()
    {
      bool lbooFound = false;
      string lstrSQL = string.Empty;
      DB.Results lResults = null;


      if (DB.Connection.IsOpen())
      {
        // Single quotes in the name are doubled, so the name stays inside the SQL string literal.
        // A null name is looked up as an empty string.
        lstrSQL = "SELECT * FROM Master..sysDatabases WHERE name = '" + (Environment.Common.SystemDatabaseName ?? string.Empty).Replace("'", "''") + "'";

        lbooFound = DB.Connection.GetResults(lstrSQL, out lResults);
        DB.Connection.CloseResults(lResults);
      }

      return lbooFound;
    }

    /// <summary>
    /// Only a connection that is already open is cycled. A closed connection is left closed. The
    /// reopen uses the server, company database, login and app name from Environment.Common.
    /// </summary>
    private static void ReInitializeConnections(DB.ConnectionClass odbi, bool bSqlUser)
    {
      if (odbi.IsOpen())
      {
        odbi.CloseConnection();

        odbi.OpenConnection(Environment.Common.SqlServerName,
                            Environment.Common.CompanyDatabase,
                            Environment.Common.SqlUserName,
                            Environment.Common.SqlPassword,
                            Environment.Common.ExecutingAppName);

      }
    }

    /// <summary>
    /// Reads the module's PostPeriod string from HKEY_LOCAL_MACHINE in the form
    /// period,year,allowPast,allowFuture. A blank value throws ApplicationException. A non-numeric
    /// period or year makes int.Parse throw FormatException.
    /// </summary>
    public static CoGLPeriod GL_GetPeriod(GL_PERIOD_MODULE_ENUM nModule)
    {
      CoGLPeriod objPeriod = null;
      string lstrPost = string.Empty;
      string lstrPeriod = string.Empty;
      string lstrRegistrySubKey = string.Empty;
      DB.Utils.Core.REG_SUBKEY_ENUM nSubkey = 0;

      nSubkey = GetRegSubKeyEnumFromGLPeriodModuleEnum(nModule);
      lstrRegistrySubKey = DB.Utils.Core.GetRegSubKeyText(nSubkey);

      objPeriod = new CoGLPeriod();
      // If the registry read yields null, Convert.ToString returns an empty string, so a missing
      // value takes the invalid-period branch.
      lstrPost = System.Convert.ToString(DB.Utils.Core.GetRegValue(DB.Utils.Core.REG_ROOT.HKEY_LOCAL_MACHINE,
                                                            lstrRegistrySubKey, "PostPeriod",
                                                   (int)DB.Utils.Core.REG_DATATYPE.REG_SZ));

      if (lstrPost.Trim().Length > 0)
      {
        lstrPeriod = Utils.Token.StrToken(lstrPost, ",", ref lstrPost);
        objPeriod.Period = int.Parse(lstrPeriod);

        lstrPeriod = Utils.Token.StrToken(lstrPost, ",", ref lstrPost);
        objPeriod.Year = int.Parse(lstrPeriod);

        lstrPeriod = Utils.Token.StrToken(lstrPost, ",", ref lstrPost);
        // Accepts "true" or "false" in any case. Any other token is parsed as a number, where zero
        // is false and any other value is true. Example: "1" gives true and "0" gives false.
        objPeriod.AllowPast = lstrPeriod.ToLower().Equals("true") ? true : lstrPeriod.ToLower().Equals("false") ? false : System.Convert.ToBoolean(double.Parse(lstrPeriod));

        lstrPeriod = Utils.Token.StrToken(lstrPost, ",", ref lstrPost);
        objPeriod.AllowFuture = lstrPeriod.ToLower().Equals("true") ? true : lstrPeriod.ToLower().Equals("false") ? false : System.Convert.ToBoolean(double.Parse(lstrPeriod));
      }
      else
      {
        //There was a problem loading the configured post period for enum nModule
        throw new System.ApplicationException("Invalid post period.");
      }

      return objPeriod;
    }

    /// <summary>
    /// Maps each of the six module values to the registry subkey with the same name. Any other
    /// value, for example an integer cast to the enum, throws ApplicationException.
    /// </summary>
    private static DG.DB.Utils.Core.REG_SUBKEY_ENUM 
                               GetRegSubKeyEnumFromGLPeriodModuleEnum(GL_PERIOD_MODULE_ENUM nModule)
    {
      DG.DB.Utils.Core.REG_SUBKEY_ENUM nSubKeyEnum;

      switch (nModule)
      {
        case GL_PERIOD_MODULE_ENUM.GL:
          nSubKeyEnum = DG.DB.Utils.Core.REG_SUBKEY_ENUM.GL;
          break;
        case GL_PERIOD_MODULE_ENUM.AR:
          nSubKeyEnum = DG.DB.Utils.Core.REG_SUBKEY_ENUM.AR;
          break;
        case GL_PERIOD_MODULE_ENUM.AP:
          nSubKeyEnum = DG.DB.Utils.Core.REG_SUBKEY_ENUM.AP;
          break;
        case GL_PERIOD_MODULE_ENUM.CB:
          nSubKeyEnum = DG.DB.Utils.Core.REG_SUBKEY_ENUM.CB;
          break;
        case GL_PERIOD_MODULE_ENUM.IC:
          nSubKeyEnum = DG.DB.Utils.Core.REG_SUBKEY_ENUM.IC;
          break;
        case GL_PERIOD_MODULE_ENUM.PR:
          nSubKeyEnum = DG.DB.Utils.Core.REG_SUBKEY_ENUM.PR;
          break;
        default:
          throw new System.ApplicationException("Invalid type requested.");
      }

      return nSubKeyEnum;
    }

    /// <summary>
    /// Moves the module's posting period forward by one. After the last period it wraps to period 1
    /// of the next year, then writes the result back to the module's PostPeriod value.
    /// </summary>
    public static void GL_ClosePeriod(GL_PERIOD_MODULE_ENUM nModule)
    {
      CoGLPeriod objPeriod = null;
      string lstrRegistrySubKey = string.Empty;
      Utils.CoStrings oPeriods = null;
      DG.DB.Utils.Core.REG_SUBKEY_ENUM nSubkey = 0;

      oPeriods = GL_GetPeriods;
      nSubkey = GetRegSubKeyEnumFromGLPeriodModuleEnum(nModule);
      lstrRegistrySubKey = DB.Utils.Core.GetRegSubKeyText(nSubkey);

      objPeriod = GL_GetPeriod(nModule);

      //Close the period by incrementing it.
      objPeriod.Period++;

      //Test to see if we need to bump the period and/or the year...
      if (objPeriod.Period > oPeriods.Count)
      {
        objPeriod.Year++;
        objPeriod.Period = 1;
      }

      GLLibrary.GL_SetPeriod(0,lstrRegistrySubKey,"PostPeriod", objPeriod);

      oPeriods = null;
    }

    /// <summary>
    /// Selects whose registry subkey GL_GetPeriod and GL_ClosePeriod read and write. Each member
    /// maps to the REG_SUBKEY_ENUM value with the same name.
    /// </summary>
    public enum GL_PERIOD_MODULE_ENUM
    {
      AR = 0,
      AP = 1,
      IC = 2,
      PR = 3,
      CB = 4,
      GL = 5
    }

    /// <summary>Purchasing codes of the return-to-vendor documents: the order's BaseTypeID and the shipments' TransactionTypeID.</summary>
    public enum POTransactionTypeEnum
    {
      RTVOrder = CoConstPurchases.BASETYPEID_RTVSHIPMENT,
      RTVShipment = CoConstPurchases.TRANSACTIONTYPEID_RTVSHIPMENT,
      RTVReturn = 49
    }

    /// <summary>TransactionTypeID of a fulfillment that ships and invoices from inventory.</summary>
    public enum TRANSACTION_TYPE_EMun
    {
      ttSoObsShipAndInvFulfill = (int)TransactionTypeIDEnum.PackSlipTransaction
    }

    /// <summary>The severity that a database check reports (CoConstErrors).</summary>
    public enum SelveliaDBActionResult
    {
      adrError = CoConstErrors.ERRORSEVERITY_ERROR,
      adrWarning = CoConstErrors.ERRORSEVERITY_WARNING
    }

    /// <summary>
    /// This function will make a 'random' string suitable for use as a 
    /// digital key or 'salt' to hashes or encryption.  It starts with a
    /// random number, then adds any other variables you want to include
    /// in the salt.
    /// </summary>
    /// <param name="oSaltParams">an array of object for you to pass into the
    /// function to help make the salt.</param>
    /// <returns></returns>
    public static string MakeRandomKey(params object[] oSaltParams)
    {
      byte[] lbytRandom = new byte[4];
      _rnd.GetBytes(lbytRandom);
      // Masking with int.MaxValue clears the sign bit, so the leading number is always within
      // 0..2147483647 and never starts with "-".
      string lstrVerify = (System.BitConverter.ToInt32(lbytRandom, 0) & int.MaxValue).ToString();

      foreach (object saltPart in oSaltParams)
      {
        lstrVerify += ("-" + saltPart.ToString());
      }

      return lstrVerify;
    }

    /// <summary>
    /// Maps IDs 1 to 3 to display names. Any other ID returns an empty string.
    /// </summary>
    public static string GetStockingCode(int lStockingCodeID)
    {
      string lstrStockingCodeName = string.Empty;

      switch (lStockingCodeID)
      {
        case 1:
          lstrStockingCodeName = "Stock";
          break;

        case 2:
          lstrStockingCodeName = "Special Order";
          break;

        case 3:
          lstrStockingCodeName = "Drop-ship";
          break;
      }

      return lstrStockingCodeName;
    }

    /// <summary>
    /// Maps IDs 1 to 3 to the matching WarehouseCostingChoice value. Any other ID returns 0.
    /// </summary>
    public static int GetWarehouseCostingTypeFlag(int lCostingTypeID)
    {
      int lCostingTypeFlag = 0;

      switch (lCostingTypeID)
      {
        case 1:
          lCostingTypeFlag = (int)Common.WarehouseCostingChoice.Average;
          break;

        case 2:
          lCostingTypeFlag = (int)Common.WarehouseCostingChoice.LIFO;
          break;

        case 3:
          lCostingTypeFlag = (int)Common.WarehouseCostingChoice.FIFO;
          break;
      }

      return lCostingTypeFlag;
    }
    /// <summary>
    /// Runs the Sh_DelayedTransactionFinalPost procedure for the given transaction type. The
    /// returned true does not depend on anything the procedure returns; it is reached whenever
    /// ExecuteCommand returns normally.
    /// </summary>
    public static bool ExecuteDelayedTransactionFinalPost(int iTransactionTypeID)
    {
      bool bolReturn = false;
      DB.Command cmd = null;

      cmd = new DB.Command();
      cmd.SetProcedure("Sh_DelayedTransactionFinalPost", 1);
      cmd.AddInt("@vi_Param1", iTransactionTypeID);
      DB.Connection.ExecuteCommand(cmd);
      cmd = null;
      bolReturn = true;

      return bolReturn;
    }
    /// <summary>
    /// For each item that has a parent, searches the same list for the first item whose equipment
    /// ID equals that ParentID. It then flags the child and records the parent's list index.
    /// Example: [A with ID 10, B with ParentID 10] flags B with index 0. Items without a match keep
    /// their existing flags.
    /// </summary>
    public static void EquipmentHistoryTracking_IdentifySubComponents(CoSCTrackingEquipments oTrEquipments)
    {
      CoSCTrackingEquipment oTargetTrackEquip = null;

      //Set the flags for those that are constrained by parents being on the same transaction
      for (int i = 0; i < oTrEquipments.Count; i++)
      {
        if (oTrEquipments[i].Equipment.ParentID != Basic.IDNull)
        {
          for (int j = 0; j < oTrEquipments.Count; j++)
          {
            oTargetTrackEquip = oTrEquipments[j];
            if (oTrEquipments[i].Equipment.ParentID == oTargetTrackEquip.Equipment.ID)
            {
              oTrEquipments[i].IsSubComponentWithParentOnSameTrans = true;
              oTrEquipments[i].SubComponentParentTransIndex = j;
              oTargetTrackEquip = null;
              break;
            }
            oTargetTrackEquip = null;
          }
        }
      }
      // Lets EquipmentHistoryTracking_Save skip this quadratic pass when it has already run for
      // this collection.
      oTrEquipments.SubComponentsAreIdentified = true;
    }
    /// <summary>
    /// Saves every item in two passes. The first pass saves all items not flagged as sub-components
    /// of a parent on the same list, and writes EzHistory items through SaveEzHistory. The second
    /// pass then copies each flagged child's values from its already-updated parent and saves the
    /// child. Running the passes in the other order would copy the parent's values from before its
    /// own update.
    /// </summary>
    public static void EquipmentHistoryTracking_Save(ref CoSCTrackingEquipments oTrEquipments, System.DateTime dtDate
       , string sReference, int lPeriod, int lTransactionTypeID, string sSubReference, int lTransactionID)
    {
      int lBillCodeID = Basic.IDNull;
      int lStatusID = Basic.IDNull;
      int lLastStatusID = Basic.IDNull;
      int lLastStatBaseID = Basic.IDNull;
      int lNewCustomerID = Basic.IDNull;
      int lConditionID = Basic.IDNull;
      CoSCEquipment oEquipment = null;
      CoSCEquipment oParentEquipment = null;
      CoARCustomer oNewCustomer = null;
      bool bEHTTreatCustomerAsLocation = false;
      CoSCTrackingEquipment oTargetTrackEquip = null;
      int lTargetEquipID = Basic.IDNull;
      string sTempSubReference = string.Empty;

      if (!oTrEquipments.SubComponentsAreIdentified)
        CoDBUtilities.EquipmentHistoryTracking_IdentifySubComponents(oTrEquipments);


      bEHTTreatCustomerAsLocation = DG.DB.Utils.Core.GetRegValueEZBool(DB.Utils.Core.REG_SUBKEY_ENUM.ST, "EHTTreatCustomerAsLocation");

      //First handle the previous parent (those not constrained by parent being on source trans)
      for (int i = 0; i < oTrEquipments.Count; i++)
      {
        oTargetTrackEquip = oTrEquipments[i];
        // EzHistory items skip the equipment update in both passes and are only written here,
        // whatever their sub-component flag.
        if (!oTargetTrackEquip.EzHistory)
        {
          if (!oTargetTrackEquip.IsSubComponentWithParentOnSameTrans)
          {
            oEquipment = oTrEquipments[i].Equipment;
            lBillCodeID = Basic.IDNull;
            lStatusID = Basic.IDNull;
            lNewCustomerID = Basic.IDNull;
            lConditionID = Basic.IDNull;

            // Untracked equipment skips the history-property handling but is still saved below
            // with the sub-reference.
            if (oEquipment.Track)
            {
              CoShTGEntryTypes oEntryTypes = oEquipment.TGHistoryProperties(Basic.IDNull, Basic.IDNull, true); ;
              oEntryTypes.MoveFirst();
              // Walks the tracked history properties and keeps the last value found for bill code,
              // status, location and condition. A property that is absent leaves its variable at
              // IDNull.
              while (!oEntryTypes.EOF())
              {
                switch (oEntryTypes.CurrentNode.SystemDefinitionID)
                {
                  case CoShTGAttributes.eSystemDefinition.EquipmentBillCode:
                    lBillCodeID = oEntryTypes.CurrentNode.IDValue;
                    break;
                  case CoShTGAttributes.eSystemDefinition.EquipmentStatus:
                    lStatusID = oEntryTypes.CurrentNode.IDValue;
                    break;
                  case CoShTGAttributes.eSystemDefinition.EquipmentLocation:
                    lNewCustomerID = oEntryTypes.CurrentNode.IDValue;
                    break;
                  case CoShTGAttributes.eSystemDefinition.EquipmentCondition:
                    lConditionID = oEntryTypes.CurrentNode.IDValue;
                    break;
                }


                oEntryTypes.MoveNext();
              }
              // Equipment with no ID and no status property is given status ID 1000.
              if (lStatusID == Basic.IDNull && oEquipment.ID == Basic.IDNull)
              {
                lStatusID = 1000;
              }

              if (lStatusID != Basic.IDNull)
              {
                // lLastStatusID and lLastStatBaseID carry over between items, so the BaseTypeID
                // query runs only when the status differs from the previous item's status.
                if (lStatusID != lLastStatusID)
                {
                  lLastStatBaseID = DG.DB.Connection.GetSingleDBValueInt("BaseTypeID", "ShEntryTypes", "ShEntryTypeID = " + lStatusID.ToString());
                }

                // If a new equipment is being built, then we need to fill in 2x2 info from the previous location            
                // Do this when not in a transaction detail level
                if (lLastStatBaseID == (int)Common.EquipmentStatusBaseTypes.InStock || (lNewCustomerID == Basic.IDNull && oEquipment.ID == Basic.IDNull && oEquipment.CustomerID == Basic.IDNull))
                {
                  lTargetEquipID = oTargetTrackEquip.TransBranchID;

                  // The branch comes from the transaction line first, then from the equipment.
                  // Having neither throws an InformationalException.
                  if (lTargetEquipID == Basic.IDNull)
                  {
                    lTargetEquipID = oEquipment.BranchID;
                    if (lTargetEquipID == Basic.IDNull)
                    {
                      throw new Exceptions.InformationalException("Branch is not specified for equipment history tracking.");
                    }
                  }
                  // Only when the customer changes are the branch customer's address and defaults
                  // copied and the contact fields cleared. Equipment already on the branch
                  // customer keeps its contacts.
                  if (oEquipment.CustomerID != CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).CustomerID)
                  {
                    oEquipment.CustomerID = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).CustomerID;
                    oEquipment.BillToID = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).CustomerID;
                    oEquipment.LocationID = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).CustomerID;
                    oEquipment.BillCodeID = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).BillCodeID;
                    oEquipment.Address = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).Address;
                    oEquipment.City = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).City;
                    oEquipment.State = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).State;
                    oEquipment.Zip = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).Zip;
                    oEquipment.Country = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).Country;
                    oEquipment.TerritoryID = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).DefaultTerritoryID;
                    oEquipment.TechnicianID = CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).DefaultTechnicianID;
                    oEquipment.AllowAutoMeterRequests = false;
                    oEquipment.EquipmentContactID = Basic.IDNull;
                    oEquipment.Contact = "";
                    oEquipment.ContactPhone = "";
                    oEquipment.ContactFax = "";
                    oEquipment.DecisionContactID = Basic.IDNull;
                    oEquipment.DecisionMaker = "";
                    oEquipment.DecisionMakerPhone = "";
                    oEquipment.DecisionMakerFax = "";
                    oEquipment.MeterContactID = Basic.IDNull;
                    oEquipment.ShipToContactID = Basic.IDNull;
                    oEquipment.OnSiteWarehouseID = Basic.IDNull;
                    oEquipment.BranchID = lTargetEquipID;
                  }
                  // Checked even when no copy happened above, so equipment sitting on a branch
                  // customer that has no default territory or technician throws here.
                  if (oEquipment.TerritoryID == Basic.IDNull || oEquipment.TechnicianID == Basic.IDNull)
                  {
                    throw new Exceptions.InformationalException("The territory or technician is not set on the branch customer for branch: " + CoDBUtilities.cocn.GL.Branches.GetBranch(lTargetEquipID).BranchNumber);
                  }
                }

                if (lBillCodeID != Basic.IDNull)
                  oEquipment.BillCodeID = lBillCodeID;

                if (lStatusID != Basic.IDNull)
                  oEquipment.StatusID = lStatusID;

                if (lConditionID != Basic.IDNull)
                {
                  oEquipment.ConditionID = lConditionID;
                }

                //For condition, given the high degree of trust for this input (e.g. user
                //interaction doesn't change it, no histories use it, just save it to make
                //sure that in sell forecast it doesn't get downgrade to 'not in a correct condition' or something.
                if (lNewCustomerID != Basic.IDNull)
                {
                  if (lNewCustomerID != oEquipment.CustomerID)
                  {
                    if (oNewCustomer != null)
                    {
                      if (lNewCustomerID != oNewCustomer.CustomerID)
                        oNewCustomer = null;
                    }
                    if (oNewCustomer == null)
                    {
                      oNewCustomer = new CoARCustomer();
                      oNewCustomer.Load(null, lNewCustomerID);
                    }
                    EquipmentHistoryTracking_SetInfoFromCustomer(oEquipment, oNewCustomer, bEHTTreatCustomerAsLocation);
                  }
                }

                // This must be above the .Save(), if not, any pending tg changes will be saved AFTER the statind_id change.  The logic when changing
                // a status on a transaction checks the LAST saved tg first.   
                lLastStatusID = lStatusID;
              }
            }
            //AND...Not sure we really need this second one (from why v4...left in just in case...but it's confusing...
            if (lConditionID != Basic.IDNull)
              oEquipment.ConditionID = lConditionID;

            // A line-level sub-reference takes priority. The method's sSubReference is used only
            // when the line's is empty.
            if (oTargetTrackEquip.TransSubReference != "")
            {
              sTempSubReference = oTargetTrackEquip.TransSubReference;
            }
            else
            {
              sTempSubReference = sSubReference;
            }
            oEquipment.Save((int)CoSCEquipment.EntryOriginTypes.System, dtDate, sReference, lPeriod, lTransactionTypeID, sTempSubReference, lTransactionID, false, oTargetTrackEquip.TrackingTransDetailID);
          }
          oEquipment = null;
        }
        else
        {
          //This is always SYS...
          oTargetTrackEquip.SaveEzHistory(oTargetTrackEquip.Equipment.ID, dtDate, lPeriod, lTransactionTypeID, sReference, lTransactionID);
        }
        oTargetTrackEquip = null;
      }

      //Now handle subcomponents whose parents are on the same transaction (jira #4527)
      for (int i = 0; i < oTrEquipments.Count; i++)
      {
        oTargetTrackEquip = oTrEquipments[i];
        // Only flagged children are handled here. Their parents were saved in the first pass, so
        // the fields copied below are the parents' final values.
        if (oTargetTrackEquip.IsSubComponentWithParentOnSameTrans)
        {
          if (!oTargetTrackEquip.EzHistory)
          {
            oEquipment = oTrEquipments[i].Equipment;
            //Only do if part of a unit...this should be right for this condition?
            if (oEquipment.Track)
            {
              lConditionID = Basic.IDNull;
              CoShTGEntryTypes oEntryTypes = oEquipment.TGHistoryProperties(Basic.IDNull, Basic.IDNull, true);
              oEntryTypes.MoveFirst();
              while (!oEntryTypes.EOF())
              {
                // Only the condition property is read for a child. Status, customer and location
                // all come from the parent.
                var odSysDefID = oEntryTypes.CurrentNode.SystemDefinitionID;
                switch (odSysDefID)
                {
                  case CoShTGAttributes.eSystemDefinition.EquipmentCondition:
                    lConditionID = oEntryTypes.CurrentNode.IDValue;
                    break;
                }
                oEntryTypes.MoveNext();
              }

              //Based on the parent and child both being on the same transaction...we need to + the summary records
              //of the parent into the child.

              oParentEquipment = oTrEquipments[oTargetTrackEquip.SubComponentParentTransIndex].Equipment;

              oEquipment.CustomerID = oParentEquipment.CustomerID;
              oEquipment.BillToID = oParentEquipment.BillToID;
              oEquipment.LocationID = oParentEquipment.LocationID;
              oEquipment.TerritoryID = oParentEquipment.TerritoryID;
              oEquipment.TechnicianID = oParentEquipment.TechnicianID;
              oEquipment.BranchID = oParentEquipment.BranchID;
              oEquipment.BillCodeID = oParentEquipment.BillCodeID;
              oEquipment.Address = oParentEquipment.Address;
              oEquipment.City = oParentEquipment.City;
              oEquipment.State = oParentEquipment.State;
              oEquipment.Zip = oParentEquipment.Zip;
              oEquipment.Country = oParentEquipment.Country;
              // Non-metered children always get false for auto meter requests, whatever the parent
              // has.
              if (oEquipment.IsMetered)
              {
                oEquipment.AllowAutoMeterRequests = oParentEquipment.AllowAutoMeterRequests;
              }
              else
              {
                oEquipment.AllowAutoMeterRequests = false;
              }
              oEquipment.EquipmentContactID = oParentEquipment.EquipmentContactID;
              oEquipment.Contact = oParentEquipment.Contact;
              oEquipment.ContactPhone = oParentEquipment.ContactPhone;
              oEquipment.ContactFax = oParentEquipment.ContactFax;
              oEquipment.DecisionContactID = oParentEquipment.DecisionContactID;
              oEquipment.DecisionMaker = oParentEquipment.DecisionMaker;
              oEquipment.DecisionMakerPhone = oParentEquipment.DecisionMakerPhone;
              oEquipment.DecisionMakerFax = oParentEquipment.DecisionMakerFax;
              oEquipment.DecisionMakerFax = oParentEquipment.DecisionMakerFax;
              oEquipment.MeterContactID = oParentEquipment.MeterContactID;
              oEquipment.ShipToContactID = oParentEquipment.ShipToContactID;
              oEquipment.OnSiteWarehouseID = oParentEquipment.OnSiteWarehouseID;
              oEquipment.StatusID = oParentEquipment.StatusID;
              oEquipment.BranchID = oParentEquipment.BranchID;
              // Applied only when a positive condition ID was found. Otherwise the child keeps its
              // current condition.
              if (lConditionID > 0)
                oEquipment.ConditionID = lConditionID;

              oParentEquipment = null;

              if (oTargetTrackEquip.TransSubReference != "")
              {
                sTempSubReference = oTargetTrackEquip.TransSubReference;
              }
              else
              {
                sTempSubReference = sSubReference;
              }
              oEquipment.Save((int)CoSCEquipment.EntryOriginTypes.System, dtDate, sReference, lPeriod, lTransactionTypeID, sTempSubReference, lTransactionID, false, oTargetTrackEquip.TrackingTransDetailID);
              oEquipment = null;
            }
            else
            {
              oTargetTrackEquip.SaveEzHistory(oTargetTrackEquip.Equipment.ID, dtDate, lPeriod, lTransactionTypeID, sReference, lTransactionID);
            }
          }
          oTargetTrackEquip = null;
        }
      }
    }
    /// <summary>
    /// Copies a customer's location, defaults and contacts onto the equipment. A null customer
    /// leaves the equipment unchanged.
    /// </summary>
    public static void EquipmentHistoryTracking_SetInfoFromCustomer(CoSCEquipment oEquip, CoARCustomer oCust, bool bEHTTreatCustomerAsLocation)
    {
      if (oCust != null)
      {
        //My understanding of this has always been:
        //   Parent customers should not be allowed to have equipment on their master accounts (e.g. a parent customer)
        //   BUT children or unrelated customers...certainly can.  So the only reason to change the customer# on the equip
        //   is if the company registry setting is on, and there is a parent.
        //When equip moves between customers, we need to set the CustomerID on the
        //equipment to the parent. If we disallow items at the parent level of the customer   
        if (bEHTTreatCustomerAsLocation && oCust.ParentCustomerID > 0)
        {
          oEquip.CustomerID = oCust.ParentCustomerID;
          oEquip.BillToID = oCust.ParentCustomerBillToID;
        }
        else
        {
          oEquip.CustomerID = oCust.CustomerID;
          oEquip.BillToID = oCust.BillToID;
        }

        //3-24-17 Not sure how this was happening before, but we need to prevent
        //equipment from hanging out on 0 bill to customers!
        if (oEquip.BillToID <= 0)
        {
          oEquip.BillToID = oCust.CustomerID;
        }

        oEquip.LocationID = oCust.CustomerID;

        oEquip.Address = oCust.Address;
        oEquip.City = oCust.City;
        oEquip.State = oCust.State;
        oEquip.Zip = oCust.Zip;
        oEquip.Country = oCust.Country;
        // The territory and technician are only overwritten when the customer has a positive
        // value. Any that remain 0 fall back to the customer's branch defaults. The check here is
        // for 0, not for IDNull.
        if (oCust.TerritoryID > 0)
          oEquip.TerritoryID = oCust.TerritoryID;
        if (oCust.TechnicianID > 0)
          oEquip.TechnicianID = oCust.TechnicianID;
        if (oEquip.TerritoryID == 0 || oEquip.TechnicianID == 0)
        {
          if (oEquip.TerritoryID == 0)
            oEquip.TerritoryID = CoDBUtilities.cocn.GL.Branches.GetBranch(oCust.BranchID).DefaultTerritoryID;
          if (oEquip.TechnicianID == 0)
            oEquip.TechnicianID = CoDBUtilities.cocn.GL.Branches.GetBranch(oCust.BranchID).DefaultTechnicianID;
        }

        oEquip.AllowAutoMeterRequests = oCust.AllowAutoMeterRequests;

        oEquip.EquipmentContactID = oCust.EquipmentContactID;
        // A missing contact object blanks its name, phone and fax, while the contact ID is still
        // copied from the customer.
        if (oCust.EquipmentContact != null)
        {
          oEquip.Contact = oCust.EquipmentContact.PrefFullName;
          oEquip.ContactPhone = oCust.EquipmentContact.Phone1;
          oEquip.ContactFax = oCust.EquipmentContact.Fax;
        }
        else
        {
          oEquip.Contact = "";
          oEquip.ContactPhone = "";
          oEquip.ContactFax = "";
        }

        oEquip.DecisionContactID = oCust.DecisionContactID;
        if (oCust.DecisionContact != null)
        {
          oEquip.DecisionMaker = oCust.DecisionContact.PrefFullName;
          oEquip.DecisionMakerPhone = oCust.DecisionContact.Phone1;
          oEquip.DecisionMakerFax = oCust.DecisionContact.Fax;
        }
        else
        {
          oEquip.DecisionMaker = "";
          oEquip.DecisionMakerPhone = "";
          oEquip.DecisionMakerFax = "";
        }

        oEquip.MeterContactID = oCust.MeterContactID;
        oEquip.ShipToContactID = oCust.EquipmentShipToContactID;
        oEquip.OnSiteWarehouseID = oCust.OnSiteWarehouseID;
				oEquip.BranchID = oCust.BranchID;
      }
    }
    /// <summary>
    /// Does nothing for an ID of 0 or less. Otherwise it runs SHCreateEventNote with the current
    /// app user. The 7 passed to SetProcedure equals the number of parameters added after it, and
    /// each AddString call carries its own size: 32, 32, 1024 and 8.
    /// </summary>
    public static void CreateEventNote(string sModuleName, string sPKFieldName, int lID, string sNote, bool UsesES, bool UsesS)
    {
      DB.Command cmd = null;

      if (lID > 0)
      {
        cmd = new DB.Command();
        cmd.SetProcedure("SHCreateEventNote", 7);
        cmd.AddString("@ModuleName", sModuleName, 32);
        cmd.AddString("@PKField", sPKFieldName, 32);
        cmd.AddID("@ObjectID", lID);
        cmd.AddString("@Note", sNote, 1024);
        cmd.AddString("@UserID", Environment.Common.AppUserName, 8);
        cmd.AddBool("@UsesES", UsesES);
        cmd.AddBool("@UsesS", UsesS);
        DB.Connection.ExecuteCommand(cmd);
        cmd = null;
      }
    }
    /// <summary>
    /// Same as the full overload, with UsesS fixed to true.
    /// </summary>
    public static void CreateEventNote(string sModuleName, string sPKFieldName, int lID, string sNote, bool UsesES)
    {
      CreateEventNote(sModuleName, sPKFieldName, lID, sNote, UsesES, true);
    }
    /// <summary>
    /// Same as the full overload, with UsesES false and UsesS true.
    /// </summary>
    public static void CreateEventNote(string sModuleName, string sPKFieldName, int lID, string sNote)
    {
      CreateEventNote(sModuleName, sPKFieldName, lID, sNote, false, true);
    }
  }
}
