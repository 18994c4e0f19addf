/*
 * Holds a budget header's fields and a detail collection that starts empty. CreateBudgetDetail
 * only builds a detail; callers add it to Details themselves.
 */
using DG.DB;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoGLBudget_NET.CoGLBudget")]
    public class CoGLBudget
    {
        public bool Active { get; set; }

        public string BudgetNumber { get; set; } = string.Empty;

        public string BudgetName { get; set; } = string.Empty;

        public string Remarks { get; set; } = string.Empty;

        public CoGLBudgetDetails Details { get; set; } = new CoGLBudgetDetails();

        public CoGLBudget()
        {
        }

        public CoGLBudgetDetail CreateBudgetDetail()
        {
            return new CoGLBudgetDetail();
        }
    }
}
