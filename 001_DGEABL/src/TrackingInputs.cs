namespace DG.EA.BL
{
	/// <summary>The tracking group of a contract's tracking properties (ShTrackingConfigLinks.ShTrackingGroupID).</summary>
	public enum TrackingInputs
	{
		TI_CONTRACT = 16
	}
}
