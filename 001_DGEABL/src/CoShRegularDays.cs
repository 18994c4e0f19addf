/*
 * Holds the weekly opening-hour rows of one service hour code, the shServiceHours rows whose
 * DayOfWeek is not null. Load replaces the in-memory days with the stored rows, and ResetToBasic
 * replaces them with a default Monday-to-Friday week. Save deletes the stored weekly rows and
 * inserts the in-memory days in one transaction.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Utils;

    [ProgId("CoShRegularDays_NET.CoShRegularDays")]
    public class CoShRegularDays
    {
        private int _lServiceHourCodeID = Basic.IDNull;
        private CoCollection<CoShDay> _m_cRegularDays;
        private const string ME_NAME="CoShRegularDays";

        /// <summary>
        /// Created on first use, so Clear, Count and the indexer work before any Load.
        /// </summary>
        private CoCollection<CoShDay> _cRegularDays
        {
            get
            {
                if (_m_cRegularDays == null)
                {
                    _m_cRegularDays = new();
                }
                return _m_cRegularDays;
            }
            set{_m_cRegularDays=value;}
        }

        internal void Load(int ServiceHourCodeID)
        {
            // Kept in the field; Save overwrites it with its own argument.
            _lServiceHourCodeID = ServiceHourCodeID;

            Results rs = null;
            string strSQL = string.Empty;
            int i = 0;
            CoShDay oDay = null;

            // Days come back sorted by DayOfWeek; rows with a null DayOfWeek are left out here and
            // are not removed by Delete either.
            strSQL = "SELECT DayID, [Open], DayOfWeek, [Description], OpeningTime, ClosingTime " +
                "FROM ShServiceHours " +
                "WHERE DayOfWeek IS NOT NULL " +
                "AND ServiceHourCodeID = " + (_lServiceHourCodeID).ToString() + " ORDER BY DayOfWeek";

            // Clearing first means that an empty or failed query leaves no days rather than the
            // previous ones.
            Clear();
            if (Connection.GetResults(strSQL, out rs))
            {
                i = 0;
                while (rs.HasMoreRecords())
                {
                    oDay = new CoShDay();
                    oDay.bOpen = rs.NZFieldValueBool("Open");
                    oDay.iDayID = rs.FieldValueInt("DayID");
                    oDay.strDescription = rs.NZFieldValueString("Description");
                    oDay.dtOpenTime = rs.NZFieldValueDateTime("OpeningTime");
                    oDay.dtCloseTime = rs.NZFieldValueDateTime("ClosingTime");
                    oDay.iDayOfWeek = rs.NZFieldValueInt("DayOfWeek");

                    i++;
                    _cRegularDays.Add(oDay);
                    oDay = null;
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
        }

        public void Clear()
        {
            _cRegularDays.Clear();
        }

        /// <summary>
        /// Builds days 1 to 7, Sunday to Saturday: days 2 to 6 are open from 08:00 to 17:00 on
        /// today's date, while days 1 and 7 are closed with Basic.DateNull times. Every day gets
        /// DayID IDNull.
        /// </summary>
        public void ResetToBasic()
        {
            CoShDay oDay;
            int i;

            Clear();
            i = 1;
            while (i <= 7)
            {
                oDay = new CoShDay();
                oDay.bOpen = IsWeekDay(i);
                oDay.iDayID = Basic.IDNull;
                oDay.strDescription = DayDescription(i);
                oDay.dtOpenTime = oDay.bOpen ? DefaultOpenTime() : Basic.DateNull;
                oDay.dtCloseTime = oDay.bOpen ? DefaultCloseTime() : Basic.DateNull;
                oDay.iDayOfWeek = i;
                i++;
                _cRegularDays.Add(oDay);
                oDay = null;
            }
        }

        private DateTime DefaultOpenTime()
        {
            return DateTime.Today.AddHours(8);
        }

        private DateTime DefaultCloseTime()
        {
            return DateTime.Today.AddHours(17);
        }

        private bool IsWeekDay(int i)
        {
            // True for 2 to 6, which are Monday to Friday in DayDescription's numbering.
            return i > 1 && i < 7;
        }

        private string DayDescription(int i)
        {
            switch (i)
            {
                case 1:
                    return "Sunday";

                case 2:
                    return "Monday";

                case 3:
                    return "Tuesday";

                case 4:
                    return "Wednesday";

                case 5:
                    return "Thursday";

                case 6:
                    return "Friday";

                case 7:
                    return "Saturday";
                default:
                    return "";
            }
        }

        public CoShDay this[int vIndex]
        {
            get
            {
                return _cRegularDays[vIndex];
            }
        }

        public CoShDay Create()
        {
            return new CoShDay();
        }

        public int Count()
        {
            return _cRegularDays.Count;
        }

        public void Delete(int lServiceHourCodeID)
        {
            // Removes only the rows of this code that have a DayOfWeek.
            string strSQL = "DELETE shServiceHours WHERE ServiceHourCodeID =" + (lServiceHourCodeID).ToString() + " AND DayOfWeek IS NOT NULL";
            Connection.Execute(strSQL);
        }

        public void Save(ref int lServiceHourCodeID)
        {
            CoShDay oDay = null;
            string strSQL = string.Empty;
            bool bTrans = false;
            SQLStatement sqlStatement = null;
            try
            {
                _lServiceHourCodeID = lServiceHourCodeID;

                sqlStatement = new SQLStatement();
                Connection.BeginTrans("CoShRegularDays_Save", ref bTrans);

                // Runs on the same Connection after BeginTrans, so the delete falls inside the
                // transaction together with the inserts.
                Delete(lServiceHourCodeID);

                for (int i = 0; i < _cRegularDays.Count; i++)
                {
                    oDay = (CoShDay)(_cRegularDays[i]);

                    sqlStatement.Reset("shServiceHours");
                    sqlStatement.addInt("ServiceHourCodeID", _lServiceHourCodeID);
                    sqlStatement.addBool("[Open]", oDay.bOpen);
                    sqlStatement.addInt("DayOfWeek", oDay.iDayOfWeek);
                    // Open days store the time formatted with the culture's short-time "t" pattern
                    // (for example "8:00 AM" under en-US) as a quoted literal; closed days store
                    // NULL whatever their DateTime holds.
                    sqlStatement.addPreparedString("OpeningTime", oDay.bOpen ? "'" + oDay.dtOpenTime.ToString("t") + "'" : "NULL");
                    sqlStatement.addPreparedString("ClosingTime", oDay.bOpen ? "'" + oDay.dtCloseTime.ToString("t") + "'" : "NULL");
                    sqlStatement.addString("[Description]", oDay.strDescription);

                    Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stInsert, false);
                }

                Connection.CommitTrans("CoShRegularDays_Save", ref bTrans);
            }
            finally
            {
                if (bTrans)
                {
                    Connection.RollbackTrans("CoShRegularDays_Save", bTrans);
                }
            }
        }
    }
}
