/*
 * Holds one group type entry. The GroupType setter accepts only "T" or "U" and throws
 * ApplicationException for anything else, while the backing field starts empty.
 */
using System;
using System.Runtime.InteropServices;

using DG.Utils;

namespace DG.EA.BL
{
  [ProgId("CoGroupType_NET.CoGroupType")]
  public class CoGroupType :	ICoCollectable
	{
    public string GroupID       { get; set; } = string.Empty;
    public string GroupType
      {
      get
        {
        return _strGroupType;
        }
      set
        {
        if(value != "T" && value != "U")
          throw ( new System.ApplicationException("Invalid group type: '" + value + "'"));
        _strGroupType = value;
        }
      }

    public string GroupTypeDescription  
      {
      get 
        {
        // Only "T" has a description; "U" and the initial empty value both give an empty string.
        if(_strGroupType == "T")
          return "Template";
        else
          return "";
        }
      }
    private string _strGroupType = string.Empty;
	}
}
