/*
 * Checks TimerManager's pre-finish and finished alerts against the real clock, collecting every
 * job each event reports during about 3.7 seconds of running. Run starts the manager, sleeps, lets
 * a test read state and change settings midway, sleeps again, then stops. The tests then compare
 * the collected jobs with the flags the manager set on them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RefineryTimer.Data;
using RefineryTimer.Services;
using Xunit;

namespace RefineryTimer.Tests
{
    /// <summary>
    /// TimerManager's once-a-second checks, run on a plain SynchronizationContext.
    /// </summary>
    public class TimerManagerTests
    {
        /// <summary>
        /// The between callback runs after 1.5 s, so a test can observe the first ticks and change
        /// settings before the remaining 2.2 s.
        /// </summary>
        private static (List<RefineryJob> Pre, List<RefineryJob> Finished) Run(List<RefineryJob> jobs, Settings settings, Action<Settings> between = null)
        {
            var pre = new List<RefineryJob>();
            var finished = new List<RefineryJob>();
            using (var manager = new TimerManager(jobs, settings, new SynchronizationContext()))
            {
                // The base SynchronizationContext posts handlers to the thread pool, so handlers
                // may run concurrently and each list is locked.
                manager.JobReadyForNotification += job => { lock (pre) pre.Add(job); };
                manager.JobFinished += job => { lock (finished) finished.Add(job); };
                manager.Start();
                Thread.Sleep(1500);
                between?.Invoke(settings);
                Thread.Sleep(2200);
                manager.Stop();
            }
            return (pre, finished);
        }

        [Fact]
        public void PreAlert_ComesOnceInsideTheWindowForJobsWithNotification()
        {
            var due = new RefineryJob { EndTime = DateTime.UtcNow.AddMinutes(3), NotificationEnabled = true };
            var silent = new RefineryJob { EndTime = DateTime.UtcNow.AddMinutes(3), NotificationEnabled = false };
            var far = new RefineryJob { EndTime = DateTime.UtcNow.AddHours(1), NotificationEnabled = true };
            var settings = new Settings { PreNotificationMinutes = 0 };
            bool alertedWithZeroWindow = true;

            // With a zero window, due (3 minutes out) must not alert in the first 1.5 s; widening
            // to 5 minutes must alert it once. silent has notification off and far is an hour
            // away.
            var (pre, finished) = Run(new List<RefineryJob> { due, silent, far }, settings, s =>
            {
                alertedWithZeroWindow = due.PreNotificationShown;
                s.PreNotificationMinutes = 5;
            });

            Assert.False(alertedWithZeroWindow);
            Assert.Equal(new[] { due }, pre);
            Assert.True(due.PreNotificationShown);
            Assert.Empty(finished);
        }

        [Fact]
        public void FinishedAlert_ComesOnceForEveryUnmarkedActiveJob()
        {
            var quiet = new RefineryJob { EndTime = DateTime.UtcNow.AddMinutes(-1), NotificationEnabled = false };
            var archived = new RefineryJob { EndTime = DateTime.UtcNow.AddMinutes(-1), NotificationEnabled = true, IsArchived = true };
            var marked = new RefineryJob { EndTime = DateTime.UtcNow.AddMinutes(-1), NotificationEnabled = true, FinishedNotificationShown = true };

            // quiet finishes even with notification off, while archived and already-marked jobs
            // are skipped.
            var (pre, finished) = Run(new List<RefineryJob> { quiet, archived, marked }, new Settings { PreNotificationMinutes = 5 });

            Assert.Equal(new[] { quiet }, finished);
            Assert.True(quiet.FinishedNotificationShown);
            Assert.Empty(pre);
        }
    }
}
