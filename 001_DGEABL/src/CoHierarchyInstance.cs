/*
 * Holds one row of hierarchy results: the two IDs, the absolute and relative level, the code and
 * description of the node and of its base, and whether the row is the current record. Only the two
 * IDs are settable. Every other value is set only by Load from a Results row, which
 * CoHierarchy.Load calls once per row.
 */
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	[ProgId("CoHierarchyInstance_NET.CoHierarchyInstance")]
	public class CoHierarchyInstance : ICoCollectable
	{
		private	int					_lHierarchyID			= 0;
		private	int					_lBaseHierarchyID		= 0;
		private	int					_lLevel					= 0;
		private	int					_lRelativeLevel			= 0;
		private string				_strHierarchy			= string.Empty;
		private string				_strHierarchyDesc		= string.Empty;
		private string				_strBaseHierarchy		= string.Empty;
		private string				_strBaseHierarchyDesc	= string.Empty;
		private	bool				_bIsMe					= false;

		public int HierarchyID
			{
			get { return ( _lHierarchyID ); }
			set { _lHierarchyID = value; }
			}
		
		public int BaseHierarchyID
			{
			get { return ( _lBaseHierarchyID ); }
			set { _lBaseHierarchyID = value; }
			}
		
		public int Level
			{
			get { return ( _lLevel ); }
			}
		
		public int RelativeLevel
			{
			get { return ( _lRelativeLevel ); }
			}
		
		public string Hierarchy
			{
			get { return ( _strHierarchy ); }
			}
		
		public string HierarchyDesc
			{
			get { return ( _strHierarchyDesc ); }
			}
		
		public string BaseHierarchy
			{
			get { return ( _strBaseHierarchy ); }
			}
		
		public string BaseHierarchyDesc
			{
			get { return ( _strBaseHierarchyDesc ); }
			}
		
		public bool IsMe
			{
			get { return ( _bIsMe ); }
			}

		/// <summary>
		/// Reads the current row only and does not move the cursor; the caller calls MoveNext.
		/// BaseHierarchyID is read with NZFieldValueInt while the other columns use the plain
		/// readers, and Level comes from the HierarchyLevel column.
		/// </summary>
		internal void Load(Results rs)
			{
			_lHierarchyID			= rs.FieldValueInt ( "HierarchyID" );
			_lBaseHierarchyID		= rs.NZFieldValueInt ( "BaseHierarchyID" );
			_lLevel					= rs.FieldValueInt ( "HierarchyLevel" );
			_lRelativeLevel			= rs.FieldValueInt ( "RelativeLevel" );
			_strHierarchy			= rs.FieldValueString ( "Hierarchy" );
			_strHierarchyDesc		= rs.FieldValueString ( "HierarchyDesc" );
			_strBaseHierarchy		= rs.FieldValueString ( "BaseHierarchy" );
			_strBaseHierarchyDesc	= rs.FieldValueString ( "BaseHierarchyDesc" );
			_bIsMe					= rs.FieldValueBool ( "IsMe" );
			}
	}
}
