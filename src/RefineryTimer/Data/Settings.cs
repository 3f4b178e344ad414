using System.Collections.Generic;

namespace RefineryTimer.Data
{
	/// <summary>
	/// The add-on's settings as read from the host; each one is stored under "RefineryTimer_" and
	/// its name.
	/// </summary>
	public class Settings
	{
		public int NotificationMonitor { get; set; }
		public string NotificationPosition { get; set; }
		public int PreNotificationMinutes { get; set; }
		public int NotificationDurationSeconds { get; set; }
		public bool PricesAreFromApi { get; set; }
		public string CitizenHaulerCachePath { get; set; }
		public Dictionary<string, PriceInfo> MaterialPrices { get; set; } = new Dictionary<string, PriceInfo>();
	}
}
