using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Value grades the message: -1 is an error, 1 a warning, 0 information.
    /// </summary>
    [ProgId("CoResult_NET.CoResult")]
    public class CoResult : ICoCollectable
    {
        /// <summary>
        /// Integer value of constant
        /// </summary>
        /// <returns>
        /// The integer value of the constant. Used for checks like -1 = error
        /// and 1 = warning and 0 = information
        /// </returns>
        /// <remarks>
        /// Positive values are for notifications that don't require intervention.
        /// Negative values are for notifications that stop the procedure and presumably
        /// require intervention.
        /// </remarks>
        public int Value { get; set; }

        /// <summary>
        /// Formatted message to be displayed to the user
        /// </summary>
        public string Message { get; set; } = string.Empty;
    }

    [ProgId("CoResults_NET.CoResults")]
    public class CoResults
    {
        private CoCollection<CoResult> _m_col;
        private CoCollection<CoResult> _col
        {
            get
            {
                // Created on first use, so Count, indexing and Clear all work on a new object.
                if (_m_col == null)
                    _m_col = new CoCollection<CoResult>();
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        /// <summary>
        /// Returns the number of items in the collection
        /// </summary>
        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        /// <summary>
        /// Returns the Result object with the given index
        /// </summary>
        public CoResult this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        // Adds the result object passed in
        public int AddResult(CoResult r)
        {
            _col.Add(r);
            return _col.Count;
        }

        // Adds the values passed in
        public int AddValues(string str, int v)
        {
            CoResult r = new CoResult();
            r.Message = str;
            r.Value = v;
            _col.Add(r);
            r = null;
            return _col.Count;
        }

        /// <summary>
        /// Removes the indexed item from the collection object
        /// </summary>
        public void Remove(int i)
        {
            _col.Remove(i);
        }

        /// <summary>
        /// Clear out the collection of CoResults
        /// </summary>
        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Copy the collection of CoResults to another collection
        /// oResults
        /// </summary>
        public void CopyTo(CoResults oResults)
        {
            // The target is cleared first, so passing this same object empties it. Each entry is
            // copied into a new CoResult, so later changes to one collection do not reach the
            // other.
            oResults.Clear();

            for (int i = 0; i < _col.Count; i++)
            {
                oResults.AddValues(System.Convert.ToString(_col[i].Message), System.Convert.ToInt32(_col[i].Value));
            }
        }

        /// <summary>
        /// True if there was a critcal error
        /// </summary>
        public bool ContainsError()
        {
            bool functionReturnValue = false;

            for (int i = 0; i < _col.Count; i++)
            {
                // Only a Value of exactly -1 counts. Other negative values are not reported as
                // errors.
                if ((System.Convert.ToDouble(_col[i].Value) == -1d))
                {
                    return true;
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// True if there was a warning
        /// </summary>
        public bool ContainsWarning()
        {
            bool functionReturnValue = false;

            for (int i = 0; i < _col.Count; i++)
            {
                // Only a Value of exactly 1 counts as a warning.
                if ((System.Convert.ToDouble(_col[i].Value) == 1d))
                {
                    return true;
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Clears the collection
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Calls standard Dispose behavior
        /// </summary>
        /// <remarks>
        /// Clear is the standard behavior for collections since leaving them
        /// around prevents them from being cleared from memory.
        /// </remarks>
        ~CoResults()
        {
            Dispose();
        }
    }

}
