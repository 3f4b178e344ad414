using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RefineryTimer.Data
{
	/// <summary>
	/// One refinery job; times are in UTC. The two alert marks are saved with the job, so no alert
	/// comes twice, nor again after a restart.
	/// </summary>
	public class RefineryJob
	{
		public string JobName { get; set; }
		public string Location { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public bool NotificationEnabled { get; set; }
		public bool IsArchived { get; set; }
		public List<MaterialItem> Materials { get; set; } = new List<MaterialItem>();
		public bool PreNotificationShown { get; set; }
		public bool FinishedNotificationShown { get; set; }

		/// <summary>
		/// Time until EndTime, never below zero.
		/// </summary>
		[JsonIgnore]
		public TimeSpan TimeRemaining => IsFinished ? TimeSpan.Zero : EndTime - DateTime.UtcNow;

		[JsonIgnore]
		public bool IsFinished => DateTime.UtcNow >= EndTime;
	}
}
