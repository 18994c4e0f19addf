/*
 * Loads the hierarchy rows for one record through the Co_GetHierarchyMain stored procedure and
 * keeps them as a list of CoHierarchyInstance objects. Load passes the table and column names, so
 * the same procedure serves different tables. It builds one instance per returned row and appends
 * it. MasterBaseHierarchyID and MyLevel scan whatever rows are loaded, so they return 0 until Load
 * has added matching rows.
 */
using System;
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	[ProgId("CoHierarchy_NET.CoHierarchy")]
	public class CoHierarchy
	{
		private CoCollection<CoHierarchyInstance> _col
    {
      get 
        {
        if (_m_col == null)
          _m_col =new CoCollection<CoHierarchyInstance>();
        return (_m_col);
        }
      set
        {
        _m_col = value;
        }
    }
    private CoCollection<CoHierarchyInstance> _m_col;

		public int Count
    {
      get { return ( _col.Count ); }
    }

		/// <summary>
		/// Returns the HierarchyID of the first row whose Level is 0, or 0 if there is none. With
		/// levels 2, 0 and 1 it returns the second row's ID.
		/// </summary>
		public int MasterBaseHierarchyID
    {
      get 
      {
			int	m_iMasterBaseHierarchyID = 0;
			for (int iCounter = 0; iCounter < _col.Count; iCounter++)
				{
				if (_col[iCounter].Level == 0)
          {
					m_iMasterBaseHierarchyID = _col[iCounter].HierarchyID;
          break;
          }
				}
			return m_iMasterBaseHierarchyID;
      }
    }

		/// <summary>
		/// Returns the Level of the first row flagged IsMe, or 0 if no row is flagged. That 0
		/// cannot be told apart from a real level 0.
		/// </summary>
		public int MyLevel
		{
      get 
        {
        int m_iMyLevel = 0;
        for (int iCounter = 0; iCounter < _col.Count; iCounter++)
          {
          if (_col[iCounter].IsMe)
            {
            m_iMyLevel = _col[iCounter].Level;
            break;
            }
          }
        return m_iMyLevel;
        }
		}

		public CoHierarchyInstance this[int i]
		{
			get { 
                return (_col[i]); 
            }
		}

		public int Add (CoHierarchyInstance Detail )
			{
			_col.Add ( Detail );
			return ( _col.Count );
			}

		public void Remove ( int i )
			{
			_col.Remove ( i );
			}

		public void Clear()
			{
			_col.Clear();
			}

		/// <summary>
		/// Existing rows are not cleared, so two calls keep both sets of rows; call Clear first to
		/// replace them.
		/// </summary>
		public void Load(int lHierarchyID,
						int lBaseHierarchyID,
						string strTableName,
						string strIDColumnName,
						string strBaseIDColumnName,
						string strCodeColumnName,
						string strCodeDescColumnName)
			{
			CoHierarchyInstance m_Hierarchy = null;
			Results					m_rsRS = null;
            Command                 m_cmd = new Command();

            // The 7 passed with the procedure name matches the seven parameters added below. Each
            // name argument is added with a size of 64.
            m_cmd.SetProcedure("Co_GetHierarchyMain", 7);
            m_cmd.AddID("@vi_HierarchyID",          lHierarchyID);
            m_cmd.AddID("@vi_BaseHierarchyID",      lBaseHierarchyID);
            m_cmd.AddString("@vs_TableName",        strTableName, 64);
            m_cmd.AddString("@vs_IDColumnName",     strIDColumnName, 64);
            m_cmd.AddString("@vs_BaseIDColumnName", strBaseIDColumnName, 64); 
            m_cmd.AddString("@vs_CodeColumnName",   strCodeColumnName, 64);
            m_cmd.AddString("@vs_CodeDescColumnName", strCodeDescColumnName, 64);
            if (Connection.ExecuteCommandWithRs(m_cmd, out m_rsRS)) 
                {
                    while (m_rsRS.HasMoreRecords() == true) 
                    {
						m_Hierarchy = new CoHierarchyInstance();
						m_Hierarchy.Load(m_rsRS);
						Add(m_Hierarchy);
						m_Hierarchy = null;
						m_rsRS.MoveNext();
				        }
			        }

			Connection.CloseResults(m_rsRS);
			}
	}
}
