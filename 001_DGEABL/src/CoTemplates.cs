/*
 * Keeps an ordered list of templates behind a lazily created collection.
 */
namespace DG.EA.BL
{
    using System.Runtime.InteropServices; 
    using DG.Utils;

    [ProgId("CoTemplates_NET.CoTemplates")]
    public class CoTemplates
    {
        CoCollection<CoTemplate> _m_col;
        /// <summary>
        /// Creates the collection on first access, so Count and the other members work even if it
        /// was never assigned. Setting it to null makes the next access create a fresh, empty
        /// collection.
        /// </summary>
        CoCollection<CoTemplate> _col
        { 
            get
            {
                if(_m_col == null)
                    _m_col = new CoCollection<CoTemplate>();

                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public int Count
        {
            get { return _col.Count; }
        }

        /// <summary>
        /// The byte index limits reachable positions to 0 through 255; Remove has the same limit.
        /// </summary>
        public CoTemplate Item(byte vIndex)
        {
            return _col[vIndex];
        }

        public int Add(CoTemplate detail)
        {
            _col.Add(detail);
            return _col.Count;
        }

        public void Remove(byte vIndex)
        {
            _col.Remove(vIndex);
        }
        
        public void Clear()
        {
            _col.Clear();
        }
    }
}
