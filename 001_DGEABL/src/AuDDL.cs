using System;
using System.IO;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// This object is deprecated and will be removed in the next major version, along with CoEngine.
	/// </summary>
	[Obsolete("To be removed in the next major version, along with CoEngine.")]
	internal class AuDDL
	{
		private const string ME_NAME = "AuDDL";

		private static void DoEvents()
		{
		}

		/// <summary>
		/// Runs a SQL file as separate batches split on lines holding only GO, because GO is a
		/// batch separator and not a SQL statement.
		/// </summary>
		public static void Au_ExecSQLFile(string strFilename)
		{
			DoEvents();

			string strSQLString = string.Empty;
            string strIn;
			FileInfo objF = new FileInfo(strFilename.Replace('\\', Path.DirectorySeparatorChar));

			// A missing or zero-length file throws instead of running nothing.
			if (!objF.Exists || objF.Length <= 0)
			{
				throw new ApplicationException("File: " + strFilename + " is empty or does not exist!");
			}
			StreamReader objTS;
			objTS = objF.OpenText();

			strIn = objTS.ReadToEnd();

			objTS.Close();

			// Only CRLF-delimited GO lines split batches; a file with LF-only line endings runs as
			// one batch.
			strSQLString = Token.StrToken(strIn, "\r\nGO\r\n", ref strIn).Trim();

			while (strSQLString.Substring(0, System.Math.Min(strSQLString.Length, "\r\n".Length)) == "\r\n")
			{
				strSQLString = strSQLString.Substring("\r\n".Length);

				DoEvents();
			}

			// An empty batch is skipped; the loop runs until no text remains to split.
			while (strSQLString.Length > 0 || strIn.Length > 0)
			{
				DoEvents();

				if (strSQLString.Length > 0 && strSQLString[0] != '\0')
				{

					DoEvents();
					Connection.Execute(strSQLString);
				}

				strSQLString = Token.StrToken(strIn, "\r\nGO\r\n", ref strIn).Trim();

				while (strSQLString.Substring(0, System.Math.Min(strSQLString.Length, "\r\n".Length)) == "\r\n")
				{
					strSQLString = strSQLString.Substring("\r\n".Length);

					DoEvents();
				}
			}
		}
	}
}
