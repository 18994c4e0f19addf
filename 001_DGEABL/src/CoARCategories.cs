using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using DG.EA;
using DG.DB.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Provides access to accounts receivable categories.
	/// </summary>
	[ProgId("CoARCategories_NET.CoARCategories")]
	public class CoARCategories
	{
        private const string ME_NAME = "CoARCategories";

        /// <summary>
        /// <para>Returns a new category object.</para>
        /// </summary>
        public CoARCategory Create()
		{
			return new CoARCategory();
		}
        /// <summary>
        /// <para>Returns the object for the indexed category.</para>
        /// </summary>
        /// <remarks>
        /// <para>Only users with the ARCategories/read right can load a category.</para>
        /// </remarks>
        public CoARCategory this[int lCategoryID]
		{
			get
			{
                CoARCategory objCategory = null;
                string sSQL = string.Empty;

				// The read right is checked before loading, so a caller without it gets an
				// exception, not an empty category.
				DG.DB.Utils.Core.CheckRights("ARCategories",DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_read);

				objCategory = new CoARCategory();
				objCategory.Load(lCategoryID);
						
				return objCategory;
			}
		}
        /// <summary>
        /// <para>Deletes the category from the database.</para>
        /// </summary>
        /// <param name="lCategoryID"></param>
        /// <remarks>
        /// <para>Only users with the ARCategories/delete right can delete a category from the database.</para>
        /// </remarks>
        public void Delete(int lCategoryID)
		{
			bool inTrans = false;
			string sSQL = string.Empty;

			try
			{
                // The rights check sits inside the try, so a failure there runs the finally block
                // while nothing is in a transaction and no rollback happens.
                DG.DB.Utils.Core.CheckRights("ARCategories", DG.DB.Utils.Core.CO_RIGHTS_ENUM.co_delete);

                Connection.BeginTrans("CoARCategories.Delete", ref inTrans);

                sSQL = "DELETE FROM ARCategories WHERE CategoryID = " + lCategoryID.ToString() + "; ";

				Connection.Execute(sSQL);

                Connection.CommitTrans("CoARCategories.Delete", ref inTrans);            
            }
			finally
			{
				// inTrans is still true only if the delete or the commit failed, so the rollback
				// runs only on error.
				if (inTrans)
				{
                    Connection.RollbackTrans("CoARCategories.Delete", inTrans);           
            	}
			}
		}
	}    
}
