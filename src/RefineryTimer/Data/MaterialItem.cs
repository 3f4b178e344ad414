namespace RefineryTimer.Data
{
	/// <summary>
	/// One material of a job; quantities are held in cSCU (100 cSCU make 1 SCU).
	/// </summary>
	public class MaterialItem
	{
		public string Name { get; set; }
		public double QuantityCscu { get; set; }
	}
}
