/*
 * Implements one node of the CoShTGLinkList doubly linked list. Each node carries an ID, a Name
 * and a Tag, which the list sorts and searches by, plus an optional nested list in Child. The
 * previous and next links are stored with the concrete node type, so these nodes link only to
 * other nodes of this class.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoShTGLLIExtend_NET.CoShTGLLIExtend")]
    public class CoShTGLLIExtend : CoShTGLinkListInterface
    {
        private string _sName = string.Empty;
        /// <summary>
        /// Starts empty; the list compares it only when sorting by Tag.
        /// </summary>
        private string _strTag = string.Empty;
        private CoShTGLLIExtend _oNextNode;
        private CoShTGLLIExtend _oPreviousNode;
        private int _lID;
        private CoShTGLinkList _oChild;

        public string Tag
        {
            get
            {
                return _strTag;
            }
            set
            {
                _strTag = value;
            }
        }

        public CoShTGLinkList Child
        {
            get { return _oChild; }
            set { _oChild = value; }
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

        public string Name
        {
            get
            {
                return _sName;
            }
            set
            {
                _sName = value;
            }
        }

        public CoShTGLinkListInterface NextNode
        {
            get
            {
                return _oNextNode;
            }
            set
            {
                // The cast throws InvalidCastException if another implementation of the interface
                // is assigned; null passes through and ends the chain.
                _oNextNode = (CoShTGLLIExtend)value;
            }
        }

        public CoShTGLinkListInterface PreviousNode
        {
            get
            {
                return _oPreviousNode;
            }
            set
            {
                // Same cast rule as NextNode.
                _oPreviousNode = (CoShTGLLIExtend)value;
            }
        }
    }
}
