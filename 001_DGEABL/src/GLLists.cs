/*
 * Declares an internal class that holds only a name constant and no behavior.
 */
using DG.Environment;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Resources;
using DG.Exceptions;

namespace DG.EA.BL
{
    internal class GLLists
    {
        #region Named Constants

        private const string ME_NAME = "GLLists";

        #endregion
    }
}
