/*
 * Holds one postal address (name, attention line, street, city, state, zip, country) with save,
 * dirty and sync flags, and builds formatted address text through CoUtilities. The constructor
 * runs Clear, so every text field starts empty and Save and Dirty start false. Dispose and the
 * finalizer also only run Clear. Equality and the == and != operators compare the name and address
 * parts by value rather than by reference.
 */
using System;
using System.Runtime.InteropServices;


namespace DG.EA.BL
{
	[ProgId("CoAddress_NET.CoAddress")]
	public class CoAddress
	{
		#region   Functions
            
		#region Friend Functions


		#endregion 


		/// <summary>
		/// Only resets the fields through Clear; no other resource is released here.
		/// </summary>
		public void Dispose()
		{
			Clear();
		}

		#region Public Functions

		/// <summary>
		/// Empties every text field and sets Save and Dirty to false; SyncWithSource and
		/// SyncWithSourceEnabled keep their values.
		/// </summary>
		public void Clear()
		{
			_Name = "";
			_strAttention = "";
			_Street = "";
			_City = "";
			_Zip = "";
			_State = "";
			_Country = "";
			_Save = false;
			_Dirty = false;
		}
		#endregion

		#endregion
		#region   Initializations

		private const string ME_NAME = "CoAddress";

		private string _Name = string.Empty;
		private string _strAttention = string.Empty;
		private string _Street = string.Empty;
		private string _City = string.Empty;
		private string _Zip = string.Empty;
		private string _State = string.Empty;
		private string _Country = string.Empty;
		private bool _bSyncWithSource;						
		private bool _bSyncWithSourceEnabled;
		private bool _Save;
		private bool _Dirty;

		#endregion

		#region   Properties

		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
			}
		}
			
		public string Attention
		{
			get
			{
				return _strAttention;
			}
			set
			{
				_strAttention = value;
			}
		}

		public string Country
		{
			get
			{
				return _Country;
			}
			set
			{
				_Country = value;
			}
		}

		public string State
		{
			get
			{
				return _State;
			}
			set
			{
				_State = value;
			}
		}
		
		public string Zip
		{
			get
			{
				return _Zip;
			}
			set
			{
				_Zip = value;
			}
		}
		
		public string City
		{
			get
			{
				return _City;
			}
			set
			{
				_City = value;
			}
		}
		
		public string Street
		{
			get
			{
				return _Street;
			}
			set
			{
				_Street = value;
			}
		}

		public bool SyncWithSource
		{
			get
			{
				return _bSyncWithSource;
			}
			set
			{
				_bSyncWithSource = value;
			}
		}
			
		public bool SyncWithSourceEnabled
		{
			get
			{
				return _bSyncWithSourceEnabled;
			}
			set
			{
				_bSyncWithSourceEnabled = value;
			}
		}
       
		public bool Save
		{
			get
			{
				return _Save;
			}
			set
			{
				_Save = value;
			}
		}
        
		public bool Dirty
		{
			get
			{
				return _Dirty;
			}
			set
			{
				_Dirty = value;
			}
		}                  
		
		
		#region Complex Properties


		/// <summary>
		/// Address only: the name and attention are left out, and the layout is whatever
		/// CoUtilities.Co_MakeStdAddress produces from street, city, state, zip and country.
		/// </summary>
		public string StdAddress
		{
			get
			{

				return CoUtilities.Co_MakeStdAddress(_Street, _City, _State, _Zip, _Country);
			}
		}

		/// <summary>
		/// Returns this address in a standard format containing the name and the address,
		/// with the attention on the line below the name.
		/// </summary>
		public string StdNameAddress
		{
			get
			{
				string strText = string.Empty;

				string strNameAttn = _Name;

				if (_strAttention.Trim().Length > 0)
				{
					strNameAttn += "\r\nAttn: " + _strAttention;
				}

				strText = CoUtilities.Co_MakeStdNameAddress(strNameAttn, _Street, _City, _State, _Zip, _Country);

				return strText;
			}
		}

		/// <summary>
		/// Puts "Attn: " and the attention text on its own line above the address, but only when
		/// the attention has non-blank text; the name is not included.
		/// </summary>
		public string StdAttnAddress
		{
			get
			{
				string strText = "";

				if (_strAttention.Trim().Length > 0)
				{
					strText = "Attn: " + _strAttention + "\r\n";
				}
				return strText + CoUtilities.Co_MakeStdAddress(_Street, _City, _State, _Zip, _Country);
			}
		}

		/// <summary>
		/// Gives the name alone, or the name with "Attn: ..." on the next line when the attention
		/// has non-blank text, e.g. "Main Office\r\nAttn: Billing".
		/// </summary>
		public string NameAndAttn
		{
			get
			{
				string strA = _Name;

				if (_strAttention.Trim().Length > 0)
				{
					strA += "\r\nAttn: " + _strAttention;
				}
				return strA;
			}
		}

		#endregion

		#endregion

		#region Overrides

		/// <summary>
		/// Attention, Save, Dirty and both sync flags are ignored, so two addresses that differ
		/// only in those still compare equal.
		/// </summary>
		public override bool Equals(Object obj)
		{
			// Check for null values and compare run-time types. 
			if (obj == null || GetType() != obj.GetType()) return false;

			CoAddress add2 = (CoAddress)obj;

			return (Name == add2.Name &&
				Street == add2.Street &&
				City == add2.City &&
				State == add2.State &&
				Zip == add2.Zip &&
				Country == add2.Country);
		}

		/// <summary>
		/// Two null references are equal and a null left side never equals a non-null right side;
		/// otherwise Equals decides, and Equals returns false for a null right side.
		/// </summary>
		public static bool operator ==(CoAddress add1, CoAddress add2)
		{
			// If both are null, return true. 
			if (Object.ReferenceEquals(add1, null))
			{
				if(Object.ReferenceEquals(add2, null))
				{
					return true;
				}
				return false;
			}

			return add1.Equals(add2);
		}

		public static bool operator !=(CoAddress add1, CoAddress add2)
		{
			return !(add1 == add2);
		}

		#endregion Overrides

		#region Constructor/Destructor
		public CoAddress() : base()
		{
            Clear();
        }
                    
		/// <summary>
		/// The finalizer calls Dispose, which only clears the fields.
		/// </summary>
		~CoAddress()
		{
			Dispose();
		}
		#endregion

	}
}
