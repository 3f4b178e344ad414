namespace RefineryTimer.Data
{
	/// <summary>
	/// Price of one material in aUEC per SCU.
	/// </summary>
	public class PriceInfo
	{
		public double AveragePrice { get; set; }
	}
}
