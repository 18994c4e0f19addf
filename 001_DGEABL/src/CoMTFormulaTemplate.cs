/*
 * Holds a meter formula template: an expression with ? placeholders plus a list of detail objects,
 * one per meter type, that fill those placeholders. The stored Formula text is the expression
 * followed by comma-separated meter type IDs. Setting Formula rebuilds the detail list from that
 * text, CreateFormula rebuilds the text from the details, and FormulaByName renders a readable
 * expression by substituting meter names. Load reads the template and then its details through
 * stored procedures, and Save writes the template and then each detail, stamping them with the
 * template's ID.
 */
using System;
using System.Text;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoMTFormulaTemplate_NET.CoMTFormulaTemplate")]
	public class CoMTFormulaTemplate : ICoCollectable
	{
		#region Declarations
		private const string ME_NAME = "CoMTFormulaTemplate";
		private int _lID;
		private string _sDescription = string.Empty;
		private string _sFormula = string.Empty;
		private string _sFormulaOnly = string.Empty;
		/// <summary>
		/// The Formula setter, Load and Add all write into this list; CreateFormula orders details
		/// by Sequence 1..Count rather than by list position.
		/// </summary>
		private CoCollection<CoMTFormulaTemplateDetail> _oFTDetailsList = new CoCollection<CoMTFormulaTemplateDetail>();
		#endregion

		#region Core Members
		public bool Load(int lFormulaTemplateID, Results oRsIN)
		{
			Command		oCmd = null;
			Results		rs = null;
			CoMTFormulaTemplateDetail oDetail = null;

			// If we're given a negative ID, we're creating a new instance
			// of a formula template.  We're done.
			if (lFormulaTemplateID < 0)
			{
				// Zero is not caught here and is still queried.
				return false;
			}

			// If we're passed a RecordSet, we don't have
			// to re-read the data.
			if (oRsIN != null)
			{
				rs = oRsIN;
			}
			else
			{
				oCmd = new Command();
				oCmd.SetProcedure("MT_FormulaTemplate_Load", 1);
				oCmd.AddID("@vi_FormulaTemplateID", lFormulaTemplateID);

				// Error loading formula template.  Return false.
				if (!Connection.ExecuteCommandWithRs(oCmd, out rs))
				{
					rs = null;
					return false;
				}

				oCmd = null;
			}

			// Load up the actual data out of the RecordSet
			ID = rs.FieldValueInt("FormulaTemplateID");
			Description = rs.FieldValueString("Description");
			Formula = rs.FieldValueString("Formula");

			// A caller-supplied result set is left open for the caller; only one opened here is
			// closed.
			if (oRsIN == null)
			{
				Connection.CloseResults(rs);
			}
			else
			{
				rs = null;
			}

			// Get our meter type components
			oCmd = new Command();
			oCmd.SetProcedure("MT_FormulaTemplateDetails_List", 1);
			oCmd.AddID("@vi_FormulaTemplateID", lFormulaTemplateID);

			if (Connection.ExecuteCommandWithRs(oCmd, out rs))
			{
				// The details parsed by the Formula setter are cleared and replaced only when this
				// procedure returns at least one row; otherwise they stay.
				if (rs.HasMoreRecords())
				{
					_oFTDetailsList.Clear();
				}
				while (rs.HasMoreRecords())
				{
					oDetail = new CoMTFormulaTemplateDetail();
				
					// Each detail reads the current row without advancing it; MoveNext here moves
					// the shared cursor.
					if (oDetail.Load(rs.FieldValueInt("FormulaTemplateDetailID"), rs))
					{
						Add(oDetail);
					}
					oDetail = null;

					rs.MoveNext();
				}
			}

			Connection.CloseResults(rs);

			return true;
		}

		public bool Load(int lFormulaTemplateID)
		{
			return Load(lFormulaTemplateID, null);
		}

		public int Save()
		{
			Command oCmd = null;
			bool	bInsert = false;
			string	sProcedure = string.Empty;

			// A zero or negative ID means insert, and the new ID comes back through the output
			// parameter read below.
			bInsert = (ID <= 0);

			if (bInsert)
			{
				sProcedure = "MT_FormulaTemplate_Insert";
			}
			else
			{
				sProcedure = "MT_FormulaTemplate_Update";
			}

			oCmd = new Command();

			oCmd.SetProcedure(sProcedure, 4);

			if (bInsert)
			{
				oCmd.AddID("@vi_FormulaTemplateID", 0, Command.ParameterDirection.pdOutput);
			}
			else
			{
				oCmd.AddID("@vi_FormulaTemplateID", ID);
			}

			oCmd.AddString("@vs_Description", Description, 50);
			oCmd.AddString("@vs_Formula", Formula, 255);
			oCmd.AddString("@vs_UpdatorID", DG.Environment.Common.AppUserName, 8);

			Connection.ExecuteCommand(oCmd);

			if (bInsert)
			{
				ID = oCmd.ParameterID("@vi_FormulaTemplateID");
			}

			oCmd = null;

			// Details are saved after the template so a new template's ID is known; each detail
			// then inserts or updates according to its own ID.
			for (int i = 0; i < this.Count; i++)
			{
				if (ID > 0)
				{
					_oFTDetailsList[i].FormulaTemplateID = ID;
				}
				_oFTDetailsList[i].Save();
			}

			return ID;
		}
		#endregion

		#region Properties
		public string FormulaByName
		{
			get
			{
				string strOP = string.Empty;
				string str = string.Empty;
				int pos;

				CoMTFormulaTemplateDetail oFTD = null;
				// Works on a copy of FormulaOnly, so reading this property changes no state.
				// Example: FormulaOnly "?+?" with meters A and B becomes "A" + "B", each name in
				// double quotes.
				string strCopyFormula = FormulaOnly;

				try
				{
					for (int i = 0 ; i<this._oFTDetailsList.Count; i++)
					{
						oFTD = this._oFTDetailsList[i];

						// When the detail at position i does not carry Sequence i, the one with
						// Sequence i+1 is used instead, and a missing one throws and is wrapped
						// below.
						if (oFTD.Sequence != i)
						{
							oFTD = this.get_ItemBySequence(i + 1);
							if (oFTD == null)
							{
								throw new Exception();
							}
						}

						// Proceed to replace the next "?" with the meter's name in quotes.
						pos = strCopyFormula.IndexOf("?");
						// With fewer ? than details, IndexOf returns -1 and Remove throws, which
						// the catch also wraps.
						strCopyFormula = strCopyFormula.Remove(pos, 1).Insert(pos, "\"" + oFTD.MeterType.Name + "\"");
					}

					strCopyFormula = strCopyFormula.Replace("+", " + ");
					strCopyFormula = strCopyFormula.Replace("-", " - ");
					strCopyFormula = strCopyFormula.Replace("*", " * ");
					strCopyFormula = strCopyFormula.Replace("/", " / ");

					strOP = strCopyFormula;
				}
				catch (Exception oEx)
				{
					// If we failed anywhere in this process, throw an
					// exception instead of returning a bad value.
					throw new ApplicationException("## Error Parsing Formula ##", oEx);
				}

				return strOP;
			}
		}

		/// <summary>
		/// Linear search returning the first detail with that Sequence, or null if none.
		/// </summary>
		public CoMTFormulaTemplateDetail get_ItemBySequence(int lSequence)
		{
			for (int i=0; i<Count; i++)
			{
				if (GetItem(i).Sequence == lSequence)
				{
					return GetItem(i);
				}
			}
			return null;
		}

		public int Count
		{
			get
			{
				return _oFTDetailsList.Count;
			}
		}

		public int ID 
		{
			get
			{
				return _lID;
			}
			set
			{
				_lID = value;
			}
		}
		public string Description
		{
			get
			{
				return _sDescription;
			}
			set
			{
				_sDescription = value;
			}
		}
		public string Formula
		{
			get
			{
				return _sFormula;
			}
			set
			{
				string strFormula;
				string [] formulaParts;
				string str;

				CoMTFormulaTemplateDetail oMTD = null;

				// Setting Formula discards all details and parses new ones. Example: "?+?,12,7"
				// gives FormulaOnly "?+?" and details (Sequence 1, meter 12) and (Sequence 2,
				// meter 7), each stamped with the current ID.
				_sFormula = value;

				//Clear the list
				_oFTDetailsList.Clear();

				//If all went well do more stuff.  If failed, don't bother.
				if (_oFTDetailsList != null)
				{
					//Fill in all the elements.
					formulaParts = _sFormula.Split(',');

					//Find out what the formula is only. (The first element and the rest are meters)
					strFormula = formulaParts[0];

					FormulaOnly = strFormula;

					for (int i = 1 ; i < formulaParts.Length; i++)
					{
						oMTD = new CoMTFormulaTemplateDetail();
						oMTD.FormulaTemplateID = ID;
						// int.Parse accepts the space CreateFormula writes after each comma, but
						// it throws on a non-numeric part.
						oMTD.MeterTypeID = int.Parse(formulaParts[i]);
						oMTD.Sequence = i;

						_oFTDetailsList.Add(oMTD);
						oMTD = null;
					}
				}
			}
		}
		public string FormulaOnly
		{
			get
			{
				return _sFormulaOnly;
			}
			set
			{
				_sFormulaOnly = value;
			}
		}

		/// <summary>
		/// Writes _sFormula directly, bypassing the setter so the details are not rebuilt; a gap in
		/// Sequence 1..Count returns empty and leaves _sFormula unchanged.
		/// </summary>
		public string CreateFormula()
		{
			string strMeterTypeList;
			CoMTFormulaTemplateDetail  oMTD;
			StringBuilder sbBuilder = new StringBuilder();

			sbBuilder.Append(FormulaOnly);

			for (int i = 0 ; i < this._oFTDetailsList.Count; i++)
			{
				oMTD = this.get_ItemBySequence(i + 1);
				if (oMTD == null)
				{
					return string.Empty;
				}

				sbBuilder.Append(", " + oMTD.MeterTypeID.ToString());
			}

			_sFormula = sbBuilder.ToString();

			return _sFormula;
		}
		#endregion
		public CoMTFormulaTemplateDetail GetItem(int lIndex) 
		{
			return _oFTDetailsList[lIndex];
		}
		public void SetItem(int lIndex, CoMTFormulaTemplateDetail oMFTD)
		{
			_oFTDetailsList.Add(oMFTD);
			_oFTDetailsList.Remove(lIndex);
		}
		public void Add(CoMTFormulaTemplateDetail oMFTD)
		{
			_oFTDetailsList.Add(oMFTD);
		}
		public void Remove(int lIndex)
		{
			_oFTDetailsList.Remove(lIndex);
		}
	}
}
