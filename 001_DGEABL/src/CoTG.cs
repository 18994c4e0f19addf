using System;
using DG.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoTG_NET.CoTG")]
    public class CoTG
    {
        private const string ME_NAME = "CoTG";

        private int _AttributeChangeStatusID = DB.Utils.Basic.IDNull;

        private bool _bTrackingEnabled;
        private bool _bOnlyDisplayRequired;
        private bool _bForwardingEnabled;
        private bool _bCustomPropertiesEnabled;

        public CoTG()
        {
            _AttributeChangeStatusID = DB.Utils.Basic.IDNull;
            _bTrackingEnabled = DB.Utils.Core.GetRegValueEZBool(DB.Utils.Core.REG_SUBKEY_ENUM.TRACKING_GROUPS, "EnableTracking");
            _bOnlyDisplayRequired = DB.Utils.Core.GetRegValueEZBool(DB.Utils.Core.REG_SUBKEY_ENUM.TRACKING_GROUPS, "OnlyDisplayRequired");
            _bForwardingEnabled = DB.Utils.Core.GetRegValueEZBool(DB.Utils.Core.REG_SUBKEY_ENUM.TRACKING_GROUPS, "ForwardAnswers");
            _bCustomPropertiesEnabled = DB.Utils.Core.GetRegValueEZBool(DB.Utils.Core.REG_SUBKEY_ENUM.TRACKING_GROUPS, "EnableCustomProperties");
        }

        public bool ResetTrackingVisble(IEHTrackingTransDetail oDetail, bool bClearEquipment)
        {
            if (oDetail == null)
            {
                return false;
            }
            if (TrackingEnabled)
            {
                if (bClearEquipment)
                {
                    oDetail.ClearEquipment();
                }
                CoSCEquipment oEq = oDetail.Equipment;
                if (oEq == null)
                {
                    return false;
                }
                return (oEq.TGHistoryProperties() != null);
            }
            return false;
        }

        public bool ResetTrackingVisble(IEHTrackingTransDetail oDetail)
        {
            return ResetTrackingVisble(oDetail, false);
        }

        public int UpdateTrackingConfigLink(int lTrackingConfigID, int lLinkID, int lTrackingGroupID)
        {
            int lTrackingConfigLinkID = 0;
            var PARAMS = (DB.Command)null;
            bool bTransFlag = false;
            try
            {
                string sSQL = string.Empty;
                string sSQLEq = string.Empty;
                string sTableName = string.Empty;
                string sColumn = string.Empty;

                if (lTrackingGroupID != 1)
                {
                    sTableName = DB.Connection.GetSingleDBValueString("TableName", "ShTrackingGroups", "ShTrackingGroupID = " + lTrackingGroupID);
                    sColumn = DB.Connection.GetSingleDBValueString("ColumnName", "ShTrackingGroups", "ShTrackingGroupID = " + lTrackingGroupID);
                    sSQLEq = "DELETE FROM " + sTableName.Substring(0, sTableName.Length - 1) + "CustomProperties WHERE " + sColumn + " = " + lLinkID;
                    if (lTrackingConfigID != DB.Utils.Basic.IDNull)
                    {
                        sSQL = "UPDATE " + sTableName + " SET ShTrackingConfigID = " + lTrackingConfigID + " WHERE " + sColumn + " = " + lLinkID;
                    }
                    else
                    {
                        sSQL = "UPDATE " + sTableName + " SET ShTrackingConfigID = NULL WHERE " + sColumn + " = " + lLinkID;
                    }
                    DB.Connection.BeginTrans("UpdateTrackingConfigLink", ref bTransFlag);
                    DB.Connection.Execute(sSQLEq);
                    DB.Connection.Execute(sSQL);
                    DB.Connection.CommitTrans("UpdateTrackingConfigLink", ref bTransFlag);
                }
                else
                {
                    PARAMS = new DB.Command();
                    var PARAMS_SQL = PARAMS;
                    PARAMS_SQL.SetProcedure("SH_TGUpdateLinks", 4);
                    PARAMS_SQL.AddInt("@ShTrackingConfigLinkID", DB.Utils.Basic.IDNull, DB.Command.ParameterDirection.Output);
                    PARAMS_SQL.AddInt("@ShTrackingConfigID", lTrackingConfigID);
                    PARAMS_SQL.AddInt("@LinkID", lLinkID);
                    PARAMS_SQL.AddInt("ShTrackingGroupID", lTrackingGroupID);
                    DB.Connection.BeginTrans("UpdateTrackingConfigLink", ref bTransFlag);
                    DB.Connection.ExecuteCommand(PARAMS);
                    DB.Connection.CommitTrans("UpdateTrackingConfigLink", ref bTransFlag);
                    lTrackingConfigLinkID = PARAMS.NZParameterID("@ShTrackingConfigLinkID");
                }

                PARAMS = null;
            }
            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("UpdateTrackingConfigLink", bTransFlag);
                }

                PARAMS = null;
            }

            return lTrackingConfigLinkID;
        }

        public bool GetLinkedEquipment(int lItemID, ref int lEquipmentID, int lLookupID, string sSerialNumber)
        {
            bool bHistoryLinkOk = false;
            var CheckEquipment = (DB.Results)null;
            try
            {
                string sSQL = string.Empty;

                lEquipmentID = DB.Utils.Basic.IDNull;
                bHistoryLinkOk = false;

                if (lLookupID != DB.Utils.Basic.IDNull)
                {
                    lEquipmentID = DB.Connection.GetSingleDBValueNZInt("EquipmentID", "SCEquipments", "SerialNumberID = " + lLookupID);
                    bHistoryLinkOk = (lEquipmentID != DB.Utils.Basic.IDNull);
                }
                else if (sSerialNumber.Trim() != "" && sSerialNumber.Trim() != "?????????")
                {
                    // when serial numbers are reused or using high serial numbers, lookup id may be null while serial number is not
                    sSQL = "SELECT EquipmentID FROM SCEquipments e INNER JOIN ICSerialNumbers sn ON sn.LookupID = e.SerialNumberID AND sn.ItemID = e.ItemID WHERE sn.ItemID = " + lItemID + " AND sn.SerialNumber = " + DB.Utils.Basic.SQLQuotedString(sSerialNumber.Trim());

                    if (DB.Connection.GetResults(sSQL, out CheckEquipment))
                    {
                        lEquipmentID = CheckEquipment.FieldValueInt("EquipmentID");
                        bHistoryLinkOk = true;
                    }
                    DB.Connection.CloseResults(CheckEquipment);
                }
                if (lEquipmentID == DB.Utils.Basic.IDNull && (sSerialNumber.Trim() != "" && sSerialNumber.Trim() != "?????????"))
                {
                    bHistoryLinkOk = CreateHardSerialNoLink(sSerialNumber, lItemID, ref lEquipmentID, lLookupID);
                }
            }
            catch (Exception Err)
            {
                DB.Connection.CloseResults(CheckEquipment);
                throw Exceptions.Utils.ReissuedException(Err);
            }

            return bHistoryLinkOk;
        }

        public bool GetLinkedEquipment(int lItemID, ref int lEquipmentID, int lLookupID)
        {
            return GetLinkedEquipment(lItemID, ref lEquipmentID, lLookupID, "");
        }

        public bool GetLinkedEquipment(int lItemID, ref int lEquipmentID)
        {
            return GetLinkedEquipment(lItemID, ref lEquipmentID, DG.DB.Utils.Basic.IDNull, "");
        }

        public bool GetLinkedEquipmentEx(int lItemID, ref int lEquipmentID, bool bTrackNonSerialized, int lLookupID, string sSerialNumber)
        {
            bool bHistoryLinkOk = false;
            var CheckEquipment = (DB.Results)null;

            try
            {
                lEquipmentID = DB.Utils.Basic.IDNull;

                string sSQL = "SELECT EquipmentCodeID, Serialized FROM ICItems WHERE ItemID = " + lItemID;

                if (DB.Connection.GetResults(sSQL, out CheckEquipment))
                {
                    if (CheckEquipment.NZFieldValueInt("EquipmentCodeID") == DG.DB.Utils.Basic.IDNull)
                    {
                        return false;
                        //  This item does not have an associated equipment code so then we will just skip it.
                    }
                    else if (!CheckEquipment.FieldValueBool("Serialized"))
                    {
                        bHistoryLinkOk = bTrackNonSerialized;
                    }
                    else
                    {
                        bHistoryLinkOk = true;
                        if (lLookupID != DG.DB.Utils.Basic.IDNull)
                        {
                            lEquipmentID = DB.Connection.GetSingleDBValueNZInt("EquipmentID", "SCEquipments", "SerialNumberID = " + lLookupID);
                        }
                        else if (sSerialNumber.Trim() != "" && sSerialNumber.Trim() != "?????????")
                        {
                            DB.Connection.CloseResults(CheckEquipment);
                            // when serial numbers are reused or using high serial numbers, lookup id may be null while serial number is 
                            // not
                            sSQL = "SELECT EquipmentID FROM SCEquipments e";
                            sSQL = sSQL + " INNER JOIN ICSerialNumbers sn ON sn.LookupID = e.SerialNumberID AND sn.ItemID = e.ItemID ";
                            sSQL = sSQL + "WHERE sn.ItemID = " + lItemID + " AND sn.SerialNumber = " + DB.Utils.Basic.SQLQuotedString(sSerialNumber.Trim());

                            if (DB.Connection.GetResults(sSQL, out CheckEquipment))
                            {
                                lEquipmentID = CheckEquipment.FieldValueInt("EquipmentID");
                            }
                        }
                        if (lEquipmentID == DG.DB.Utils.Basic.IDNull && (sSerialNumber.Trim() != "" && sSerialNumber.Trim() != "?????????"))
                        {
                            bHistoryLinkOk = CreateHardSerialNoLink(sSerialNumber, lItemID, ref lEquipmentID, lLookupID);
                        }
                    }
                }
            }
            finally
            {
                DB.Connection.CloseResults(CheckEquipment);
            }

            return bHistoryLinkOk;
        }

        public bool GetLinkedEquipmentEx(int lItemID, ref int lEquipmentID, bool bTrackNonSerialized, int lLookupID)
        {
            return GetLinkedEquipmentEx(lItemID, ref lEquipmentID, bTrackNonSerialized, lLookupID, "");
        }

        public bool GetLinkedEquipmentEx(int lItemID, ref int lEquipmentID, bool bTrackNonSerialized)
        {
            return GetLinkedEquipmentEx(lItemID, ref lEquipmentID, bTrackNonSerialized, DG.DB.Utils.Basic.IDNull, "");
        }
        public bool GetLinkedEquipmentEx(int lItemID, ref int lEquipmentID)
        {
            return GetLinkedEquipmentEx(lItemID, ref lEquipmentID, false, DG.DB.Utils.Basic.IDNull, "");
        }

        public bool CreateHardSerialNoLink(string sSerialNumber, int lItemID, ref int lEquipmentID, int lLookupID)
        {
            bool bCreateHistory = false;
            DB.Results TempEq = null;
            try
            {
                DB.Results lookupEq = null;
                string sSQL = string.Empty;
                string sMsg = string.Empty;
                bCreateHistory = false;

                if (DB.Connection.GetSingleDBValueIsNull("tcl.ShTrackingConfigID", "ShTrackingConfigLinks tcl INNER JOIN ICItems i ON tcl.LinkID = i.ItemID ", " tcl.ShTrackingGroupID = " + 1 + " AND i.ItemID = " + lItemID))
                {
                    // item does not have an associated tracking group yet
                    return bCreateHistory;
                }

                sSQL = "SELECT EquipmentID=MIN(EquipmentID), CountOfSerial=Count(SerialNumber) FROM SCEquipments";
                sSQL = sSQL + " WHERE ItemID = " + lItemID + " AND SerialNumber = " + DB.Utils.Basic.SQLQuotedString(sSerialNumber);


                if (DB.Connection.GetResults(sSQL, out TempEq))
                {
                    if (TempEq.FieldValueInt("CountOfSerial") < 1)
                    {
                        lEquipmentID = DG.DB.Utils.Basic.IDNull;
                        bCreateHistory = true;
                    }
                    else if (TempEq.FieldValueInt("CountOfSerial") == 1)
                    {
                        lEquipmentID = TempEq.FieldValueInt("EquipmentID");

                        sSQL = "SELECT q.EquipmentNumber, c.CustomerName FROM SCEquipments q INNER JOIN ARCustomers c on q.CustomerID = c.CustomerID WHERE q.EquipmentID =" + lEquipmentID;

                        if (DB.Connection.GetResults(sSQL, out lookupEq))
                        {

                            sMsg = "The system has found a matching serial number on equipment '" + lookupEq.FieldValueString("EquipmentNumber") + "' for customer '" + lookupEq.FieldValueString("CustomerName") + "'.\r\n\r\n";
                            sMsg = sMsg + "Because equipment history tracking is enabled, this specific serialized item will be associated with equipment '" + lookupEq.FieldValueString("EquipmentNumber") + "' \r\n";
                            sMsg += "and tracking information will be recorded, possibly changing details on the equipment's profile.\r\n\r\n";
                            sMsg = sMsg + "If you don't want this association you must cancel this transaction and modify the serial number for equipment '" + lookupEq.FieldValueString("EquipmentNumber") + "'.";
                            Utils.ErrMod.DisplayInfo(sMsg);
                            bCreateHistory = true;
                        }
                        DB.Connection.CloseResults(lookupEq);
                    }
                    else if (TempEq.FieldValueInt("CountOfSerial") > 1)
                    {
                        sMsg = "Serial number '" + sSerialNumber + "' is in use for this item in more than one equipment profile.\r\n\r\n";
                        sMsg += "Because equipment history tracking is enabled, serial numbers may not be duplicated.\r\n";
                        sMsg += "This inconsitency must be resolved by modifying the equipment records that share this serial number before tracking will work properly for this item.";
                        Utils.ErrMod.DisplayInfo(sMsg);
                    }
                }
                DB.Connection.CloseResults(TempEq);
            }
            catch (Exception Err)
            {
                DB.Connection.CloseResults(TempEq);
                throw Exceptions.Utils.ReissuedException(Err);
            }
            return bCreateHistory;
        }

        public string GetTrackingGroupName(int lTrackingGroupID)
        {
            string sTrackingGroup = string.Empty;
            DB.Results rsTrackingGroup = null;

            if (DB.Connection.GetResults(SQLTrackingGroupName(lTrackingGroupID), out rsTrackingGroup))
            {
                sTrackingGroup = rsTrackingGroup.FieldValueString("GroupName");
            }
            else
            {
                sTrackingGroup = "";
            }
            DB.Connection.CloseResults(rsTrackingGroup);

            return sTrackingGroup;
        }

        public int AttributeChangeStatusID
        {
            get
            {
                DB.Results rsChangeStatus = null;
                if (_AttributeChangeStatusID == DG.DB.Utils.Basic.IDNull)
                {
                    if (DB.Connection.GetResults(SQLAttributeChangeStatusID(), out rsChangeStatus))
                    {
                        _AttributeChangeStatusID = rsChangeStatus.FieldValueInt("ShAttributeID");
                    }
                    else
                    {
                        Utils.ErrMod.DisplayInfo("The program was unable to find an attribute that is defined as 'status change'. This may cause unexpected errors in the program.");
                        _AttributeChangeStatusID = DG.DB.Utils.Basic.IDNull;
                    }
                    DB.Connection.CloseResults(rsChangeStatus);
                }
                return _AttributeChangeStatusID;
            }
        }

        public bool TrackingEnabled
        {
            get
            {
                return _bTrackingEnabled;
            }
        }

        public bool ForwardingEnabled
        {
            get
            {
                return _bForwardingEnabled;
            }
        }

        public bool OnlyDisplayRequired
        {
            get
            {
                return _bOnlyDisplayRequired;
            }
        }

        public bool CustomPropertiesEnabled
        {
            get
            {
                return _bCustomPropertiesEnabled;
            }
        }

        public bool IsAttributeInUse(CoShTGAttributes Attrib)
        {
            if (Attrib.ID == DG.DB.Utils.Basic.IDNull)
            {
                return false;
            }

            var PARAMS = new DB.Command();
            var PARAMS_SQL = PARAMS;

            PARAMS_SQL.SetProcedure("SH_IsAttributeInUse", 2);
            PARAMS_SQL.AddInt("@ShAttributeID", Attrib.ID);
            PARAMS_SQL.AddBool("@IsInUse", false, DB.Command.ParameterDirection.Output);

            DB.Connection.ExecuteCommand(PARAMS);

            return PARAMS.ParameterBool("@IsInUse");
        }

        public CoShTGEntryTypes CreateEmptyEntryType()
        {
            return new CoShTGEntryTypes();
        }

        public CoShTGAttributes CreateEmptyAttribute()
        {
            return new CoShTGAttributes();
        }

        public CoShTGDataManager CreateEmptyDataManager()
        {
            return new CoShTGDataManager();
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int iAttributeID
                                                , int iAttributeValueID, int iTrackingConfigEntryTypesID, CoShTGEntryTypes Parent
                                                , object MasterParent
                                                , int lTrackingValueGroupID, int lTrackingGroupID, int lLinkID)
        {
            CoShTGAttributes oAttribute = null;

            try
            {
                string sSQL = string.Empty;
                var rsData = (DB.Results)null;
                string sEntryTypeSQL = string.Empty;
                CoShTGEntryTypes oEntryType = null;
                int lEntryTypeID = DG.DB.Utils.Basic.IDNull;
                string sTableName = string.Empty;
                string sColumn = string.Empty;

                oAttribute = new CoShTGAttributes();

                sEntryTypeSQL = string.Empty;


                switch (iDisplayMode)
                {
                    case DG.Utils.Consts.CO_COLLECT:
                        switch (enmOpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:

                                //Set Add New mode for attribute.
                                sSQL = "";
                                break;

                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                            case Utils.Consts.DialogOpenMode.CO_CONFIGURE:
                                if (iAttributeID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: iAttributeID.");
                                }

                                sSQL = "SELECT a.*, asd.ShowUser FROM ShAttributes a INNER JOIN ShAttributesSystemDefinitions asd";
                                sSQL = sSQL + " ON a.SystemDefinitionID = asd.SystemDefinitionID ";

                                sSQL = sSQL + "WHERE a.ShAttributeID = " + iAttributeID;
                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateAttribute!");
                        }

                        break;


                    case DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE:
                        if (iAttributeID == DG.DB.Utils.Basic.IDNull)
                        {
                            throw new System.ApplicationException("No value was given for the required parameter: iAttributeID.");
                        }

                        switch (enmOpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:
                                if (iTrackingConfigEntryTypesID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: iTrackingConfigEntryTypesID.");
                                }

                                if (Parent.TrackingGroupID != 1)
                                {
                                    sTableName = DB.Connection.GetSingleDBValueString("TableName", "ShTrackingGroups", "ShTrackingGroupID = " + Parent.TrackingGroupID);
                                    sColumn = DB.Connection.GetSingleDBValueString("ColumnName", "ShTrackingGroups", "ShTrackingGroupID = " + Parent.TrackingGroupID);

                                    sSQL = "SELECT a.*,tca.*, asd.ShowUser, av.TextVal as TextVal, av.IDVal as IDVal, av." + sColumn.Substring(0, sColumn.Length - 2) + "CustomPropertyID AS CurrentValueID";
                                    sSQL += " FROM ";
                                    sSQL += " ShAttributes a ";
                                    sSQL += " INNER JOIN ShAttributesSystemDefinitions asd ON a.SystemDefinitionID = asd.SystemDefinitionID ";
                                    sSQL += " INNER JOIN ShTrackingConfigAttributes tca ON tca.ShAttributeID = a.ShAttributeID ";
                                    sSQL += " INNER JOIN ShTrackingConfigEntryTypes e ON tca.ShTrackingConfigEntryTypeID = e.ShTrackingConfigEntryTypeID ";
                                    sSQL = sSQL + " LEFT JOIN " + sTableName.Substring(0, sTableName.Length - 1) + "CustomProperties av ";
                                    sSQL = sSQL + " ON tca.ShAttributeID = av.ShAttributeID AND av." + sColumn + " = " + lLinkID;
                                    sSQL = sSQL + " WHERE e.ShTrackingConfigEntryTypeID = " + iTrackingConfigEntryTypesID;
                                    sSQL = sSQL + " AND a.ShAttributeID = " + iAttributeID;

                                }
                                else if (lTrackingValueGroupID != DG.DB.Utils.Basic.IDNull)
                                {
                                    sSQL = "SELECT a.*,tca.*, asd.ShowUser, av.TextVal as TextVal, av.IDVal as IDVal, av.MeterReadingGroupID  ";
                                    sSQL += " FROM (ShAttributes a INNER JOIN ShAttributesSystemDefinitions asd";
                                    sSQL += " ON a.SystemDefinitionID = asd.SystemDefinitionID ) INNER JOIN  ( (";
                                    sSQL += " ShTrackingConfigAttributes tca LEFT JOIN ShAttributeValues av ";
                                    sSQL += " ON tca.ShAttributeID = av.ShAttributeID ) Inner Join ";
                                    sSQL += " ShTrackingConfigEntryTypes e ON tca.ShTrackingConfigEntryTypeID ";
                                    sSQL += " = e.ShTrackingConfigEntryTypeID ) ON a.ShAttributeID = tca.ShattributeID ";
                                    sSQL = sSQL + " Where e.ShTrackingConfigEntryTypeID = " + iTrackingConfigEntryTypesID;
                                    sSQL = sSQL + " AND a.ShAttributeID = " + iAttributeID;
                                    sSQL = sSQL + " AND av.ShTrackingValueGroupID = " + lTrackingValueGroupID;

                                    sEntryTypeSQL = "SELECT ShEntryTypeID FROM ShTrackingConfigAttributeStatuses WHERE ShTrackingConfigAttributeID = ";
                                }
                                else
                                {
                                    sSQL = " SELECT a.*,tca.*, asd.ShowUser, '' as TextVal, 0 - 1 as IDVal, 1 - 1 as MeterReadingGroupID";
                                    sSQL += " FROM ( ShAttributes a INNER JOIN ShAttributesSystemDefinitions asd";
                                    sSQL += " ON a.SystemDefinitionID = asd.SystemDefinitionID ) INNER JOIN  ( ShTrackingConfigAttributes tca ";
                                    sSQL += " Inner Join ShTrackingConfigEntryTypes e ";
                                    sSQL += " ON tca.ShTrackingConfigEntryTypeID = e.ShTrackingConfigEntryTypeID ";
                                    sSQL += " ) ON a.ShAttributeID = tca.ShattributeID";
                                    sSQL = sSQL + " Where e.ShTrackingConfigEntryTypeID = " + iTrackingConfigEntryTypesID;
                                    sSQL = sSQL + " AND a.ShAttributeID = " + iAttributeID;

                                    sEntryTypeSQL = "SELECT ShEntryTypeID FROM ShTrackingConfigAttributeStatuses WHERE ShTrackingConfigAttributeID = ";

                                }

                                break;
                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:

                                if (iAttributeValueID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: iAttributeValueID.");
                                }

                                sSQL = "SELECT * FROM ( ShAttributes a INNER JOIN ShAttributesSystemDefinitions asd";
                                sSQL = sSQL + " ON a.SystemDefinitionID = asd.SystemDefinitionID ) INNER JOIN ShAttributeValues v ";
                                sSQL = sSQL + " ON a.ShAttributeID  = v.ShAttributeID WHERE ShAttributeValueID = " + iAttributeValueID;

                                sEntryTypeSQL = "";
                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateAttribute!");
                        }

                        break;

                    case DG.Utils.Consts.CO_UPDATE:
                        if (iAttributeID == DG.DB.Utils.Basic.IDNull)
                        {
                            throw new System.ApplicationException("No value was given for the required parameter: iAttributeID.");
                        }

                        switch (enmOpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:

                                sSQL = "SELECT a.*, asd.ShowUser FROM ShAttributes a INNER JOIN ShAttributesSystemDefinitions asd";
                                sSQL = sSQL + " ON a.SystemDefinitionID = asd.SystemDefinitionID WHERE ShAttributeID = " + iAttributeID;

                                break;

                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                            case Utils.Consts.DialogOpenMode.CO_CONFIGURE:

                                if (iTrackingConfigEntryTypesID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: iTrackingConfigEntryTypesID.");
                                }
                                sSQL = "SELECT a.*,c.*, asd.ShowUser  FROM ( ShAttributes a INNER JOIN ShAttributesSystemDefinitions asd";
                                sSQL += " ON a.SystemDefinitionID = asd.SystemDefinitionID ) INNER JOIN ( ";
                                sSQL += " ShTrackingConfigAttributes c INNER JOIN ";
                                sSQL += " ShTrackingConfigEntryTypes e ON c.ShTrackingConfigEntryTypeID = ";
                                sSQL += " e.ShTrackingConfigEntryTypeID ) ON a.ShAttributeID = c.ShattributeID ";
                                sSQL += " WHERE ";
                                sSQL = sSQL + " e.ShTrackingConfigEntryTypeID = " + iTrackingConfigEntryTypesID;
                                sSQL = sSQL + " AND a.ShAttributeID = " + iAttributeID;

                                sEntryTypeSQL = "SELECT ShEntryTypeID FROM ShTrackingConfigAttributeStatuses WHERE ShTrackingConfigAttributeID = ";
                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateAttribute!");
                        }

                        break;

                    default:
                        throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateAttribute!");
                }

                bool bRetry = true;
                bool bFallbackUsed = false;
                while (bRetry)
                {
                    bRetry = false;
                    if (sSQL.Trim() != "" && !DB.Connection.GetResults(sSQL, out rsData) && lTrackingValueGroupID != DG.DB.Utils.Basic.IDNull && !bFallbackUsed)
                    {
                        sSQL = " SELECT a.*,tca.*, asd.ShowUser, '' as TextVal, 0 - 1 as IDVal, 1 - 1 as MeterReadingGroupID";
                        sSQL += " FROM ( ShAttributes a INNER JOIN ShAttributesSystemDefinitions asd";
                        sSQL += " ON a.SystemDefinitionID = asd.SystemDefinitionID ) INNER JOIN  ( ShTrackingConfigAttributes tca ";
                        sSQL += " Inner Join ShTrackingConfigEntryTypes e ";
                        sSQL += " ON tca.ShTrackingConfigEntryTypeID = e.ShTrackingConfigEntryTypeID ";
                        sSQL += " ) ON a.ShAttributeID = tca.ShattributeID";
                        sSQL = sSQL + " Where e.ShTrackingConfigEntryTypeID = " + iTrackingConfigEntryTypesID;
                        sSQL = sSQL + " AND a.ShAttributeID = " + iAttributeID;

                        sEntryTypeSQL = "SELECT ShEntryTypeID FROM ShTrackingConfigAttributeStatuses WHERE ShTrackingConfigAttributeID = ";
                        bFallbackUsed = true;
                        bRetry = true;
                    }
                }


                oAttribute.Init(iDisplayMode, enmOpenMode, rsData, Parent);
                if (oAttribute.DataType == DG.Utils.Consts.enmControlDataType.CO_NUMERIC && oAttribute.IDValue == DG.DB.Utils.Basic.IDNull && oAttribute.textvalue.Trim() != "" && DG.Utils.Numeric.IsNumeric(oAttribute.textvalue))
                {
                    oAttribute.IDValue = int.Parse(oAttribute.textvalue);
                }

                DB.Connection.CloseResults(rsData);

                CoShTGAttributes oAttribute2 = null;
                CoMTMeterReading oMeterReading = null;


                if (oAttribute.SystemDefinitionID == 2)
                {
                    // if normal attribute
                    if (oAttribute.IDValue == DG.DB.Utils.Basic.IDNull && oAttribute.textvalue.Trim() != "")
                    {   // if lookup is missing and text is complete
                        lEntryTypeID = DB.Connection.GetSingleDBValueNZInt("ShEntryTypeID", "ShEntryTypes", "EntryName = " + DG.DB.Utils.Basic.SQLQuotedString(oAttribute.textvalue));
                        if (lEntryTypeID != DG.DB.Utils.Basic.IDNull)
                        {
                            oAttribute.IDValue = lEntryTypeID;
                        }
                    }
                    if (sEntryTypeSQL.Trim() != "")
                    {
                        sEntryTypeSQL = sEntryTypeSQL + oAttribute.TrackingConfigAttributeID;
                        if (DB.Connection.GetResults(sEntryTypeSQL, out rsData))
                        {
                            while (rsData.HasMoreRecords())
                            {
                                if (oAttribute.DisplayMode == (DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE))
                                {
                                    oEntryType = CreateEntryType(DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE, Utils.Consts.DialogOpenMode.CO_OPENADDNEW, rsData.FieldValueInt("ShEntryTypeID"), lTrackingValueGroupID, Parent == null ? DG.DB.Utils.Basic.IDNull : Parent.TrackingConfigID, lTrackingGroupID
                                                                 , DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, null, MasterParent);
                                }
                                else
                                {
                                    oEntryType = CreateEntryType(DG.Utils.Consts.CO_COLLECT, Utils.Consts.DialogOpenMode.CO_UPDATE, rsData.FieldValueInt("ShEntryTypeID"));
                                }
                                oEntryType.DisplayMode = iDisplayMode;
                                oEntryType.OpenMode = enmOpenMode;

                                oAttribute.Add(oEntryType);
                                oEntryType = null;

                                rsData.MoveNext();
                            }
                        }

                        DB.Connection.CloseResults(rsData);

                    }
                }
                else if (oAttribute.SystemDefinitionID == 3 && oAttribute.DisplayMode == (DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE))
                {
                    if (oAttribute.MeterReadingGroup != null)
                    {
                        for (int i = 0; i < oAttribute.MeterReadingGroup.Count; i++)
                        {
                            oAttribute2 = new CoShTGAttributes();

                            oMeterReading = oAttribute.MeterReadingGroup[i];
                            oAttribute2.Init(
                                oAttribute.DisplayMode
                                , (oMeterReading.IsVirtualMeter == true ?
                                    Utils.Consts.DialogOpenMode.CO_OPENREADONLY :
                                    oAttribute.OpenMode)); //if this meter reading is a virtual meter,
                                                           //the mrg for it must have at least one read attribute

                            oAttribute2.MeterReading = oMeterReading;
                            oAttribute2.Required = (oMeterReading.Meter.RequireReading || oAttribute.Required) &&
                                                   !(oMeterReading.IsVirtualMeter);
                            oAttribute2.DisplayMode = oAttribute.DisplayMode;
                            oAttribute2.OpenMode = (oMeterReading.IsVirtualMeter == true ?
                                    Utils.Consts.DialogOpenMode.CO_OPENREADONLY :
                                    oAttribute.OpenMode);

                            oAttribute.Hidden = true;
                            oAttribute.MeterReadingAttributeList.Add(oAttribute2);

                            if (CoDBUtilities.ClientRegistry.WarrantyEnabled)
                            {
                                oMeterReading.TGAttribute = oAttribute2;
                            }
                            oMeterReading = null;
                            oAttribute2 = null;
                        }
                    }
                    else
                    {
                        oAttribute.Hidden = true;
                        oAttribute.Required = false;
                    }
                }

                return oAttribute;
            }
            finally
            {
                oAttribute = null;
            }
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int iAttributeID
                                                , int iAttributeValueID, int iTrackingConfigEntryTypesID, CoShTGEntryTypes Parent
                                                , object MasterParent, int lTrackingValueGroupID, int lTrackingGroupID)
        {
            return CreateAttribute(iDisplayMode, enmOpenMode, iAttributeID, iAttributeValueID, iTrackingConfigEntryTypesID, Parent, MasterParent, lTrackingValueGroupID, lTrackingGroupID, DG.DB.Utils.Basic.IDNull);
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int iAttributeID
                                                , int iAttributeValueID, int iTrackingConfigEntryTypesID, CoShTGEntryTypes Parent
                                                , object MasterParent, int lTrackingValueGroupID)
        {
            return CreateAttribute(iDisplayMode, enmOpenMode, iAttributeID, iAttributeValueID, iTrackingConfigEntryTypesID, Parent, MasterParent, lTrackingValueGroupID, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull);
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int iAttributeID
                                                , int iAttributeValueID, int iTrackingConfigEntryTypesID, CoShTGEntryTypes Parent
                                                , object MasterParent)
        {
            return CreateAttribute(iDisplayMode, enmOpenMode, iAttributeID, iAttributeValueID, iTrackingConfigEntryTypesID, Parent, MasterParent, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull);
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int iAttributeID
                                                , int iAttributeValueID, int iTrackingConfigEntryTypesID, CoShTGEntryTypes Parent)
        {
            return CreateAttribute(iDisplayMode, enmOpenMode, iAttributeID, iAttributeValueID, iTrackingConfigEntryTypesID, Parent, null, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull);
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int iAttributeID
                                                , int iAttributeValueID, int iTrackingConfigEntryTypesID)
        {
            return CreateAttribute(iDisplayMode, enmOpenMode, iAttributeID, iAttributeValueID, iTrackingConfigEntryTypesID, null, null, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull);
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int iAttributeID
                                                , int iAttributeValueID)
        {
            return CreateAttribute(iDisplayMode, enmOpenMode, iAttributeID, iAttributeValueID, DG.DB.Utils.Basic.IDNull, null, null, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull);
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int iAttributeID)
        {
            return CreateAttribute(iDisplayMode, enmOpenMode, iAttributeID, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, null, null, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull);
        }

        public CoShTGAttributes CreateAttribute(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode)
        {
            return CreateAttribute(iDisplayMode, enmOpenMode, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, null, null, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull, DG.DB.Utils.Basic.IDNull);
        }

        public bool DeleteTrackingConfig(int lTrackingConfigID)
        {
            bool bTransFlag = false;
            try
            {
                DB.Command PARAMS = null;

                PARAMS = new DB.Command();
                var PARAMS_SQL = PARAMS;

                PARAMS_SQL.SetProcedure("SH_DeleteTrackingConfig", 1);
                PARAMS_SQL.AddInt("@ShTrackingConfigID", lTrackingConfigID);
                DB.Connection.BeginTrans("DeleteTrackingConfig", ref bTransFlag);
                DB.Connection.ExecuteCommand(PARAMS);
                DB.Connection.CommitTrans("DeleteTrackingConfig", ref bTransFlag);
                return true;
            }

            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("DeleteTrackingConfig", bTransFlag);
                }
            }
        }

        public bool DeleteAttribute(CoShTGAttributes Attrib)
        {
            bool returnFlag = false;
            bool bTransFlag = false;
            DB.Command PARAMS = null;

            try
            {
                if (Attrib.ID == DG.DB.Utils.Basic.IDNull)
                {
                    return false;
                }

                DG.DB.Utils.Core.CheckRights("SHAttributes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_DELETE);

                PARAMS = new DB.Command();
                var PARAMS_SQL = PARAMS;

                PARAMS_SQL.SetProcedure("SH_DeleteShAttribute", 1);
                PARAMS_SQL.AddInt("@ShAttributeID", Attrib.ID);

                DB.Connection.BeginTrans("DeleteAttribute", ref bTransFlag);

                DB.Connection.ExecuteCommand(PARAMS);

                DB.Connection.CommitTrans("DeleteAttribute", ref bTransFlag);

                returnFlag = true;
                Attrib = null;
            }
            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("DeleteAttribute", bTransFlag);
                }
                PARAMS = null;
            }
            return returnFlag;
        }

        public bool SaveAttributeStatus(int lShTrackingConfigAttributeID, int lShEntryTypeID)
        {
            bool bTransFlag = false;
            try
            {
                DB.Command PARAMS = null;

                PARAMS = new DB.Command();
                var PARAMS_SQL = PARAMS;

                PARAMS_SQL.SetProcedure("SH_CreateTrackingConfigAttributeStatus", 2);
                PARAMS_SQL.AddInt("@ShTrackingConfigAttributeID", lShTrackingConfigAttributeID);
                PARAMS_SQL.AddInt("@ShEntryTypeID", lShEntryTypeID);
                DB.Connection.BeginTrans("SaveAttributeStatus", ref bTransFlag);
                DB.Connection.ExecuteCommand(PARAMS);
                DB.Connection.CommitTrans("SaveAttributeStatus", ref bTransFlag);
                return true;
            }
            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("SaveAttributeStatus", bTransFlag);
                }
            }
        }

        public bool SaveAttribute(CoShTGAttributes Attrib, ref int NewID)
        {
            bool bTransFlag = false;

            try
            {
                string sSQL = string.Empty;
                bTransFlag = false;
                DB.Command PARAMS = null;

                switch (Attrib.DisplayMode)
                {
                    case DG.Utils.Consts.CO_COLLECT:

                        switch (Attrib.OpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:

                                DB.Utils.Core.CheckRights("SHAttributes", DB.Utils.Core.CO_RIGHTS_ENUM.CO_ADD);

                                PARAMS = new DB.Command();
                                var PARAMS_SQL = PARAMS;
                                PARAMS_SQL.SetProcedure("SH_CreateUserDefinedAttribute", 7);
                                PARAMS_SQL.AddInt("@ReturnAttributeID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);
                                PARAMS_SQL.AddString("@AttributeName", Attrib.Name, 50);
                                PARAMS_SQL.AddString("@Description", Attrib.Description, 255);

                                PARAMS_SQL.AddInt("@ShAttributeDataTypeID", (int)Attrib.DataType);
                                PARAMS_SQL.AddString("@LookUpCtrlType", Attrib.LookupCtrlType.Trim() == "" ? "" : Attrib.LookupCtrlType, 50);
                                PARAMS_SQL.AddString("@ResponseConstraint", DB.Utils.Basic.PrepareStringSQL(Attrib.ResponseConstraint), 1024);
                                PARAMS_SQL.AddString("@CreatorID", Environment.Common.AppUserName, 8);

                                DB.Connection.BeginTrans("SaveAttribute", ref bTransFlag);
                                DB.Connection.ExecuteCommand(PARAMS);
                                DB.Connection.CommitTrans("SaveAttribute", ref bTransFlag);
                                NewID = PARAMS.ParameterID("@ReturnAttributeId");
                                PARAMS = null;
                                break;
                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                                DB.Utils.Core.CheckRights("SHAttributes", DB.Utils.Core.CO_RIGHTS_ENUM.CO_UPDATE);
                                sSQL = "UPDATE SHAttributes SET ";
                                sSQL = sSQL + " AttributeName = " + DB.Utils.Basic.SQLQuotedString(Attrib.Name) + ", ";
                                sSQL = sSQL + " Description = " + DB.Utils.Basic.SQLQuotedString(Attrib.Description) + ", ";
                                sSQL = sSQL + " SHAttributeDataTypeID = " + (int)Attrib.DataType + ", ";
                                sSQL = sSQL + " IsActive = " + (Attrib.IsActive ? 1 : 0) + ", ";
                                sSQL = sSQL + " LookupCtrlType = " + DB.Utils.Basic.SQLQuotedString(Attrib.LookupCtrlType) + ", ";
                                sSQL = sSQL + " ResponseConstraint = " + DB.Utils.Basic.SQLQuotedString(Attrib.ResponseConstraint) + ", ";
                                sSQL = sSQL + " UpdatorID = " + DB.Utils.Basic.SQLQuotedString(Environment.Common.AppUserName) + ", ";
                                sSQL += " UpdateDate = GetDate( ) ";
                                sSQL = sSQL + " WHERE SHAttributeID = " + Attrib.ID;

                                DB.Connection.BeginTrans("SaveAttribute", ref bTransFlag);
                                DB.Connection.Execute(sSQL);
                                DB.Connection.CommitTrans("SaveAttribute", ref bTransFlag);
                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + Attrib.DisplayMode + ", Attrib.OpenMode = " + Attrib.OpenMode + " to this function, SaveAttribute!");
                        }

                        break;

                    case DG.Utils.Consts.CO_UPDATE:

                        switch (Attrib.OpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:
                                PARAMS = new DB.Command();
                                var PARAMS_SQL = PARAMS;
                                PARAMS_SQL.SetProcedure("SH_CreateTrackingConfigAttribute", 6);
                                PARAMS_SQL.AddInt("@ShTrackingConfigAttributeID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);
                                PARAMS_SQL.AddInt("@ShTrackingConfigEntryTypeID", Attrib.Parent.TrackingConfigEntryTypeID);
                                PARAMS_SQL.AddInt("@ShAttributeID", Attrib.ID);
                                PARAMS_SQL.AddZNString("@DefaultValue", Attrib.DefaultValue, 1024);
                                PARAMS_SQL.AddBool("@Hidden", Attrib.Hidden);
                                PARAMS_SQL.AddBool("@Required", Attrib.Required);

                                DB.Connection.BeginTrans("SaveAttribute", ref bTransFlag);
                                DB.Connection.ExecuteCommand(PARAMS);
                                DB.Connection.CommitTrans("SaveAttribute", ref bTransFlag);
                                NewID = PARAMS.ParameterID("@ShTrackingConfigAttributeID");
                                PARAMS = null;
                                break;
                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                            case Utils.Consts.DialogOpenMode.CO_CONFIGURE:

                                sSQL = "UPDATE ShTrackginConfigAttributes SET ";
                                sSQL = sSQL + " DefaultValue = " + DB.Utils.Basic.SQLQuotedString(Attrib.DefaultValue) + ", ";
                                sSQL = sSQL + " Hidden = " + (Attrib.Hidden ? 1 : 0) + ", ";
                                sSQL = sSQL + " Required = " + (Attrib.Required ? 1 : 0) + " ";
                                sSQL = sSQL + "WHERE ShTrackingConfigAttributeID = " + Attrib.TrackingConfigAttributeID;

                                DB.Connection.BeginTrans("SaveAttribute", ref bTransFlag);
                                DB.Connection.Execute(sSQL);
                                DB.Connection.CommitTrans("SaveAttribute", ref bTransFlag);
                                break;
                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + Attrib.DisplayMode + ", Attrib.OpenMode = " + Attrib.OpenMode + " to this function, SaveAttribute!");
                        }

                        break;

                    case DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE:
                        switch (Attrib.OpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:
                                if (Attrib.Parent.TypeID == 2)
                                {   // custom properties
                                    if (Attrib.ID == 7)
                                    {
                                        return false;
                                    }

                                    PARAMS = new DB.Command();
                                    var PARAMS_SQL = PARAMS;
                                    PARAMS_SQL.SetProcedure("SH_InsertCustomProperty", 9);
                                    PARAMS_SQL.AddInt("@OUTCustomPropertyID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);
                                    PARAMS_SQL.AddInt("@CustomPropertyID", Attrib.CurAttributeValueID);
                                    PARAMS_SQL.AddInt("@ShTrackingGroupID", Attrib.Parent.TrackingGroupID);
                                    PARAMS_SQL.AddInt("@LinkID", Attrib.Parent.LinkID);
                                    PARAMS_SQL.AddInt("@ShAttributeID", Attrib.ID);
                                    PARAMS_SQL.AddZNInt("@IDVal", Attrib.IDValue);
                                    if (Attrib.DataType == DG.Utils.Consts.enmControlDataType.CO_HIDDEN && Attrib.textvalue == "")
                                    {
                                        PARAMS_SQL.AddString("@TextVal", "0", 1); // supply zero to satisfy the NOT NULL constraint in table
                                    }
                                    else
                                    {
                                        PARAMS_SQL.AddString("@TextVal", Attrib.textvalue.Trim(), 1024);
                                    }
                                    
                                    PARAMS_SQL.AddBool("@Required", Attrib.Required);
                                    PARAMS_SQL.AddString("@CreatorID", Environment.Common.AppUserName, 8);
                                    DB.Connection.BeginTrans("SaveAttribute", ref bTransFlag);
                                    DB.Connection.ExecuteCommand(PARAMS);
                                    DB.Connection.CommitTrans("SaveAttribute", ref bTransFlag);
                                    NewID = PARAMS.ParameterID("@OUTCustomPropertyID");
                                    PARAMS = null;
                                }
                                else
                                {   // entry attribute                              
                                    if (Attrib.SystemDefinitionID == 3
                                        && Attrib.MeterReadingGroup != null)
                                    {
                                        Attrib.MeterReadingGroup.MeterSourceID = 6;
                                        Attrib.MeterReadingGroup.TransactionTypeID = Attrib.Parent.TransActionTypeID;
                                        Attrib.MeterReadingGroup.ReferenceID = Attrib.Parent.TransActionReferenceID;
                                        if (Attrib.MeterReadingGroup.ReferenceID != DB.Utils.Basic.IDNull)
                                        {
                                            Attrib.MeterReadingGroup.Reference = Attrib.Parent.TransActionReference;
                                            Attrib.MeterReadingGroup.SubReference = Attrib.Parent.TransactionSubReference;
                                        }
                                        else
                                        {
                                            Attrib.MeterReadingGroup.ReferenceID = DB.Utils.Basic.IDNull;
                                        }
                                        if(Attrib.MeterReadingGroup.EquipmentID == DB.Utils.Basic.IDNull)
                                        {
                                            Attrib.MeterReadingGroup.EquipmentID = ((CoSCEquipment)(object)Attrib.Parent.Parent).ID;
                                            Attrib.MeterReadingGroup.SetMeterIDsOnMeterReadings();
                                        }
                                        switch (Attrib.Parent.TransActionTypeID)
                                        {
                                            case 53:
                                            case 54:
                                                Attrib.MeterReadingGroupID = Attrib.MeterReadingGroup.Save(true, true, false);
                                                break;
                                            default:
                                                Attrib.MeterReadingGroupID = Attrib.MeterReadingGroup.Save(false, false, false);
                                                break;
                                        }
                                    }


                                    PARAMS = new DB.Command();
                                    var PARAMS_SQL = PARAMS;
                                    PARAMS_SQL.SetProcedure("SH_InsertAttributeValue", 9);
                                    PARAMS_SQL.AddInt("@OUTShAttributeValueID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);
                                    PARAMS_SQL.AddInt("@ShAttributeValueID", Attrib.CurAttributeValueID);
                                    PARAMS_SQL.AddInt("@ShAttributeID", Attrib.ID);
                                    PARAMS_SQL.AddInt("@ShTrackingValueGroupID", Attrib.Parent.TrackingValueGroupID);
                                    PARAMS_SQL.AddZNInt("@IDVal", Attrib.IDValue);
                                    if (Attrib.DataType == DG.Utils.Consts.enmControlDataType.CO_HIDDEN && Attrib.textvalue == "")
                                    {
                                        PARAMS_SQL.AddString("@TextVal", "0", 1); // supply zero to satisfy the NOT NULL constraint in table
                                    }
                                    else
                                    {
                                        PARAMS_SQL.AddString("@TextVal", Attrib.textvalue, 1024);
                                    }
                                    PARAMS_SQL.AddZNInt("@MeterReadingGroupID", Attrib.MeterReadingGroupID);
                                    PARAMS_SQL.AddBool("@Required", Attrib.Required);
                                    PARAMS_SQL.AddString("@CreatorID", Environment.Common.AppUserName, 8);
                                    DB.Connection.BeginTrans("SaveAttribute", ref bTransFlag);
                                    DB.Connection.ExecuteCommand(PARAMS);
                                    DB.Connection.CommitTrans("SaveAttribute", ref bTransFlag);
                                    NewID = PARAMS.ParameterID("@OUTShAttributeValueID");
                                    PARAMS = null;
                                }

                                break;

                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                                if (Attrib.Parent.TypeID == 2)
                                {
                                    PARAMS = new DB.Command();
                                    var PARAMS_SQL = PARAMS;
                                    PARAMS_SQL.SetProcedure("SH_UpdateCustomProperty", 4);
                                    PARAMS_SQL.AddInt("@ShTrackingGroupID", Attrib.Parent.TrackingGroupID);
                                    PARAMS_SQL.AddInt("@CustomPropertyID", Attrib.CurAttributeValueID);
                                    PARAMS_SQL.AddInt("@IDVal", Attrib.IDValue);
                                    PARAMS_SQL.AddString("@TextVal", Attrib.textvalue, 1024);
                                    PARAMS_SQL.AddString("@UpdatorID", Environment.Common.AppUserName, 8);
                                    DB.Connection.BeginTrans("SaveAttribute", ref bTransFlag);
                                    DB.Connection.ExecuteCommand(PARAMS);
                                    DB.Connection.CommitTrans("SaveAttribute", ref bTransFlag);
                                    PARAMS = null;
                                }
                                else
                                {
                                    PARAMS = new DB.Command();
                                    var PARAMS_SQL = PARAMS;
                                    PARAMS_SQL.SetProcedure("SH_UpdateAttributeValue", 4);
                                    PARAMS_SQL.AddInt("@ShAttributeValueID", Attrib.CurAttributeValueID);
                                    PARAMS_SQL.AddInt("@IDVal", Attrib.IDValue);
                                    PARAMS_SQL.AddString("@TextVal", Attrib.textvalue, 1024);
                                    PARAMS_SQL.AddString("@UpdatorID", Environment.Common.AppUserName, 8);
                                    DB.Connection.BeginTrans("SaveAttribute", ref bTransFlag);
                                    DB.Connection.ExecuteCommand(PARAMS);
                                    DB.Connection.CommitTrans("SaveAttribute", ref bTransFlag);
                                    PARAMS = null;
                                }

                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + Attrib.DisplayMode + ", Attrib.OpenMode = " + Attrib.OpenMode + " to this function, SaveAttribute!");
                        }

                        break;

                    default:
                        throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + Attrib.DisplayMode + ", Attrib.OpenMode = " + Attrib.OpenMode + " to this function, SaveAttribute!");
                }

                return true;

            }
            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("SaveAttribute", bTransFlag);
                }
            }
        }

        public bool SaveAttribute(CoShTGAttributes Attrib)
        {
            int NewID = DG.DB.Utils.Basic.IDNull;
            return SaveAttribute(Attrib, ref NewID);
        }

        public bool ProcessPreCommitEntryCommands(CoShTGEntryTypes oEntry)
        {
            bool bok = false;
            bool bTransFlag = false;

            try
            {
                DB.Command PARAMS = null;
                bok = true;
                if (oEntry.TrackingValueGroupID != DG.DB.Utils.Basic.IDNull)
                {
                    PARAMS = new DB.Command();
                    var PARAMS_SQL = PARAMS;
                    PARAMS_SQL.SetProcedure("SH_TGPostEntry", 1);
                    PARAMS_SQL.AddInt("@vi_TrackingValueGroupID", oEntry.TrackingValueGroupID);
                    DB.Connection.BeginTrans("ProcessPreCommitEntryCommands", ref bTransFlag);
                    DB.Connection.ExecuteCommand(PARAMS);
                    DB.Connection.CommitTrans("ProcessPreCommitEntryCommands", ref bTransFlag);
                    PARAMS = null;
                }

            }
            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("ProcessPreCommitEntryCommands", bTransFlag);
                }
            }

            return bok;
        }

        public bool SaveEntryType(CoShTGEntryTypes ET, ref int NewID)
        {
            bool bTransFlag = false;

            try
            {
                string sSQL = string.Empty;
                string sTableName = string.Empty;
                string sColumn = string.Empty;
                string sSQLType = string.Empty;
                bTransFlag = false;
                DB.Command PARAMS = null;
                int lMRGId = DG.DB.Utils.Basic.IDNull;
                int lRefID = DG.DB.Utils.Basic.IDNull;
                int lHistoryID = DG.DB.Utils.Basic.IDNull;

                switch (ET.DisplayMode)
                {
                    case DG.Utils.Consts.CO_COLLECT:

                        switch (ET.OpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:
                                if (ET.TypeID == 2)
                                {
                                    DG.DB.Utils.Core.CheckRights("ShTrackingConfigsLIST", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_ADD);
                                }
                                else if (ET.TrackingConfigID != DG.DB.Utils.Basic.IDNull)
                                {
                                    DG.DB.Utils.Core.CheckRights("ShTrackingConfigsEQH", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_ADD);
                                }
                                else
                                {
                                    DG.DB.Utils.Core.CheckRights("ShEntryTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_ADD);
                                }

                                PARAMS = new DB.Command();
                                var PARAMS_SQL = PARAMS;

                                PARAMS_SQL.SetProcedure("SH_CreateUserDefinedEquipmentStatus", 9);
                                PARAMS_SQL.AddInt("@ShEntryTypeID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);
                                PARAMS_SQL.AddString("@EntryName", DB.Utils.Basic.PrepareStringSQL(ET.Name), 50);
                                PARAMS_SQL.AddString("@Description", ET.Description.Replace("'", "''"), 255);
                                PARAMS_SQL.AddInt("@TypeID", ET.TypeID);
                                PARAMS_SQL.AddString("@EquipmentHistoryDescription", DB.Utils.Basic.PrepareStringSQL(ET.EquipmentHistoryDesc), 50);
                                PARAMS_SQL.AddInt("@TransactionTypeID", DG.DB.Utils.Basic.IDNull);
                                PARAMS_SQL.AddInt("@BaseTypeID", ET.BaseTypeID);
                                PARAMS_SQL.AddBool("@Active", ET.Active);
                                PARAMS_SQL.AddString("@CreatorID", Environment.Common.AppUserName, 8);

                                DB.Connection.BeginTrans("SaveEntryType", ref bTransFlag);

                                DB.Connection.ExecuteCommand(PARAMS);

                                DB.Connection.CommitTrans("SaveEntryType", ref bTransFlag);
                                NewID = PARAMS.ParameterID("@ShEntryTypeID");

                                PARAMS = null;

                                break;

                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                                if (ET.TypeID == 2)
                                {
                                    DG.DB.Utils.Core.CheckRights("ShTrackingConfigsLIST", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_UPDATE);
                                }
                                else if (ET.TrackingConfigID != DG.DB.Utils.Basic.IDNull)
                                {
                                    DG.DB.Utils.Core.CheckRights("ShTrackingConfigsEQH", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_UPDATE);
                                }
                                else
                                {
                                    DG.DB.Utils.Core.CheckRights("ShEntryTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_UPDATE);
                                }

                                sSQL = "UPDATE ShTrackingConfigAttributes ";
                                sSQL = sSQL + "Set DefaultValue = " + DB.Utils.Basic.SQLQuotedString(ET.Name) + " ";
                                sSQL += "WHERE DefaultValue = (SELECT EntryName FROM ShEntryTypes ";
                                sSQL = sSQL + "WHERE ShEntryTypeID = " + ET.ID + " )";

                                sSQLType = "UPDATE ShEntryTypes SET ";
                                sSQLType = sSQLType + " EntryName = " + DB.Utils.Basic.SQLQuotedString(ET.Name) + ", ";
                                sSQLType = sSQLType + " Description = " + DB.Utils.Basic.SQLQuotedString(ET.Description) + ", ";
                                sSQLType = sSQLType + " TypeID = " + ET.TypeID + ", ";
                                sSQLType = sSQLType + " EquipmentHistoryDescription = " + DB.Utils.Basic.SQLQuotedString(ET.EquipmentHistoryDesc) + ", ";
                                sSQLType = sSQLType + " BaseTypeID = " + ET.BaseTypeID + ", ";
                                sSQLType = sSQLType + " Active = " + (ET.Active ? -1 : 0) + ", ";
                                sSQLType = sSQLType + "UpdatorID = " + DB.Utils.Basic.SQLQuotedString(Environment.Common.AppUserName) + ", ";
                                sSQLType += "UpdateDate = GetDate ( ) ";
                                sSQLType = sSQLType + "WHERE ShEntryTypeID = " + ET.ID;

                                DB.Connection.BeginTrans("SaveEntryType", ref bTransFlag);

                                DB.Connection.Execute(sSQL);
                                DB.Connection.Execute(sSQLType);

                                DB.Connection.CommitTrans("SaveEntryType", ref bTransFlag);

                                break;
                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + ET.DisplayMode + ", enmOpenMode = " + ET.OpenMode + " to this function, SaveEntryType!");
                        }

                        break;

                    case DG.Utils.Consts.CO_UPDATE:
                        switch (ET.OpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:
                                if (ET.TrackingConfigID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required value: EntryTypes.TrackingConfigID!");
                                }

                                if (ET.TypeID == 2)
                                {
                                    DG.DB.Utils.Core.CheckRights("ShTrackingConfigsLIST", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_ADD);
                                }
                                else if (ET.TrackingConfigID != DG.DB.Utils.Basic.IDNull)
                                {
                                    DG.DB.Utils.Core.CheckRights("ShTrackingConfigsEQH", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_ADD);
                                }
                                else
                                {
                                    DG.DB.Utils.Core.CheckRights("ShEntryTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_ADD);
                                }

                                PARAMS = new DB.Command();
                                var PARAMS_SQL = PARAMS;
                                PARAMS_SQL.SetProcedure("SH_CreateTrackingConfigEntryType", 3);
                                PARAMS_SQL.AddInt("@ShTrackingConfigEntryTypeID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);
                                PARAMS_SQL.AddInt("@ShTrackingConfigID", ET.TrackingConfigID);
                                PARAMS_SQL.AddInt("@ShEntryTypeID", ET.ID);

                                DB.Connection.BeginTrans("SaveEntryType", ref bTransFlag);

                                DB.Connection.ExecuteCommand(PARAMS);

                                DB.Connection.CommitTrans("SaveEntryType", ref bTransFlag);
                                NewID = PARAMS.ParameterID("@ShTrackingConfigEntryTypeID");

                                PARAMS = null;

                                break;

                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                                throw new System.ApplicationException("DEV ERROR: the CO_CONFIGURE / CO_UPDATE really doesn't apply to the EntryTypes.");

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + ET.DisplayMode + ", enmOpenMode = " + ET.OpenMode + " to this function, SaveEntryType!");
                        }

                        break;

                    case DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE:
                        switch (ET.OpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                                break;

                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:
                                // add new entries for the EQH configuration
                                if (ET.LinkID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("There was no LinkID for the EntryType's Parent object!");
                                }

                                if (ET.TypeID == 2)
                                { // time to update the link.
                                    sTableName = DB.Connection.GetSingleDBValueString("TableName", "ShTrackingGroups", "ShTrackingGroupID = " + ET.TrackingGroupID);
                                    sColumn = DB.Connection.GetSingleDBValueString("ColumnName", "ShTrackingGroups", "ShTrackingGroupID = " + ET.TrackingGroupID);

                                    if (ET.Parent.TrackingConfigID != ET.TrackingConfigID) // only delete identities if the config has changed.
                                    {
                                        sSQL = "UPDATE " + sTableName + " SET ShTrackingConfigID = " + (ET.TrackingConfigID != DG.DB.Utils.Basic.IDNull ? ET.TrackingConfigID.ToString() : "NULL");
                                        sSQL = sSQL + " WHERE " + sColumn + " = " + ET.LinkID;

                                        sSQLType = "DELETE FROM " + sTableName.Substring(0, sTableName.Length - 1) + "CustomProperties ";
                                        sSQLType = sSQLType + "WHERE " + sColumn + " = " + ET.LinkID;

                                        DB.Connection.BeginTrans("SaveEntryType", ref bTransFlag);
                                        DB.Connection.Execute(sSQL);
                                        DB.Connection.Execute(sSQLType);
                                        DB.Connection.CommitTrans("SaveEntryType", ref bTransFlag);
                                    }
                                }

                                if (ET.TrackingGroupID == 1)
                                { // Equipment

                                    // Insert the value group
                                    DB.Connection.BeginTrans("SaveEntryType", ref bTransFlag);
                                    PARAMS = new DB.Command();
                                    var PARAMS_SQL = PARAMS;
                                    PARAMS_SQL.SetProcedure("SH_CreateTrackingValueGroup", 5);
                                    PARAMS_SQL.AddInt("@ShTrackingValueGroupID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);

                                    PARAMS_SQL.AddInt("@ShEntryTypeID", ET.ID);
                                    PARAMS_SQL.AddInt("@ShTrackingGroupID", ET.TrackingGroupID);
                                    PARAMS_SQL.AddInt("@LinkID", ET.LinkID);
                                    PARAMS_SQL.AddZNInt("@OLDShTrackingValueGroupID", ET.TrackingValueGroupID);

                                    DB.Connection.ExecuteCommand(PARAMS);
                                    ET.TrackingValueGroupID = PARAMS.ParameterID("@ShTrackingValueGroupID");
                                    PARAMS = null;

                                    if (ET.TransActionReference == "")
                                    {
                                        throw new System.ApplicationException("Programming Error to save a serialized item history entry you must set the entry's reference number");
                                    }

                                    if (ET.TransactionDate == DG.DB.Utils.Basic.DateNull)
                                    {
                                        throw new System.ApplicationException("Programming Error to save a serialized item history entry you must set the entry's reference number");
                                    }

                                    lHistoryID = DG.DB.Utils.Basic.IDNull;
                                    lRefID = DG.DB.Utils.Basic.IDNull;

                                    if (ET.MoveFirst())
                                    {
                                        while (!ET.EOF() && (lRefID == DG.DB.Utils.Basic.IDNull || lHistoryID == DG.DB.Utils.Basic.IDNull))
                                        {
                                            if (ET.CurrentNode.SystemDefinitionID == 2)
                                            {
                                                lRefID = ET.CurrentNode.IDValue;
                                            }

                                            if (ET.CurrentNode.SystemDefinitionID == 4)
                                            {
                                                lHistoryID = ET.CurrentNode.IDValue;
                                            }

                                            ET.MoveNext();
                                        }
                                    }
                                    else
                                    {
                                        lHistoryID = DG.DB.Utils.Basic.IDNull;
                                        lRefID = DG.DB.Utils.Basic.IDNull;
                                    }

                                    PARAMS = new DB.Command();
                                    PARAMS_SQL = PARAMS;
                                    PARAMS_SQL.SetProcedure("SH_CreateEquipmentHistoryEntry", 15);
                                    PARAMS_SQL.AddInt("@SCEquipmentHistoryID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);
                                    PARAMS_SQL.AddInt("@EquipmentID", ET.LinkID);
                                    PARAMS_SQL.AddZNInt("@StatusID", lRefID);
                                    PARAMS_SQL.AddZNInt("@ConditionID", lHistoryID);
                                    PARAMS_SQL.AddInt("@ShTrackingValueGroupID", ET.TrackingValueGroupID);
                                    PARAMS_SQL.AddBool("@Manual", false);
                                    PARAMS_SQL.AddZNString("@Remarks", ET.Remarks, 255);
                                    PARAMS_SQL.AddZNString("@Description", ET.HistoryDescription, 255);
                                    PARAMS_SQL.AddDateTime("@Date", ET.TransactionDate);
                                    PARAMS_SQL.AddZNInt("@Period", ET.TransActionPeriod);
                                    PARAMS_SQL.AddZNInt("@ReferenceID", ET.TransActionReferenceID);
                                    PARAMS_SQL.AddString("@Reference", ET.TransActionReference == "-1" ? "" : ET.TransActionReference, 255);
                                    PARAMS_SQL.AddString("@SubReference", ET.TransactionSubReference == "-1" ? "" : ET.TransactionSubReference, 255);
                                    PARAMS_SQL.AddInt("@TransactionTypeID", ET.TransActionTypeID);
                                    PARAMS_SQL.AddString("@CreatorID", Environment.Common.AppUserName, 8);

                                    DB.Connection.ExecuteCommand(PARAMS);
                                    lMRGId = PARAMS.ParameterInt("@SCEquipmentHistoryID");

                                    DB.Connection.CommitTrans("SaveEntryType", ref bTransFlag);
                                    PARAMS = null;

                                }

                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + ET.DisplayMode + ", enmOpenMode = " + ET.OpenMode + " to this function, SaveEntryType!");
                        }

                        break;

                    default:
                        throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + ET.DisplayMode + ", enmOpenMode = " + ET.OpenMode + " to this function, SaveEntryType!");
                }

                return true;

            }
            catch (System.ApplicationException)
            {
                return false;
            }

            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("SaveEntryType", bTransFlag);
                }
            }
        }

        public bool SaveEntryType(CoShTGEntryTypes ET)
        {
            int NewID = DG.DB.Utils.Basic.IDNull;

            return SaveEntryType(ET, ref NewID);
        }

        public bool IsEntryTypeInUse(CoShTGEntryTypes ET)
        {
            bool returnFlag = false;
            DB.Command PARAMS = null;

            try
            {
                if (ET.ID == DG.DB.Utils.Basic.IDNull)
                {
                    return false;
                }

                PARAMS = new DB.Command();
                var PARAMS_SQL = PARAMS;

                PARAMS_SQL.SetProcedure("SH_IsEntryTypeInUse", 2);
                PARAMS_SQL.AddInt("@ShEntryTypeID", ET.ID);
                PARAMS_SQL.AddBool("@IsInUse", false, DB.Command.ParameterDirection.Output);

                DB.Connection.ExecuteCommand(PARAMS);

                returnFlag = PARAMS.ParameterBool("@IsInUse");
            }
            finally
            {
                PARAMS = null;
            }
            return returnFlag;
        }

        public bool DeleteEntryType(CoShTGEntryTypes ET)
        {
            DB.Command PARAMS = null;

            try
            {
                if (ET.ID == DG.DB.Utils.Basic.IDNull)
                {
                    return false;
                }

                DG.DB.Utils.Core.CheckRights("SHEntryTypes", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_DELETE);

                PARAMS = new DB.Command();
                var PARAMS_SQL = PARAMS;

                PARAMS_SQL.SetProcedure("SH_DeleteShEntryType", 1);
                PARAMS_SQL.AddInt("@ShEntryTypeID", ET.ID);

                DB.Connection.ExecuteCommand(PARAMS);
                ET = null;
                PARAMS = null; return true;
            }
            finally
            {
                PARAMS = null;
            }
        }


        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lEntryTypeID
                                                , int lTrackingValueGroupID, int lTrackingConfigID, int lTrackingGroupID, int lLinkID
                                                , int lHistoryID, ITGParent oParent, object oMasterParent)
        {
            CoShTGEntryTypes oEntryType = null;
            var rsData = (DB.Results)null;
            try
            {
                CoShTGEntryTypes oEntryType2 = null;
                string sSQL = string.Empty;
                string sSQLList = string.Empty;
                rsData = null;
                bool bSubtypes = false;
                string sSQLAtr = string.Empty;
                DB.Results rsSQL = null;
                bool bIsEntryGroup = false;
                int lTrackingConfigEntryTypeID = DG.DB.Utils.Basic.IDNull;
                int iMRGsAttributePosition = 0;
                int iEntrtyTypeRecordsLoadedPosition = 0;
                CoShTGAttributes oAttribute2 = null;
                iMRGsAttributePosition = -3;
                iEntrtyTypeRecordsLoadedPosition = -2;
                bSubtypes = false;
                oEntryType2 = new CoShTGEntryTypes();

                switch (iDisplayMode)
                {   //IF THIS SWITCH IS CHANGED, CHANGE CREATE_ATTRIBUTES, TOO!!
                    case DG.Utils.Consts.CO_COLLECT:
                        switch (enmOpenMode)
                        { //IF THIS SWITCH IS CHANGED, CHANGE CREATE_ATTRIBUTES, TOO!!
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:

                                //Set Add New mode for attribute.
                                sSQL = "";
                                break;

                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                            case Utils.Consts.DialogOpenMode.CO_CONFIGURE:

                                if (lEntryTypeID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: iEntryTypeID.");
                                }

                                sSQL = "SELECT * FROM ShEntryTypes WHERE ShEntryTypeID = " + lEntryTypeID;
                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateEntryType!");
                        }

                        break;

                    case DG.Utils.Consts.CO_UPDATE:

                        if (lEntryTypeID == DG.DB.Utils.Basic.IDNull)
                        {
                            throw new System.ApplicationException("No value was given for the required parameter: iEntryTypeID.");
                        }

                        switch (enmOpenMode)
                        {    //IF THIS SWITCH IS CHANGED, CHANGE CREATE_ATTRIBUTES, TOO!!
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:

                                sSQL = "SELECT * FROM SHEntryTypes WHERE ShEntryTypeID = " + lEntryTypeID;
                                break;

                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                            case Utils.Consts.DialogOpenMode.CO_CONFIGURE:

                                if (lTrackingConfigID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: lTrackingConfigEntryTypeID.");
                                }

                                sSQL = "SELECT et.*, cet.ShTrackingConfigID, cet.ShTrackingConfigEntryTypeID FROM ShEntryTypes et INNER JOIN ( ";
                                sSQL += " ShTrackingConfigEntryTypes cet INNER JOIN  ShTrackingConfigs tc ";
                                sSQL += " ON tc.ShTrackingConfigID = cet.ShTrackingConfigID ) ";
                                sSQL += " ON et.ShEntryTypeID = cet.ShEntryTypeID ";

                                sSQL = sSQL + " WHERE et.ShEntryTypeID = " + lEntryTypeID;
                                sSQL = sSQL + " AND tc.ShTrackingConfigID = " + lTrackingConfigID;

                                bSubtypes = true;

                                sSQLAtr = "SELECT tca.ShAttributeID, AttributeName, NULL AS ShAttributeValueID ";
                                sSQLAtr += " FROM ( ShAttributes a INNER JOIN ShAttributesSystemDefinitions asd";
                                sSQLAtr += " ON a.SystemDefinitionID = asd.SystemDefinitionID )";
                                sSQLAtr += " INNER JOIN ShTrackingConfigAttributes tca ON tca.ShAttributeID = a.ShAttributeID ";
                                sSQLAtr += " WHERE SHTrackingConfigEntryTypeID = |#@TrackingConfigEntryTypeID@#|";
                                sSQLAtr += " ORDER BY AttributeName";

                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateEntryType!");
                        }

                        break;

                    case DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE:

                        switch (enmOpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_UPDATE:

                                break;

                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:
                                if (lEntryTypeID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: iEntryTypeID.");
                                }

                                if (lTrackingGroupID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: lTrackingGroupID.");
                                }

                                sSQLList = "";
                                sSQLList += " SELECT UseLinkID FROM ShTrackingGroups";
                                sSQLList = sSQLList + " WHERE ShTrackingGroupID = " + lTrackingGroupID;
                                if (DB.Connection.GetResults(sSQLList, out rsSQL))
                                {
                                    bIsEntryGroup = rsSQL.FieldValueBool("UseLinkID");
                                }
                                DB.Connection.CloseResults(rsSQL);

                                if (bIsEntryGroup)
                                {
                                    int iTypeID = DG.DB.Connection.GetSingleDBValueNZInt("SELECT TypeID FROM SHEntryTypes WHERE ShEntryTypeID = " + lEntryTypeID);

                                    if (lTrackingConfigID == DG.DB.Utils.Basic.IDNull && iTypeID != 2)
                                    {
                                        if (lLinkID < 0)
                                        {
                                            throw new System.ApplicationException("No value was given for the required parameter: lLinkID.");
                                        }

                                        // this is thought to be the second instance when the tracking config is selected
                                        // for a created equipment profile.
                                        sSQLList = "";
                                        sSQLList += "SELECT l.ShTrackingConfigID, et.ShTrackingConfigEntryTypeID";
                                        sSQLList += " FROM SHTrackingConfigLinks l LEFT JOIN ShTrackingConfigEntryTypes et ";
                                        sSQLList = sSQLList + " ON l.SHTrackingConfigID = et.ShTrackingConfigID AND et.ShEntryTypeID = " + lEntryTypeID;
                                        sSQLList = sSQLList + " Where l.SHTrackingGroupID = " + lTrackingGroupID;
                                        sSQLList = sSQLList + " AND LinkID = " + lLinkID;

                                        if (DB.Connection.GetResults(sSQLList, out rsSQL))
                                        {
                                            lTrackingConfigID = rsSQL.FieldValueInt("ShTrackingConfigID");
                                            lTrackingConfigEntryTypeID = rsSQL.NZFieldValueInt("ShTrackingConfigEntryTypeID");
                                        }
                                        else
                                        {
                                            lTrackingConfigID = DG.DB.Utils.Basic.IDNull;
                                            oEntryType = null;
                                            DB.Connection.CloseResults(rsSQL);
                                            return oEntryType;
                                        }

                                        DB.Connection.CloseResults(rsSQL);
                                    }
                                    else
                                    {
                                        string sMetersSQL = "";
                                        if ((lTrackingGroupID == 1)
                                            && (!((CoSCEquipment)oMasterParent).IsMetered))
                                        {
                                            sMetersSQL = " AND ca.ShAttributeID <> 1 ";
                                        }
                                        sSQLList = "SELECT DISTINCT et.ShTrackingConfigEntryTypeID ";
                                        sSQLList = sSQLList + "FROM ShTrackingConfigEntryTypes et ";
                                        sSQLList += "    INNER JOIN ShTrackingConfigAttributes ca ON et.ShTrackingConfigEntryTypeID = ca.ShTrackingConfigEntryTypeID ";
                                        sSQLList = sSQLList + "WHERE et.ShTrackingConfigID = " + lTrackingConfigID;
                                        sSQLList = sSQLList + " AND et.ShEntryTypeID = " + lEntryTypeID + sMetersSQL;

                                        if (DB.Connection.GetResults(sSQLList, out rsSQL))
                                        {
                                            if (!rsSQL.FieldValueIsNull("ShTrackingConfigEntryTypeID"))
                                            {
                                                lTrackingConfigEntryTypeID = rsSQL.FieldValueInt("ShTrackingConfigEntryTypeID");
                                            }
                                            else
                                            {
                                                lTrackingConfigEntryTypeID = DG.DB.Utils.Basic.IDNull;

                                            }

                                        }
                                        else
                                        {
                                            lTrackingConfigEntryTypeID = DG.DB.Utils.Basic.IDNull;
                                        }

                                        DB.Connection.CloseResults(rsSQL);
                                    }
                                }

                                if (lTrackingValueGroupID != DG.DB.Utils.Basic.IDNull &&
                                    lTrackingGroupID == 1)
                                {
                                    sSQL = "";
                                    sSQL = "SELECT et.*, cet.ShTrackingConfigID, cet.ShTrackingConfigEntryTypeID, hist.Remarks, " + lTrackingGroupID + " AS ShTrackingGroupID "
                                                        + " FROM ShEntryTypes et LEFT JOIN ";
                                    sSQL += " ShTrackingConfigEntryTypes cet ";
                                    sSQL += " ON et.ShEntryTypeID = cet.ShEntryTypeID ";
                                    sSQL = sSQL + " AND cet.ShTrackingConfigID = " + lTrackingConfigID + " , SCEquipmentHistory AS hist ";
                                    sSQL = sSQL + " WHERE et.ShEntryTypeID = " + lEntryTypeID + " And hist.ShTrackingValueGroupID = " + lTrackingValueGroupID;
                                   
                                }
                                else
                                {
                                    string sMetersSQL = "";
                                    if ((lTrackingGroupID == 1)
                                        && (!((CoSCEquipment)oMasterParent).IsMetered))
                                    {
                                        sMetersSQL = " AND ca.ShAttributeID <> 1 ";
                                    }

                                    sSQL = "";
                                    sSQL = "SELECT et.*, cet.ShTrackingConfigID, cet.ShTrackingConfigEntryTypeID, " + lTrackingGroupID + " AS ShTrackingGroupID FROM ShEntryTypes et ";
                                    sSQL += " LEFT JOIN  (SELECT DISTINCT t.ShEntryTypeID, t.ShTrackingConfigID, t.ShTrackingConfigEntryTypeID FROM ShTrackingConfigEntryTypes t ";
                                    sSQL += "   INNER JOIN ShTrackingConfigAttributes ca ON ca.ShTrackingConfigEntryTypeID = t.ShTrackingConfigEntryTypeID ";
                                    sSQL += "   WHERE t.ShTrackingConfigID = " + lTrackingConfigID + " AND t.ShEntryTypeID = " + lEntryTypeID + sMetersSQL + ") cet ";
                                    sSQL += " ON et.ShEntryTypeID = cet.ShEntryTypeID ";
                                    sSQL = sSQL + " WHERE et.ShEntryTypeID = " + lEntryTypeID;
                                }

                                if (lTrackingConfigEntryTypeID == DG.DB.Utils.Basic.IDNull)
                                {
                                    sSQLAtr = " SELECT a.ShAttributeID, a.AttributeName, NULL AS ShAttributeValueID";
                                    sSQLAtr += " FROM ShAttributes AS a ";
                                    sSQLAtr = sSQLAtr + " Where a.SystemDefinitionID = " + 6;
                                    sSQLAtr += " ORDER BY AttributeName ";
                                    bSubtypes = true;
                                    lTrackingConfigEntryTypeID = iEntrtyTypeRecordsLoadedPosition;
                                }
                                else
                                {
                                    string sMetersSQL = "";
                                    if ((lTrackingGroupID == 1)
                                        && (!((CoSCEquipment)oMasterParent).IsMetered))
                                    {
                                        sMetersSQL = " AND a.ShAttributeID <> 1 ";
                                    }

                                    sSQLAtr = " SELECT a.ShAttributeID, a.AttributeName, NULL AS ShAttributeValueID";
                                    sSQLAtr += " FROM ShTrackingConfigAttributes tca INNER JOIN";
                                    sSQLAtr += " ShAttributes a ON tca.ShAttributeID = a.ShAttributeID";
                                    sSQLAtr = sSQLAtr + " Where SHTrackingConfigEntryTypeID = " + lTrackingConfigEntryTypeID + sMetersSQL;
                                    sSQLAtr += " ORDER BY AttributeName ";
                                    bSubtypes = true;
                                }
                                break;

                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                                //! IF YOU MAKE CHANGES HERE, MAKE SURE CO_OPENREADONLY STILL WORKS FOR EQ NO.
                                if (lHistoryID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: lHistoryID.");
                                }

                                string sMetersSQLToo = "";
                                if (!((CoSCEquipment)oMasterParent).IsMetered)
                                {
                                    sMetersSQLToo = " AND av.ShAttributeID <> 1 ";
                                }

                                sSQLList = "";
                                sSQLList = "SELECT ShTrackingValueGroupID FROM SCEquipmentHistory ";
                                sSQLList = sSQLList + " WHERE SCEquipmentHistoryID = " + lHistoryID;
                                if (DB.Connection.GetResults(sSQLList, out rsSQL))
                                {
                                    lTrackingValueGroupID = rsSQL.FieldValueInt("ShTrackingValueGroupID");
                                    if (lTrackingValueGroupID == DG.DB.Utils.Basic.IDNull)
                                    {
                                        throw new System.ApplicationException("No value was Found in the history for the required parameter: lTrackingValueGroupID.");
                                    }
                                }
                                DB.Connection.CloseResults(rsSQL);

                                sSQL = "";
                                sSQL = "SELECT * FROM ( SCEquipmentHistory AS eqh Inner Join ShTrackingValueGroups AS tvg ";
                                sSQL += " ON eqh.ShTrackingValueGroupID = tvg.ShTrackingValueGroupID ) ";
                                sSQL += " INNER JOIN ShEntryTypes AS ET ON et.ShEntryTypeID = tvg.ShEntryTypeID ";
                                sSQL = sSQL + " WHERE eqh.SCEquipmentHistoryID = " + lHistoryID;

                                sSQLAtr = "";
                                sSQLAtr = "SELECT ShAttributeID, ShAttributeValueID FROM SCEquipmentHistory As eqh Inner Join ";
                                sSQLAtr = sSQLAtr + " ShAttributeValues As av ON av.ShTrackingValueGroupID = eqh.ShTrackingValueGroupID " + sMetersSQLToo;
                                sSQLAtr = sSQLAtr + " Where eqh.SCEquipmentHistoryID = " + lHistoryID;

                                lTrackingConfigEntryTypeID = iMRGsAttributePosition;

                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateEntryType!");
                        }
                        break;
                    default:
                        throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateEntryType!");
                }
                if (sSQL.Trim() != "")
                {
                    DB.Connection.GetResults(sSQL, out rsData);
                }


                oEntryType2.Init(iDisplayMode, enmOpenMode, rsData, oParent, oMasterParent);

                DB.Connection.CloseResults(rsData);

                if (bSubtypes && oEntryType2.TrackingConfigEntryTypeID != DG.DB.Utils.Basic.IDNull)
                {
                    sSQLAtr = sSQLAtr.Replace("|#@TrackingConfigEntryTypeID@#|", oEntryType2.TrackingConfigEntryTypeID.ToString());
                    if (DB.Connection.GetResults(sSQLAtr, out rsData))
                    {
                        do
                        {
                            oAttribute2 = CreateAttribute(iDisplayMode, enmOpenMode, rsData.FieldValueID("ShAttributeID"), rsData.NZFieldValueID("ShAttributeValueID")
                                         , oEntryType2.TrackingConfigEntryTypeID, oEntryType2, oMasterParent, lTrackingValueGroupID, lTrackingGroupID, lLinkID);
                            
                            oEntryType2.Add(oAttribute2);
                            rsData.MoveNext();
                        } while (rsData.HasMoreRecords());
                    }
                    else
                    {
                        oEntryType2 = null;
                    }
                    DB.Connection.CloseResults(rsData);
                }
                else if (lTrackingConfigEntryTypeID == iEntrtyTypeRecordsLoadedPosition)
                {
                    if (DB.Connection.GetResults(sSQLAtr, out rsData))
                    {
                        while (rsData.HasMoreRecords())
                        {
                            CoShTGAttributes oAttribute = CreateAttribute(DG.Utils.Consts.CO_COLLECT, Utils.Consts.DialogOpenMode.CO_UPDATE, rsData.FieldValueID("ShAttributeID"), rsData.NZFieldValueID("ShAttributeValueID")
                                         , oEntryType2.TrackingConfigEntryTypeID, oEntryType2, oMasterParent, lTrackingValueGroupID, lTrackingGroupID);
                            
                            oEntryType2.Add(oAttribute);
                            rsData.MoveNext();
                        }
                        oEntryType2.MoveFirst();
                        oEntryType2.CurrentNode.DisplayMode = iDisplayMode;
                        oEntryType2.CurrentNode.OpenMode = enmOpenMode;
                        oEntryType2.CurrentNode.Hidden = true;
                        oEntryType2.CurrentNode.DefaultValue = oEntryType2.Name;
                        oEntryType2.CurrentNode.textvalue = oEntryType2.Name;
                    }
                    else
                    {
                        throw new System.ApplicationException("Program Error: The generic attribute for transaction logs is not present!");
                    }
                    DB.Connection.CloseResults(rsData);
                }
                else if (lTrackingConfigEntryTypeID == iMRGsAttributePosition)
                {   // for attributes.
                    if (DB.Connection.GetResults(sSQLAtr, out rsData))
                    {
                        while (rsData.HasMoreRecords())
                        {
                            oAttribute2 = CreateAttribute(iDisplayMode, enmOpenMode, rsData.FieldValueID("ShAttributeID")
                                                                        , rsData.NZFieldValueID("ShAttributeValueID"), oEntryType2.TrackingConfigEntryTypeID, oEntryType2, oMasterParent
                                                                        , lTrackingValueGroupID, lTrackingGroupID);
                            oEntryType2.Add(oAttribute2);
                            rsData.MoveNext();
                        }
                        //attached to the entrytype.
                        if (oEntryType2.MoveFirst())
                        {
                            while (!oEntryType2.EOF())
                            {
                                CoShTGAttributes oAttribute = null;
                                oAttribute = oEntryType2.CurrentNode;
                                if (oAttribute.SystemDefinitionID == 3
                                    && oAttribute.MeterReadingGroupID != DG.DB.Utils.Basic.IDNull)
                                {
                                    for (var i = 0; i < oAttribute.MeterReadingAttributeList.Count; i++)
                                    {
                                        oAttribute2 = oAttribute.MeterReadingAttributeList[i];
                                        oEntryType2.Add(oAttribute2);
                                    }
                                    oEntryType2.Remove(oAttribute);
                                    break;
                                }

                                oAttribute = null;
                                oEntryType2.MoveNext();
                            }
                        }
                    }
                    else
                    {
                        oEntryType2 = null;
                    }
                    DB.Connection.CloseResults(rsData);

                }
                return oEntryType2;

            }
            finally
            {
                DB.Connection.CloseResults(rsData);
            }
        }


        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lEntryTypeID
                                                , int lTrackingValueGroupID, int lTrackingConfigID, int lTrackingGroupID, int lLinkID
                                                , int lHistoryID, ITGParent oParent)
        {
            return CreateEntryType(iDisplayMode, enmOpenMode, lEntryTypeID, lTrackingValueGroupID, lTrackingConfigID, lTrackingGroupID, lLinkID, lHistoryID, oParent, null);
        }

        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lEntryTypeID
                                                , int lTrackingValueGroupID, int lTrackingConfigID, int lTrackingGroupID, int lLinkID
                                                , int lHistoryID)
        {
            return CreateEntryType(iDisplayMode, enmOpenMode, lEntryTypeID, lTrackingValueGroupID, lTrackingConfigID, lTrackingGroupID, lLinkID, lHistoryID, null, null);
        }

        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lEntryTypeID
                                                , int lTrackingValueGroupID, int lTrackingConfigID, int lTrackingGroupID, int lLinkID)
        {
            return CreateEntryType(iDisplayMode, enmOpenMode, lEntryTypeID, lTrackingValueGroupID, lTrackingConfigID, lTrackingGroupID, lLinkID, DG.Utils.Consts.INDEX_INVALID, null, null);
        }

        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lEntryTypeID
                                                , int lTrackingValueGroupID, int lTrackingConfigID, int lTrackingGroupID)
        {
            return CreateEntryType(iDisplayMode, enmOpenMode, lEntryTypeID, lTrackingValueGroupID, lTrackingConfigID, lTrackingGroupID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, null, null);
        }

        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lEntryTypeID
                                                , int lTrackingValueGroupID, int lTrackingConfigID)
        {
            return CreateEntryType(iDisplayMode, enmOpenMode, lEntryTypeID, lTrackingValueGroupID, lTrackingConfigID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, null, null);
        }

        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lEntryTypeID
                                                , int lTrackingValueGroupID)
        {
            return CreateEntryType(iDisplayMode, enmOpenMode, lEntryTypeID, lTrackingValueGroupID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, null, null);
        }

        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lEntryTypeID)
        {
            return CreateEntryType(iDisplayMode, enmOpenMode, lEntryTypeID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, null, null);
        }

        public CoShTGEntryTypes CreateEntryType(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode)
        {
            return CreateEntryType(iDisplayMode, enmOpenMode, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, DG.Utils.Consts.INDEX_INVALID, null, null);
        }

        public CoShTGDataManager CreateDataManager(int iDisplayMode, Utils.Consts.DialogOpenMode enmOpenMode, int lTrackingConfigID)
        {
            CoShTGDataManager oDM = null;

            try
            {
                string sSQL = string.Empty;
                string sSQLList = string.Empty;
                var rsSQL = (DB.Results)null;
                bool bSubtypes = false;
                bSubtypes = false;
                oDM = new CoShTGDataManager();

                switch (iDisplayMode)
                {
                    case DG.Utils.Consts.CO_UPDATE:
                        switch (enmOpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:
                                sSQL = "";
                                break;
                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                            case Utils.Consts.DialogOpenMode.CO_CONFIGURE:
                                if (lTrackingConfigID == DG.DB.Utils.Basic.IDNull)
                                {
                                    throw new System.ApplicationException("No value was given for the required parameter: lTrackingConfigID.");
                                }

                                sSQL = SQLTrackingGroupConfig(lTrackingConfigID);
                                bSubtypes = true;
                                sSQLList = "SELECT ShEntryTypeID FROM ShTrackingConfigEntryTypes ";
                                sSQLList = sSQLList + " WHERE SHTrackingConfigID = " + lTrackingConfigID;
                                break;
                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateDataManager!");
                        }
                        break;

                    case DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE:
                        break;

                    default:
                        throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + iDisplayMode + ", enmOpenMode = " + enmOpenMode + " to this function, CreateDataManager!");
                }

                if (sSQL.Trim() != "")
                {
                    DB.Connection.GetResults(sSQL, out rsSQL);
                }

                oDM.Init(iDisplayMode, enmOpenMode, rsSQL);
                DB.Connection.CloseResults(rsSQL);
                if (bSubtypes)
                {
                    if (DB.Connection.GetResults(sSQLList, out rsSQL))
                    {
                        while (rsSQL.HasMoreRecords())
                        {
                            CoShTGEntryTypes oEntryType = CreateEntryType(iDisplayMode, enmOpenMode, rsSQL.FieldValueID("ShEntryTypeID"), DG.DB.Utils.Basic.IDNull, lTrackingConfigID);
                            
                            oDM.Add(oEntryType);
                            rsSQL.MoveNext();
                        }
                    }
                    DB.Connection.CloseResults(rsSQL);
                }

                return oDM;
            }
            catch (Exception Err)
            {
                oDM = null;
                throw Exceptions.Utils.ReissuedException(Err);
            }
        }

        public bool SaveDataManager(CoShTGDataManager DM, ref int NewID)
        {
            bool bTransFlag = false;

            try
            {
                string sSQL = string.Empty;
                string sTableName = string.Empty;
                string sColumn = string.Empty;
                bTransFlag = false;
                DB.Command PARAMS = null;

                switch (DM.DisplayMode)
                {
                    case DG.Utils.Consts.CO_UPDATE:
                        switch (DM.OpenMode)
                        {
                            case Utils.Consts.DialogOpenMode.CO_OPENADDNEW:

                                PARAMS = new DB.Command();
                                var PARAMS_SQL = PARAMS;
                                PARAMS_SQL.SetProcedure("SH_CreateTrackingConfig", 4);
                                PARAMS_SQL.AddInt("@ShTrackingConfigID", DG.DB.Utils.Basic.IDNull, DG.DB.Command.ParameterDirection.Output);
                                PARAMS_SQL.AddString("@TrackingConfigName", DM.TrackingConfigName, 50);
                                PARAMS_SQL.AddString("@Description", DM.TrackingConfigDescription, 255);
                                PARAMS_SQL.AddInt("@ShTrackingGroupID", DM.TrackingGroupID);
                                DB.Connection.BeginTrans("SaveDataManager", ref bTransFlag);
                                DB.Connection.ExecuteCommand(PARAMS);
                                DB.Connection.CommitTrans("SaveDataManager", ref bTransFlag);
                                NewID = PARAMS.ParameterID("@ShTrackingConfigID");
                                PARAMS = null;

                                break;

                            case Utils.Consts.DialogOpenMode.CO_UPDATE:
                            case Utils.Consts.DialogOpenMode.CO_OPENREADONLY:
                            case Utils.Consts.DialogOpenMode.CO_CONFIGURE:
                                sSQL = "UPDATE ShTrackingConfigs SET ";
                                sSQL = sSQL + " TrackingConfigName = " + DG.DB.Utils.Basic.SQLQuotedString(DM.TrackingConfigName) + ", ";
                                sSQL = sSQL + " Description = " + DG.DB.Utils.Basic.SQLQuotedString(DM.TrackingConfigDescription) + " ";
                                sSQL = sSQL + " WHERE ShTrackingConfigID = " + DM.TrackingConfigID;

                                PARAMS = new DB.Command();
                                PARAMS_SQL = PARAMS;
                                PARAMS_SQL.SetProcedure("SH_DeleteTrackingConfigEntryTypes", 1);
                                PARAMS_SQL.AddInt("@ShTrackingConfigID", DM.TrackingConfigID);

                                DB.Connection.BeginTrans("SaveDataManager", ref bTransFlag);
                                DB.Connection.Execute(sSQL);
                                DB.Connection.ExecuteCommand(PARAMS);
                                DB.Connection.CommitTrans("SaveDataManager", ref bTransFlag);
                                PARAMS = null;

                                break;

                            default:
                                throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + DM.DisplayMode + ", enmOpenMode = " + DM.OpenMode + " to this function, SaveDataManager!");
                        }


                        break;

                    case DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE:
                        throw new System.ApplicationException("Not working yet: CO_COLLECT");
                    default:
                        throw new System.ApplicationException(" You cannot pass this iDisplayMode = " + DM.DisplayMode + ", enmOpenMode = " + DM.OpenMode + " to this function, SaveDataManager!");
                }

                return true;

            }
            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("SaveDataManager", bTransFlag);
                }
            }
        }

        public bool SaveDataManager(CoShTGDataManager DM)
        {
            int NewID = DG.DB.Utils.Basic.IDNull;
            return SaveDataManager(DM, ref NewID);
        }

        public static int GetTrackingConfigIDForNumber(string TrackingConfig, string TrackingGroup)
        {
            DB.Results rsConfig = null;
            int lResult;
            try
            {
                var SQL = new DB.SQLString();
                SQL.Append(" SELECT ShTrackingConfigID FROM ShTrackingConfigs tc INNER JOIN ShTrackingGroups tg ON tg.ShTrackingGroupID = tc.ShTrackingGroupID AND tg.GroupName = [@GroupName] WHERE TrackingConfigName = [@TrackingConfig] ");
                SQL.addString("@TrackingConfig", TrackingConfig);
                SQL.addString("@GroupName", TrackingGroup);

                if (DB.Connection.ExecuteSQLStringWithRs(SQL, out rsConfig))
                {
                    lResult = rsConfig.FieldValueInt("ShTrackingConfigID");
                }
                else
                {
                    lResult = DG.DB.Utils.Basic.IDNull;
                }

            }
            finally
            {
                DB.Connection.CloseResults(rsConfig);
            }

            return lResult;
        }

        public bool AssignTrackingConfig(string sSQLIDs, string sSQLDEL, int lTrackingConfigID, int lTrackingGroupID)
        {
            bool bTransFlag = false;
            try
            {
                string sSQLCheck = string.Empty;
                string sSQL = string.Empty;
                string sSQLIdentities = string.Empty;

                var PARAMS = (DB.Command)null;

                int iTypeID = DG.DB.Utils.Basic.IDNull;
                iTypeID = DB.Connection.GetSingleDBValueInt("TypeID", "ShTrackingGroups", "ShTrackingGroupID = " + lTrackingGroupID);

                if (iTypeID == 1)
                {    //Equipment TGroup
                    sSQL = " DELETE FROM ShTrackingConfigLinks WHERE ShTrackingGroupID = " + lTrackingGroupID;
                    sSQL = sSQL + " AND LinkID IN ( " + sSQLDEL + " ) ";
                    DB.Connection.BeginTrans("AssignTrackingConfig", ref bTransFlag);
                    DB.Connection.Execute(sSQL);
                    //  Reassign Tracking Config
                    if (sSQLIDs.Trim() != "")
                    {
                        sSQL = " INSERT INTO ShTrackingConfigLinks ";
                        sSQL = sSQL + "\r\n([LinkID], [ShTrackingConfigID], [ShTrackingGroupID]) ";
                        sSQL = sSQL + "\r\n" + sSQLIDs;
                        DB.Connection.Execute(sSQL);
                    }

                    DB.Connection.CommitTrans("AssignTrackingConfig", ref bTransFlag);
                }
                else if (iTypeID == 2)
                {
                    PARAMS = new DB.Command();
                    var PARAMS_SQL = PARAMS;

                    PARAMS_SQL.SetProcedure("Sh_TGBulkAssignCustomPropertyConfig", 4);
                    PARAMS_SQL.AddInt("@v_iConfigID", lTrackingConfigID);
                    PARAMS_SQL.AddInt("@v_iTrackingGroupID", lTrackingGroupID);
                    PARAMS_SQL.AddString("@v_sSQL", sSQLDEL, 4000);
                    PARAMS_SQL.AddString("@v_sUser", DG.Environment.Common.AppUserName, 10);
                    DB.Connection.BeginTrans("AssignTrackingConfig", ref bTransFlag);
                    DB.Connection.ExecuteCommand(PARAMS);
                    DB.Connection.CommitTrans("AssignTrackingConfig", ref bTransFlag);
                    PARAMS = null;
                }
                return true;

            }
            finally
            {
                if (bTransFlag)
                {
                    DB.Connection.RollbackTrans("AssignTrackingConfig", bTransFlag);
                }
            }
        }



        public DB.Results GetTrackingGroupList()
        {
            DB.Results rsTrackingConfig = null;
            try
            {
                string sSQL = string.Empty;

                sSQL = "SELECT ShTrackingGroups.ShTrackingGroupID, ShTrackingGroups.GroupName FROM ShTrackingGroups";
                DB.Connection.GetResults(sSQL, out rsTrackingConfig);
                return rsTrackingConfig;

            }
            catch (Exception Err)
            {
                DB.Connection.CloseResults(rsTrackingConfig);
                throw Exceptions.Utils.ReissuedException(Err);
            }
        }

        public bool GetEntrysForTrackingGroup(int lTrackingGroupID, ref CoShTGLinkList oEntryLL, int iType, int iActive)
        {
            bool bok = false;
            DB.Results rsData = null;

            try
            {
                if (oEntryLL != null)
                {
                    oEntryLL.Clear();
                }
                oEntryLL = null;

                bok = true;
                if (!DB.Connection.GetResults(SQLGetEntrysByGroup(lTrackingGroupID, iType, iActive), out rsData))
                {
                    bok = false;
                }

                oEntryLL = new CoShTGLinkList();

                while (rsData.HasMoreRecords())
                {
                    oEntryLL.Add(CreateEntryType(DG.Utils.Consts.CO_COLLECT, Utils.Consts.DialogOpenMode.CO_OPENREADONLY, rsData.FieldValueInt("ShEntryTypeID")));

                    rsData.MoveNext();
                }
                DB.Connection.CloseResults(rsData);
            }
            finally
            {
                DB.Connection.CloseResults(rsData);
            }
            return bok;
        }

        public bool GetEntrysForTrackingGroup(int lTrackingGroupID, ref CoShTGLinkList oEntryLL, int iType)
        {
            return GetEntrysForTrackingGroup(lTrackingGroupID, ref oEntryLL, iType, -1);
        }
        public bool GetEntrysForTrackingGroup(int lTrackingGroupID, ref CoShTGLinkList oEntryLL)
        {
            return GetEntrysForTrackingGroup(lTrackingGroupID, ref oEntryLL, -1, -1);
        }

        public bool GetAttributesForTrackingGroup(int lTrackingGroupID, ref CoShTGLinkList oAttribLL)
        {
            bool bok = false;
            DB.Results rsData = null;
            try
            {
                if (oAttribLL != null)
                {
                    oAttribLL.Clear();
                }
                oAttribLL = null;

                bok = true;
                if (!DB.Connection.GetResults(SQLGetActiveAttributeIDList(lTrackingGroupID), out rsData))
                {
                    bok = false;
                }

                oAttribLL = new CoShTGLinkList();
                while (rsData.HasMoreRecords())
                {
                    oAttribLL.Add(CreateAttribute(DG.Utils.Consts.CO_COLLECT, Utils.Consts.DialogOpenMode.CO_OPENREADONLY, rsData.FieldValueInt("ShAttributeID")));
                    rsData.MoveNext();
                }
                DB.Connection.CloseResults(rsData);

            }
            finally
            {
                DB.Connection.CloseResults(rsData);
            }

            return bok;
        }

        public DB.Results GetCompleteStatusList(int lTrackingGroupID)
        {
            DB.Results rsTrackingConfig = null;
            try
            {
                string sSQL = string.Empty;

                sSQL = "SELECT ShTrackingGroups.ShTrackingGroupID, ShTrackingGroups.GroupName FROM ShTrackingGroups";
                DB.Connection.GetResults(sSQL, out rsTrackingConfig);
                return rsTrackingConfig;

            }
            catch (Exception Err)
            {
                DB.Connection.CloseResults(rsTrackingConfig);
                throw Exceptions.Utils.ReissuedException(Err);
            }
        }

        #region "SQL Methods"

        public string SQLGetEntrysByGroup(int lTrackingGroupID, int iType, int iActive, bool bAllColumns)
        {
            string SQL = string.Empty;
            SQL = "SELECT ";
            if (bAllColumns)
            {
                SQL = SQL + " ShEntryTypes.* ";
            }
            else
            {
                SQL = SQL + "ShEntryTypes.ShEntryTypeID, ShEntryTypes.EquipmentHistoryDescription ";
            }
            SQL = SQL + "FROM ShEntryTypes INNER JOIN ShEntryTypeGroups ON ShEntryTypes.ShEntryTypeID = ShEntryTypeGroups.ShEntryTypeID ";
            if (lTrackingGroupID != DG.DB.Utils.Basic.IDNull || iType != -1 || iActive != -1)
            {
                SQL = SQL + "WHERE ";
            }

            if (lTrackingGroupID != DG.DB.Utils.Basic.IDNull)
            {
                SQL = SQL + "ShEntryTypeGroups.ShTrackingGroupID = " + lTrackingGroupID + " AND ";
            }
            if (iType != -1)
            {
                SQL = SQL + "ShEntryTypes.TypeID = " + iType + " AND ";
            }

            if (iActive != -1)
            {
                SQL = SQL + "ShEntryTypes.Active = " + iActive;
            }

            SQL = SQL.Trim();

            if (SQL.EndsWith("AND"))
            {
                SQL = SQL.Substring(0, (SQL.Length - 3));
            }
            return SQL;
        }
        public string SQLGetEntrysByGroup(int lTrackingGroupID, int iType, int iActive)
        {
            return SQLGetEntrysByGroup(lTrackingGroupID, iType, iActive, false);
        }
        public string SQLGetEntrysByGroup(int lTrackingGroupID, int iType)
        {
            return SQLGetEntrysByGroup(lTrackingGroupID, iType, -1, false);
        }
        public string SQLGetEntrysByGroup(int lTrackingGroupID)
        {
            return SQLGetEntrysByGroup(lTrackingGroupID, -1, -1, false);
        }
        public string SQLGetEntrysByGroup()
        {
            return SQLGetEntrysByGroup(DG.DB.Utils.Basic.IDNull, -1, -1, false);
        }


        public string SQLCBXActiveTrackingGroups(int lTrackingConfigID)
        {
            string sSQL = string.Empty;
            sSQL = "SELECT ShTrackingGroups.ShTrackingGroupID, ShTrackingGroups.GroupName FROM ShTrackingGroups";
            if (lTrackingConfigID != DG.DB.Utils.Basic.IDNull)
            {
                sSQL += " INNER JOIN ShTrackingConfigs ";
                sSQL += " ON ShTrackingGroups.ShTrackingGroupID = ShTrackingConfigs.ShTrackingGroupID ";
                sSQL = sSQL + " Where ShTrackingConfigID = " + lTrackingConfigID;
            }
            return sSQL;
        }

        public string SQLCBXActiveTrackingGroups()
        {
            return SQLCBXActiveTrackingGroups(DG.DB.Utils.Basic.IDNull);
        }

        public string SQLGetActiveAttributeIDList(int lTrackingGroupID)
        {
            string sSQL = string.Empty;
            sSQL = "SELECT ShAttributes.ShAttributeID, ShAttributes.AttributeName ";
            sSQL += "FROM ShAttributes INNER JOIN ShAttributeGroups ";
            sSQL += "ON ShAttributes.ShAttributeID = ShAttributeGroups.ShAttributeID ";
            if(lTrackingGroupID != DG.DB.Utils.Basic.IDNull)
            {
                sSQL = sSQL + "WHERE ShAttributeGroups.ShTrackingGroupID = " + lTrackingGroupID;
            }
            return sSQL;
        }

        public string SQLGetActiveAttributeIDList()
        {
            return SQLGetActiveAttributeIDList(DG.DB.Utils.Basic.IDNull);
        }

        public string SQLTrackingGroupConfig(int lTrackingConfigID)
        {
            string sSQL = string.Empty;
            sSQL = "SELECT ShTrackingConfigs.ShTrackingConfigID, ShTrackingConfigs.TrackingConfigName, ShTrackingConfigs.Description FROM ShTrackingConfigs";
            sSQL = sSQL + " Where ShTrackingConfigs.ShTrackingConfigID = " + lTrackingConfigID;
            return sSQL;
        }

        private string SQLAttributeChangeStatusID()
        {
            string sSQL = string.Empty;
            sSQL = "SELECT ShAttributeID FROM ShAttributes WHERE SystemDefinitionID = " + 2;
            return sSQL;
        }

        public string SQLTrackingGroupName(int lTrackingConfigID)
        {
            string sSQL = string.Empty;
            sSQL = "SELECT ShTrackingGroups.ShTrackingGroupID, ShTrackingGroups.GroupName FROM ShTrackingGroups WHERE ShTrackingGroupID = " + lTrackingConfigID;
            return sSQL;
        }

        #endregion
    }
}
