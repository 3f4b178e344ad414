using System;
using System.Collections.Generic;
using System.Threading;
using RefineryTimer.Data;

namespace RefineryTimer.Services
{
	/// <summary>
	/// Checks the shared job list once a second on the given SynchronizationContext and raises the
	/// alert events there. The alert marks are set on the job before each event, so the handlers
	/// save them.
	/// </summary>
	public class TimerManager : IDisposable
	{
		private readonly List<RefineryJob> _jobs;
		private readonly Settings _settings;
		private readonly SynchronizationContext _syncContext;
		private readonly Timer _timer;
		private bool _running;

		public event Action<RefineryJob> JobReadyForNotification;
		public event Action<RefineryJob> JobFinished;

		public TimerManager(List<RefineryJob> jobs, Settings settings, SynchronizationContext syncContext)
		{
			_jobs = jobs;
			_settings = settings;
			_syncContext = syncContext;
			_timer = new Timer(_ => _syncContext.Post(__ => CheckJobs(), null), null, Timeout.Infinite, Timeout.Infinite);
		}

		public void Start()
		{
			_running = true;
			_timer.Change(1000, 1000);
		}

		/// <summary>
		/// A check already posted when Stop is called raises nothing.
		/// </summary>
		public void Stop()
		{
			_running = false;
			_timer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		public void Dispose() => _timer.Dispose();

		/// <summary>
		/// Settings are read at each check, so a value changed in the menu applies at once. Every
		/// finished job is reported, also with its notification off, so the handler saves it.
		/// </summary>
		private void CheckJobs()
		{
			if (!_running) return;
			foreach (var job in _jobs)
			{
				if (job.IsArchived) continue;
				if (job.IsFinished)
				{
					if (job.FinishedNotificationShown) continue;
					job.FinishedNotificationShown = true;
					JobFinished?.Invoke(job);
				}
				else if (job.NotificationEnabled && !job.PreNotificationShown && _settings.PreNotificationMinutes > 0
					&& job.TimeRemaining <= TimeSpan.FromMinutes(_settings.PreNotificationMinutes))
				{
					job.PreNotificationShown = true;
					JobReadyForNotification?.Invoke(job);
				}
			}
		}
	}
}
