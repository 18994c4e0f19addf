/*
 * Carries a GL account's id, number and name between lookups and journal lines.
 */
namespace privilix.mivonex.bl.currency
{
	public class GeneralLedgerAccountModel
	{
		public int Id { get; set; }

		public string Number { get; set; }

		public string Name { get; set; }
	}
}
