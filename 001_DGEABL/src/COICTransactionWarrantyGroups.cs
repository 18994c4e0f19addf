/*
 * Declares a class with a COM ProgId whose only member is an empty constructor.
 */
namespace DG.EA.BL
{
    using System.Runtime.InteropServices;


    [ProgId("CoICTransactionWarrantyGroups_NET.CoICTransactionWarrantyGroups")]
    public class CoICTransactionWarrantyGroups
    {
        public CoICTransactionWarrantyGroups()
        { 
        }
        
    }
}
