/*
 * Gives detail status ID 1 a name; ACTIVE is its only member.
 */
namespace DG.EA.BL
{
    /// <summary>
    /// SODetailStatuses.DetailStatusID.
    /// </summary>
    public enum CoSOOrderDetailStatus
    {
        ACTIVE = 1
    }
}
