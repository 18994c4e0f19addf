/*
 * Holds one budget amount for a Period, GLID and DeptID. The amount starts at zero, and nothing
 * here loads or saves it.
 */
using System;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoGLBudgetDetail_NET.CoGLBudgetDetail")]
    public class CoGLBudgetDetail : ICoCollectable
    {
        public Int32 Period { get; set; }

        public Int32 GLID { get; set; }

        public Int32 DeptID { get; set; }

        public currency Amount { get; set; } = (currency)0;

        public CoGLBudgetDetail()
        {
        }


    }
}
