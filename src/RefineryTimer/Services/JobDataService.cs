using System.Collections.Generic;
using Newtonsoft.Json;
using RefineryTimer.Data;
using SCOverlay.API;

namespace RefineryTimer.Services
{
	/// <summary>
	/// Keeps the whole job list as JSON in the host setting "RefineryTimer_Jobs", the add-on's one
	/// store.
	/// </summary>
	public class JobDataService
	{
		private readonly IAddonHost _host;

		public JobDataService(IAddonHost host)
		{
			_host = host;
		}

		/// <summary>
		/// Nothing stored, or a stored null, loads as an empty list.
		/// </summary>
		public List<RefineryJob> LoadJobs()
		{
			string jobsJson = _host.GetSetting("RefineryTimer_Jobs", "[]");
			return JsonConvert.DeserializeObject<List<RefineryJob>>(jobsJson) ?? new List<RefineryJob>();
		}

		public void SaveJobs(List<RefineryJob> jobs)
		{
			_host.SetSetting("RefineryTimer_Jobs", JsonConvert.SerializeObject(jobs));
		}
	}
}
