/*
 * Holds one location record (ID, number, name, attention, street, city, county, state, zip,
 * country, phone, custom pricing flags and a save flag) and builds formatted text from it through
 * CoUtilities. There is no constructor, so field initializers give empty strings and false flags
 * until Clear is called. The formatted properties follow the same pattern as the address type: add
 * the attention line when it has non-blank text, then hand the parts to CoUtilities.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	[ProgId("CoLocation_NET.CoLocation")]
	public class CoLocation
	{
		#region   Functions

		#region Friend Functions


		#endregion
		#region Public Functions

        /// <summary>
        /// Clears this location.
        /// </summary>
		public void Clear()
		{
			// Number is reset by Clear along with the other fields.
			_ID = 0;
			_Number = "";
			_Name = "";
			_strAttention = "";
			_Street = "";
			_City = "";
			_Zip = "";
			_State = "";
			_County = "";
			_Country = "";
			_Phone = "";
			// Both custom pricing flags are reset together with Save, so a cleared location has no
			// pricing settings.
			_blnEnableCustomPricing = false;
			_blnInheritParentCustomPrices = false;
			_Save = false;
		}
		#endregion

		#endregion

		#region   Initializations
		/// <summary>
		/// ID starts at 0 and is set back to 0 by Clear.
		/// </summary>
		private int _ID;
		private string _Number = string.Empty;
		private string _Name = string.Empty;
		private string _strAttention = string.Empty;
		private string _Street = string.Empty;
		private string _City = string.Empty;
		private string _Zip = string.Empty;
		private string _State = string.Empty;
		private string _County = string.Empty;
		private string _Country = string.Empty;
		private string _Phone = string.Empty;
		private bool _Save;
		private bool _blnEnableCustomPricing = false;
		private bool _blnInheritParentCustomPrices = false;

		#endregion

		#region   Properties

		public int ID
		{
			get
			{
				return _ID;
			}
			set
			{
				_ID = value;
			}
		}
				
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
		
		public string Number
		{
			get
			{
				return _Number;
			}
			set
			{
				_Number = value;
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
		
		public string County
		{
			get
			{
				return _County;
			}
			set
			{
				_County = value;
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
		
		public string Phone
		{
			get
			{
				return _Phone;
			}
			set
			{
				_Phone = value;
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

       		public bool EnableCustomPricing
		{
			get
			{
				return _blnEnableCustomPricing;
			}
			set
			{
				_blnEnableCustomPricing = value;
			}
		}

       		public bool InheritParentCustomPrices
		{
			get
			{
				return _blnInheritParentCustomPrices;
			}
			set
			{
				_blnInheritParentCustomPrices = value;
			}
		}		

		#region Complex Properties


		/// <summary>
		/// County and phone are stored on the location but are not passed to the address formatter.
		/// </summary>
		public string StdAddress
		{
			get
			{

				return CoUtilities.Co_MakeStdAddress(_Street, _City, _State, _Zip, _Country);
			}
		}

		/// <summary>
		/// Adds the phone after one more line break even when it is empty, so an empty phone leaves
		/// a trailing "\r\n".
		/// </summary>
		public string StdNameAddress
		{
			get
			{

				string strText = "";
				string strNameAttn = _Name;

				if (_strAttention.Trim().Length > 0)
				{
					strNameAttn += "\r\nAttn: " + _strAttention;
				}
				strText = CoUtilities.Co_MakeStdNameAddress(strNameAttn, _Street, _City, _State, _Zip, _Country);
				strText = strText + "\r\n" + _Phone;
				return strText;
			}
		}

		/// <summary>
		/// Writes the number in parentheses after the name, e.g. name "North" and number "12" give
		/// "North (12)"; an empty number still gives "North ()". Phone is appended as in
		/// StdNameAddress.
		/// </summary>
		public string StdNameAndNumberAddress
		{
			get
			{
				string strText = "";
				string strNameAttn = _Name + " (" + _Number + ")";

				if (_strAttention.Trim().Length > 0)
				{
					strNameAttn += "\r\nAttn: " + _strAttention;
				}
				strText = CoUtilities.Co_MakeStdNameAddress(strNameAttn, _Street, _City, _State, _Zip, _Country);
				strText = strText + "\r\n" + _Phone;
				return strText;
			}
		}

		/// <summary>
		/// Same as StdAddress, with an "Attn: ..." line first when the attention has non-blank
		/// text; name and phone are left out.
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
		/// The name alone, or the name followed by an "Attn: ..." line when the attention has
		/// non-blank text.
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
	}
}
