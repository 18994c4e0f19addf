using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils.Obsolete.Conversion;

namespace DG.EA.BL
{
    /// <summary>
    /// One CoQueues row. The setters only change this in-memory copy; nothing in this class writes
    /// them back to the database.
    /// </summary>
    [ProgId("CoQueue_NET.CoQueue")]
    public class CoQueue
    {
        /// <summary>
        /// The constant used for error handlers
        /// </summary>
        private const string ME_NAME = "CoQueue";

        /// <summary>
        /// Column: ID of the queue
        /// </summary>
        private int _lngID;
        /// <summary>
        /// Column: TextID of the queue
        /// </summary>
        private string _strTextID = string.Empty;
        /// <summary>
        /// Column: Description of the queue
        /// </summary>
        private string _strDescription = string.Empty;
        /// <summary>
        /// Column: Object of the queue
        /// </summary>
        private string _strObject = string.Empty;
        /// <summary>
        /// Column: NextQueueID the ID of the queue that the queue will sent an object too
        /// </summary>
        private int _lngNextQueueID;
        /// <summary>
        /// Colum: Remarks - Remarks for the queue
        /// </summary>
        private string _strRemarks = string.Empty;
        /// <summary>
        /// PreviousQueueID -  The loaded queue ID
        /// </summary>
        private int _lngPreviousQueueID;
        /// <summary>
        /// PreviousQueueID - is valid
        /// </summary>
        private bool _blnPreviousIsValid;

        /// <summary>
        /// Column: Notify - who to notify if the item gets queued!
        /// </summary>
        private string _strNotify = string.Empty;

        /// <summary>
        /// Loads internal variables from the supplied recordset
        /// </summary>
        public void Load(Results rs)
        {
            // Test for a blank row
            if (rs == null)
            {
                // A null recordset resets the row fields, but the cached PreviousQueueID and its
                // valid flag are left as they were.
                _lngID = 0;
                _strTextID = "";
                _strDescription = "";
                _strObject = "";
                _lngNextQueueID = 0;
                _strRemarks = "";
                _strNotify = "";
                return;
            }

            // Copy the recordset to this objects variables
            _lngID = rs.FieldValueInt("ID");
            _strTextID = ConvertNull.Zns(rs.FieldValueString("TextID"));
            _strDescription = ConvertNull.Zns(rs.FieldValueString("Description"));
            _strObject = ConvertNull.Zns(rs.FieldValueString("Object"));
            _lngNextQueueID = rs.NZFieldValueInt("NextQueueID");
            _strRemarks = ConvertNull.Zns(rs.FieldValueString("Remarks"));
            _strNotify = ConvertNull.Zns(rs.FieldValueString("Notify"));
        }

        /// <summary>
        /// Returns the queue detail (object) with the specified ID
        /// </summary>
        /// <param name="lID">
        /// Queue detail (object) ID
        /// </param>
        public int this[int lID]
        {
            get
            {
                int functionReturnValue = 0;
                Results rsQueueObjects = null;
                string strSQL = string.Empty;

                // Returns the ObjectID when the object is in this queue, otherwise 0. An object
                // whose ID is 0 therefore looks the same as one that is absent. The queue must be
                // loaded first, or the lookup runs against QueueID 0.
                strSQL = "SELECT ObjectID FROM CoQueueDetails WHERE QueueID = " + _lngID + " AND ObjectID = " + lID;

                if (Connection.GetResults(strSQL, out rsQueueObjects))
                {
                    functionReturnValue = rsQueueObjects.FieldValueInt("ObjectID");
                }

                Connection.CloseResults(rsQueueObjects);
                return functionReturnValue;
            }
        }

        /// <summary>
        /// Queue ID
        /// </summary>
        public int ID
        {
            get
            {
                return _lngID;
            }
        }

        /// <summary>
        /// Queue TextID
        /// </summary>
        public string TextID
        {
            get
            {
                return _strTextID;
            }
            set
            {
                _strTextID = value;
            }
        }

        /// <summary>
        /// Queue description
        /// </summary>
        public string Description
        {
            get
            {
                return _strDescription;
            }
            set
            {
                _strDescription = value;
            }
        }

        /// <summary>
        /// Queue object
        /// </summary>
        public string Object
        {
            get
            {
                return _strObject;
            }
            set
            {
                _strObject = value;
            }
        }

        // Read-only returns the ID of the previous queue
        public int PreviousQueueID
        {
            get
            {
                string strSQL = string.Empty;
                Results rs = null;

                // Is the stored previous queue ID valid?
                if (!_blnPreviousIsValid)
                {
                    // No, so get it and store it in the variables
                    strSQL = "SELECT ID FROM CoQueues WHERE NextQueueID = " + _lngID;

                    if (Connection.GetResults(strSQL, out rs))
                    {
                        _lngPreviousQueueID = rs.FieldValueInt("ID");
                    }
                    Connection.CloseResults(rs);

                    // Set so we don't need to do it again
                    _blnPreviousIsValid = true;
                }

                return _lngPreviousQueueID;
            }
        }

        // the queue ID of where to send the object to
        public int NextQueueID
        {
            get
            {
                return _lngNextQueueID;
            }
            set
            {
                _lngNextQueueID = value;
            }
        }

        // remarks
        public string Remarks
        {
            get
            {
                return _strRemarks;
            }
            set
            {
                _strRemarks = value;
            }
        }

        // who to notify
        public string Notify
        {
            get
            {
                return _strNotify;
            }
            set
            {
                _strNotify = value;
            }
        }

        /// <summary>
        /// Removes the object from this queue. A missing object throws InformationalException
        /// rather than returning false, so every normal return is true. The existence check runs
        /// before the transaction begins.
        /// </summary>
        public bool Dequeue(int lngObjectID)
        {
            bool functionReturnValue = false;
            const string PROC_NAME = ME_NAME + ".Dequeue";

            bool bTransStarted = false;
            string strSQL = string.Empty;
            bool blnFound = false;
            Results rs = null;

            try
            {

                // Make sure we arent already deleted
                strSQL = "SELECT * FROM CoQueueDetails WHERE QueueID = " + _lngID + " AND ObjectID = " + lngObjectID;
                if (Connection.GetResults(strSQL, out rs))
                {
                    blnFound = true;
                }
                Connection.CloseResults(rs);

                if (blnFound)
                {
                    // Remove the object from the queue list
                    Connection.BeginTrans(PROC_NAME, ref bTransStarted);
                    strSQL = "DELETE FROM CoQueueDetails WHERE QueueID = " + _lngID + " AND ObjectID = " + lngObjectID;
                    Connection.Execute(strSQL);
                    Connection.CommitTrans(PROC_NAME, ref bTransStarted);
                    functionReturnValue = true;
                }
                else
                {
                    throw new InformationalException("Can't remove object from queue because it doesn't exist in the queue");
                }
            }
            finally
            {
                // Only reached with the flag still set when the delete or commit did not finish.
                if (bTransStarted)
                {
                    Connection.RollbackTrans(PROC_NAME, bTransStarted);
                }
            }

            // Procedure has completed successfully so return true
            return functionReturnValue;
        }

    }
    /// <summary>
    /// Plain data for one CoQueueDetails row.
    /// </summary>
    [ProgId("CoQueueDetail_NET.CoQueueDetail")]
    public class CoQueueDetail
    {
        public int QueueID { get; set; }
        public int ObjectID { get; set; }
        public string Remarks { get; set; } = string.Empty;
    }
    [ProgId("CoQueues_NET.CoQueues")]
    public class CoQueues
    {
        private const string ME_NAME = "CoQueues";

        /// <summary>
        /// Creates and returns a CoQueue Object
        /// </summary>
        public CoQueue Create()
        {
            // The new queue is not loaded and not saved; its ID stays 0.
            return new CoQueue();
        }

        /// <summary>
        /// Returns the Queue with the specifed ID
        /// </summary>
        /// <param name="lID">
        /// Queue ID
        /// </param>
        public CoQueue this[int lID]
        {
            get
            {

                CoQueue functionReturnValue = null;
                Results rsQueues = null;
                string strSQL = string.Empty;

                strSQL = "SELECT * FROM CoQueues WHERE ID = " + lID;

                // Null when no queue has this ID, so callers must check the result before using
                // it.
                if (Connection.GetResults(strSQL, out rsQueues))
                {
                    functionReturnValue = new CoQueue();
                    functionReturnValue.Load(rsQueues);
                }

                Connection.CloseResults(rsQueues);
                return functionReturnValue;
            }
        }
    }
}
