/*
 * Fetches descriptive details for one meter through the MT_MeterInfo procedure and holds them as
 * string properties: serial number, equipment number, model, item description and make.
 * CoMTMeter.MeterInfo creates and loads one lazily. The properties keep their previous values,
 * which start empty, when the ID is negative or no results come back.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoMTMeterInfo_NET.CoMTMeterInfo")]
    public class CoMTMeterInfo
    {
        private const string ME_NAME = "CoMTMeterInfo";
        public string SerialNumber { get; set; } = string.Empty;
        public string EquipmentNumber { get; set; } = string.Empty;
        public string ModelNumber { get; set; } = string.Empty;
        public string ItemDesc { get; set; } = string.Empty;
        public string Make { get; set; } = string.Empty;

        public void Load(int lMeterID)
        {
            Command oCmd = null;
            Results oRs = null;

            try
            {
                // Negative IDs return before any database call; an ID of 0 is still queried.
                if (lMeterID < 0)
                {
                    return;
                }
                oCmd = new Command();
                oCmd.SetProcedure("MT_MeterInfo");
                oCmd.AddID("@vi_MeterID", lMeterID);
                // Reads only the current row, and a failed call leaves the properties unchanged.
                if (Connection.ExecuteCommandWithRs(oCmd, out oRs))
                {
                    this.SerialNumber = oRs.FieldValueString("SerialNumber");
                    this.EquipmentNumber = oRs.FieldValueString("EquipmentNumber");
                    this.ModelNumber = oRs.FieldValueString("Model");
                    this.ItemDesc = oRs.FieldValueString("ItemDesc");
                    this.Make = oRs.FieldValueString("Make");
                }
                Connection.CloseResults(oRs);
                oCmd = null;

            }
            catch (Exception oEx)
            {
                // Closes the results before rethrowing, so a failure while reading fields still
                // releases them.
                Connection.CloseResults(oRs);
                oCmd = null;
                throw Exceptions.Utils.ReissuedException(oEx);
            }
        }
    }
}
