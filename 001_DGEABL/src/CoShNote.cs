using System;

using DG.DB;
using DG.DB.Utils;

using Newtonsoft.Json;

namespace DG.EA.BL
{
    /// <summary>
    /// Class CoShNote - Represents a Note on a Work Order.
    /// </summary>
    public class CoShNote
    {
        /// <summary>
        /// Value of the Note
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// ID of the Note in the database.
        /// </summary>
        public int NoteID { get; set; }
        /// <summary>
        /// Note Type - Actually an int Type Enum.
        /// </summary>
        public int NType { get; set; }
        /// <summary>
        /// True if the Note is a remark otherwise False.
        /// </summary>
        public bool isRemark { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public CoShNote()
        {

        }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="sNote">Text of the Note</param>
        /// <param name="iNoteID">The ID of the note in the database.</param>
        /// <param name="ntType">The Type of Note. Most important to App but not the DB.</param>
        /// <param name="isRem">weather or not the note is a remark.</param>
        public CoShNote(string sNote, int iNoteID, int ntType, bool isRem)
        {
            Note = sNote;
            NoteID = iNoteID;
            NType = ntType;
            isRemark = isRem;
        }

        /// <summary>
        /// Int Enum representing The Type of Note
        /// </summary>
        public enum NoteType
        {
            /// <summary>
            /// Post PM Note
            /// </summary>
            PPN = 1,
            /// <summary>
            /// Event Note
            /// </summary>
            EVENT = 2,
            /// <summary>
            /// Delay to Close Indicator.
            /// </summary>
            DTC = 3,
            /// <summary>
            /// Void Note
            /// </summary>
            VOID = 4
        }

    }
}
