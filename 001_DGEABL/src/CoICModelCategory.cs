/*
 * Loads, saves and deletes one ICModelCategories row through stored procedures, keyed by a private
 * ID that starts as IDNull. Save inserts while the ID is IDNull and takes the new ID from an
 * output parameter; otherwise it updates. Delete returns the success flag reported by the
 * procedure. Two static helpers map category text to its ID.
 */
using System.Data;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
	using DG.Environment;
	[ProgId("CoICModelCategory_NET.CoICModelCategory")]
	public class CoICModelCategory
	{
		private static readonly string ME_NAME = "CoICModelCategory";
		/// <summary>
		/// IDNull marks an unsaved category; a successful Load or the first Save replaces it.
		/// </summary>
		private int _lModelCategoryID = DG.DB.Utils.Basic.IDNull;
        public string ModelCategory { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool Active { get; set; } = true;

        /// <summary>
        /// Fields change only when a row is found, so a miss keeps previous values; the result is
        /// true when the row is found and false otherwise.
        /// </summary>
        public bool Load(int lModelCategoryID)
		{
			DG.DB.Results oResults = null;
			DG.DB.Command cmd = null;
			bool bFound = false;
            cmd = new Command();
            cmd.SetProcedure("IC_ModelCategories_Load",1);
            cmd.AddInt("@vi_ModelCategoryID",lModelCategoryID);
			if (Connection.ExecuteCommandWithRs(cmd,out oResults))
			{
				_lModelCategoryID = lModelCategoryID;
				bFound = true;
				
				ModelCategory = oResults.FieldValueString("ModelCategory");
				Description = oResults.FieldValueString("Description");
				Active = oResults.FieldValueBool("Active");
			}
			Connection.CloseResults(oResults);
			cmd = null;

			return bFound;
		}
		
		/// <summary>
		/// The command is fully built before the transaction starts, so the transaction covers only
		/// the procedure call. The string parameters are sized 15, 50 and 8 for the category,
		/// description and updator.
		/// </summary>
		public int Save()
		{
			int functionReturnValue = 0;
			bool bTransBegun = false;
			try
			{
				Command cmd = null;
				bool bIsNew = false;
				string sSQL = string.Empty;
				bIsNew = _lModelCategoryID == DG.DB.Utils.Basic.IDNull;
				if (bIsNew)
				{
					sSQL = "IC_ModelCategories_Insert";
				}
				else
				{
					sSQL = "IC_ModelCategories_Update";
				}
				cmd = new Command();
                cmd.SetProcedure(sSQL, 5);
                if (bIsNew)
				{
                    // For an insert, the ID parameter is output only, and its value is read back
                    // after execution and kept as this object's ID.
                    cmd.AddInt("@vi_ModelCategoryID", DG.DB.Utils.Basic.IDNull, Command.ParameterDirection.Output);
				}
				else
				{
                    cmd.AddInt("@vi_ModelCategoryID", _lModelCategoryID);
				}
                cmd.AddString("@vs_ModelCategory", ModelCategory, 15);
                cmd.AddString("@vs_Description", Description, 50);
                cmd.AddBool("@vb_Active", Active);
                cmd.AddString("@vs_UpdatorID", Common.AppUserName, 8);
				
				Connection.BeginTrans("Save.CoICModelCategory", ref bTransBegun);
				Connection.ExecuteCommand(cmd);
				if (bIsNew)
				{
                    _lModelCategoryID = cmd.ParameterInt("@vi_ModelCategoryID");
				}
				cmd = null;
				// Returns the category ID, whether new or existing, once the procedure call has
				// succeeded.
				functionReturnValue = _lModelCategoryID;
				Connection.CommitTrans("Save.CoICModelCategory", ref bTransBegun);
			}
			finally
			{
				if(bTransBegun)
					Connection.RollbackTrans("Save.CoICModelCategory", bTransBegun);
			}

			return functionReturnValue;
		}
		
		public bool Delete(int lModelCategoryID)
		{
			bool functionReturnValue = false;
			bool bTransBegun = false;
			try
			{
				Command cmd = null;
				Connection.BeginTrans("Delete.CoICModelCategory", ref bTransBegun);
				cmd = new DG.DB.Command();
                cmd.SetProcedure("IC_ModelCategories_Delete",2);
                cmd.AddBool("@vb_Success",false, Command.ParameterDirection.Output);
                cmd.AddInt("@vi_ModelCategoryID",lModelCategoryID);
				Connection.ExecuteCommand(cmd);
                functionReturnValue = cmd.ParameterBool("@vb_Success");
				cmd = null;
				Connection.CommitTrans("Delete.CoICModelCategory", ref bTransBegun);

			}
			finally
			{
				if(bTransBegun)
					Connection.RollbackTrans("Delete.CoICModelCategory", bTransBegun);
			}

			return functionReturnValue;
		}
        /// <summary>
        /// Matches on the exact category text and returns IDNull when no row has it. The results
        /// are closed in the finally block either way.
        /// </summary>
        public static int GetIDForNumber(string sModelCategory)
        {
            Results oResults = null;
            try
            {
                SQLString sqlString = new SQLString();

                sqlString.Append(" SELECT ModelCategoryID " +
                    " FROM ICModelCategories " +
                    " WHERE ModelCategory = [@ModelCategory]");
                sqlString.addString("@ModelCategory", sModelCategory);
                if (Connection.ExecuteSQLStringWithRs(sqlString, out oResults))
                {
                    return oResults.FieldValueID("ModelCategoryID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oResults);
            }
        }
        /// <summary>
        /// Runs the same query as GetIDForNumber and returns the same IDNull on a miss.
        /// </summary>
        public static int GetIdForNumber(string sModelCategory)
        {
            Results oResults = null;
            try
            {
                SQLString sqlString = new SQLString();

                sqlString.Append(" SELECT ModelCategoryID" +
                    " FROM ICModelCategories" +
                    " WHERE ModelCategory = [@ModelCategory]");
                sqlString.addString("@ModelCategory", sModelCategory);
                if (Connection.ExecuteSQLStringWithRs(sqlString, out oResults))
                {
                    return oResults.FieldValueID("ModelCategoryID");
                }
                else
                {
                    return IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oResults);
            }
        }
    }
}
