/*
 * Stores and reads image rows in SHImages, each with a name, description and file name. Save
 * inserts when no ID is held yet and updates otherwise. Load and Save are the only ways the
 * read-only ID gets set, and Delete works on a passed ID or on the one already held.
 */
using System;
using System.Runtime.InteropServices;
using DG.Exceptions;
using System.IO;
using DG.Resources;
using DG.Utils;
using DG.Utils.Conversion;
using DG.Environment;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	[ProgId("CoSHImage_NET.CoSHImage")]
	public class CoSHImage
	{
		private const string ME_NAME = "CoSHImage";

		private string _sName = string.Empty;
		private string _sDescription = string.Empty;
		private string _sFilePath = string.Empty;
		private byte[] _ImageByteArray;
		private int _lID;

		public string Name
		{
			get{return _sName;}
			set{_sName = value;}
		}

		public string Description
		{
			get{return _sDescription;}
			set{_sDescription = value;}
		}

		public string FilePath
		{
			get{return _sFilePath;}
			set{_sFilePath = value;}
		}

		public byte[] ImageByteArray
		{
			get{return _ImageByteArray;}
			set{_ImageByteArray = value;}
		}

		public int ID
		{
			get{return _lID;}
		}

		public int Save()
		{
			SQLStatement objSQL = null;
			Results objRs = null;

			objSQL = new SQLStatement();
			objSQL.Reset("SHImages");
			objSQL.addBinary("Image", _ImageByteArray);
			// Only the file-name part of FilePath is stored, with a leading backslash; for
			// example, C:\img\logo.png becomes \logo.png.
			objSQL.addString("FileName", "\\" + Path.GetFileName(_sFilePath));
			objSQL.addString("Name", _sName);
			objSQL.addString("Description", _sDescription);
			if (_lID == 0) {
				Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.INSERT, false);

				// The new ID is taken as the highest ImageID with the same Name, so two images
				// saved under one name resolve to the higher ID.
				Connection.GetResults("SELECT MAX(ImageID) AS ImageID " +
									  "FROM SHImages " +
									  "WHERE Name = " + DB.Utils.Basic.SQLQuotedString(_sName), 
									  out objRs);
				_lID = objRs.FieldValueID("ImageID");
				Connection.CloseResults(objRs);
			} else {
				objSQL.Where.Append("ImageID = [@ImageID]");
				objSQL.Where.addID("@ImageID",_lID);

				Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.UPDATE);
			}

			return _lID;
		}

		public byte[] GetImageBytes()
		{
			return _ImageByteArray;
		}

		public bool Load(int lImageID)
		{
			Results objRs = null;
			// An ID of 0 returns false without running a query.
			if (lImageID == 0)
			{
				return false;
			}

			bool bLoaded = Connection.GetResults("SELECT Name, Description, Image, FileName FROM SHImages WHERE ImageID = " + lImageID.ToString(), out objRs);
			if (bLoaded)
			{
				_sName = objRs.FieldValueString("Name");
				_sDescription = objRs.FieldValueString("Description");
				_ImageByteArray = (byte[])objRs.FieldValue("Image");
				// FilePath is rebuilt under the current working directory, which pairs with the
				// leading backslash that Save writes.
				_sFilePath = System.Environment.CurrentDirectory + objRs.FieldValueString("FileName");
				_lID = lImageID;
			}
			Connection.CloseResults(objRs);
			return bLoaded;
		}

		public bool Delete(int lImageID)
		{
			// Passing IDNull, as the parameterless overload does, deletes the image whose ID is
			// currently held.
			if (lImageID != DB.Utils.Basic.IDNull)	{
				_lID = lImageID;
			}

			Connection.Execute("DELETE FROM SHImages WHERE ImageID = " + _lID.ToString());
			return true;
		}

		public bool Delete()
		{
			return Delete(DG.DB.Utils.Basic.IDNull);
		}
	}
}
