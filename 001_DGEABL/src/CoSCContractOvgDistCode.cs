/*
 * Holds one contract overage type record (code, description and active flag) together with its
 * distribution lines, which are loaded on first use. Load either reads the header through a stored
 * procedure or resets to a blank new record when given IDNull. The setters mark the record dirty
 * only when a value actually changes. Save works inside a transaction: it deletes, updates or
 * inserts the header, and then, if the distributions were loaded and changed, it deletes all
 * detail rows and reinserts each line. The collection reports edits back through SetIsDirty, so
 * changing only the distributions still makes Save write.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;


using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;

using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
	using DG.Environment;
	[ProgId("CoSCContractOvgType_NET.CoSCContractOvgType")]
	public class CoSCContractOvgDistCode 
	{

		#region --- Data Dictionary ---

		/// <summary>
		/// IDNull marks a record not yet stored; Save picks Insert when the ID is IDNull and Update
		/// otherwise.
		/// </summary>
		private int _lContractOvgTypeID = Basic.IDNull;
		private string _sContractOvgType = string.Empty;
		private bool _bActive;
		private string _sDescription = string.Empty;

		private CoSCContractOvgDists _oOverageDistributions;

		private bool _bDeleted;
		private bool _bIsDirty;

		private const string ME_NAME = "CoSCContractOvgType";

		#endregion


		#region --- Property Routines ---

		public int ContractOvgTypeID
		{
			// * ContractOvgTypeID - ID *
			get
			{
				return this._lContractOvgTypeID;
			}
		}

		public bool Deleted
		{
			get
			{
				return _bDeleted;
			}
			set
			{
				// Routed through SetIsDirty, which has the same effect as setting the flag
				// directly.
				if (value != _bDeleted)
					SetIsDirty(true);

				_bDeleted = value;
			}
		}

		public string ContractOvgType
		{
			// * ContractOvgType - String *
			get
			{
				return _sContractOvgType;
			}
			set
			{
				if (value != _sContractOvgType)
					_bIsDirty = true;

				_sContractOvgType = value;
			}

		}

		public string Description
		{
			// * description - String *
			get
			{
				return _sDescription;
			}
			set
			{
				if (value != _sDescription)
					_bIsDirty = true;

				_sDescription = value;
			}

		}

		public bool Active
		{
			// * Active - Boolean *
			get
			{
				return _bActive;
			}
			set
			{
				if (value != _bActive)
					_bIsDirty = true;

				_bActive = value;
			}

		}

		public CoSCContractOvgDists OverageDistributions
		{
			// * CoSCContractOvgType.Details - CoSCContractOvgTypeDists *
			get
			{
				// Created on first read and loaded with the current ID; Parent is assigned first
				// so later changes in the collection reach this record.
				if (_oOverageDistributions == null)
				{
					_oOverageDistributions = new CoSCContractOvgDists();
					_oOverageDistributions.Parent = this;
					_oOverageDistributions.Load(ref this._lContractOvgTypeID);
				}

				return this._oOverageDistributions;
			}		

		}
		 #endregion

		#region --- Public Methods ---

		// * Load - Void *
		public void Load(int lContractOvgTypeID)
		{
			// IDNull resets to a blank new record that defaults to Active = true and is not dirty.
			if (lContractOvgTypeID == Basic.IDNull)
			{
				this._lContractOvgTypeID = Basic.IDNull;
				this._sContractOvgType = "";
				this._bActive = true;
				this._sDescription = "";

				// Dropping the collection makes the next read of OverageDistributions load it
				// again for the current ID.
				this._oOverageDistributions = null;

				this._bDeleted = false;
				this._bIsDirty = false;

				return;
			}

			Results oRes = null;
			Command oCmd = null;

			try
			{
				oCmd = new Command();
				oCmd.SetProcedure("SC_ContractOverageTypes_Load", 1);
				oCmd.AddID("@vi_ContractOverageTypeID", lContractOvgTypeID);

				// If no row comes back, every field keeps its previous value.
				if (Connection.ExecuteCommandWithRs(oCmd, out oRes))
				{
					this._lContractOvgTypeID = lContractOvgTypeID;
					this._sContractOvgType = oRes.FieldValueString("ContractOverageType");
					this._sDescription = oRes.FieldValueString("Description");
					this._bActive = oRes.FieldValueBool("Active");

					this._oOverageDistributions = null;

					this._bDeleted = false;
					this._bIsDirty = false;
				}
			}
			catch (Exception ex)
			{
				throw (Exceptions.Utils.ReissuedException(ex));
			}
			finally
			{
				oCmd = null;
				// Runs on both success and failure, so the results are closed either way.
				Connection.CloseResults(oRes);
			}
		}


		public CoSCContractOvgDist CreateContractOvgTypeDistribution()
		{
			// The new line is not attached to any collection; it is saved only after it is passed
			// to OverageDistributions.Add, which also sets its Parent.
			return new CoSCContractOvgDist();
		}


		// * save - Void *
		public int Save()
		{
			bool bLocalTransaction = false;
			bool bNewCode = false;
			string sProcName = "CoSCContractOvgType.Save";

			try
			{
				// A clean record writes nothing and simply returns the current ID.
				if (this._bIsDirty == true)
				{

					// If anything throws before CommitTrans, the finally block rolls back while
					// bLocalTransaction is still true.
					Connection.BeginTrans(sProcName, ref bLocalTransaction);

					// A record flagged Deleted that was never inserted falls through both
					// branches, so the transaction commits with no writes.
					if (this.Deleted && this._lContractOvgTypeID != Basic.IDNull)
						this.Delete(this._lContractOvgTypeID);
					else if (!this.Deleted)
					{
						if (this._lContractOvgTypeID != Basic.IDNull)
						{
							this.Update();
						}
						else
						{
							bNewCode = true;
							// reset to new value
							this._lContractOvgTypeID = this.Insert();
						}

						// save new overage distributions
						if (this._oOverageDistributions != null)
						{
							if (this._oOverageDistributions.IsDirty)
							{
								//* Delete the existing group
								this._oOverageDistributions.DeleteGroup(ref this._lContractOvgTypeID);

								for (int i = 0; i < this._oOverageDistributions.Count; i++)
								{
									// set the index
									this._oOverageDistributions[i].DetailID = i + 1;
									this._oOverageDistributions[i].Save(ref this._lContractOvgTypeID);
								}
							}
						}
					}


					Connection.CommitTrans(sProcName, ref bLocalTransaction);
				}

				// Return ContractOvgTypeID
				return this._lContractOvgTypeID;
			}
			finally
			{
				// -- error handler -- 
				if (bLocalTransaction == true)
				{

					// Resetting a new record's ID makes a retry call Insert again rather than
					// Update a row that was rolled back.
					if (bNewCode == true) // only for new codes
						this._lContractOvgTypeID = Basic.IDNull;

					Connection.RollbackTrans(sProcName, bLocalTransaction);

				}
			}
		}


		// * Insert - Long *
		private int Insert()
		{
			Command oCmd = new Command();

			oCmd.SetProcedure("SC_ContractOverageTypes_Insert", 5);
			// An output parameter; its value is read after execution and returned as the new ID.
			oCmd.AddID("@vi_ContractOverageTypeID", 0, Command.ParameterDirection.adParamOutput);
			oCmd.AddString("@vi_ContractOverageType", this.ContractOvgType, 16);
			oCmd.AddString("@vs_Description", this.Description, 64);
			oCmd.AddBool("@vb_Active", this.Active);
			oCmd.AddString("@vs_UpdatorID", Common.AppUserName, 8);
			Connection.ExecuteCommand(oCmd);

			// return new contract overage type id
			return oCmd.ParameterInt("@vi_ContractOverageTypeID");
		}


		// * Update - Void  * 
		private void Update()
		{
			Command oCmd = new Command();

			oCmd.SetProcedure("SC_ContractOverageTypes_Update", 5);
			oCmd.AddID("@vi_ContractOverageTypeID", this._lContractOvgTypeID);
			oCmd.AddString("@vi_ContractOverageType", this.ContractOvgType, 16);
			oCmd.AddString("@vs_Description", this.Description, 64);
			oCmd.AddBool("@vb_Active", this.Active);
			oCmd.AddString("@vs_UpdatorID", Common.AppUserName, 8);

			Connection.ExecuteCommand(oCmd);

		}



		// * Delete - Void * 
		public void Delete(int iContractOvgTypeID)
		{
			Command oCmd = new Command();

			oCmd.SetProcedure("SC_ContractOverageTypes_Delete", 1);
			oCmd.AddID("@vi_ContractOverageTypeID", iContractOvgTypeID);

			Connection.ExecuteCommand(oCmd);
		}



		/// <summary>
		/// Called by CoSCContractOvgDists so that changes to the lines make the header save.
		/// </summary>
		internal void SetIsDirty(bool pValue)
		{
			_bIsDirty = pValue;
		}

		internal bool GetIsDirty()
		{
			return _bIsDirty;
		}


		#endregion




	}
}
