namespace DG.EA.BL
{
	/// <summary>The display mode in which a contract's tracking properties are created: collect and update.</summary>
	public enum TGEntryType
	{
		TG_ET_MEASURE = DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE
	}
}
