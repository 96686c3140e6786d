/*
 * Represents one logged-in user's session: the user, a random GUID token, and a timer that fires
 * after the configured duration. When the timer fires, the session clears its start time and
 * raises SessionExpired, which SessionManager uses to drop it. Reset restarts the countdown. A
 * lock guards the start time, which the timer thread, Reset and RemainingSessionTime all share.
 */
using System;
using System.Diagnostics;
using System.Timers;
using Authentication.Utils;
using ProjectBase.Tools.Logging;
using UserManagement.Common;

namespace Authentication
{
    internal class Session : IDisposable
    {
        #region Constructor
        public Session(User user, TimeSpan duration)
        {
            _sessionTimeout = duration;
            _lockStart = new object();

            User = user;
            Token = Guid.NewGuid().ToString();
            // The interval is in milliseconds, so a 20-minute duration gives 1,200,000. The
            // handler stops the timer, so it fires once unless Reset restarts it.
            _timer = new Timer(1000D * _sessionTimeout.TotalSeconds);
            _timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            _watch = new Stopwatch();
            _timer.Start();
            _start = DateTime.Now;
            _watch.Start();
            LoggerHelper.Logger.LogInfo("Start session for user : " + user.Username);
        }
        #endregion

        #region Properties

        public event EventHandler SessionExpired;

        #region Public Properties
        public User User { get; private set; }
        public string Token { get; private set; }
        /// <summary>
        /// Returns whole seconds left, truncated. With a 30-second duration and 12.7 seconds since
        /// the last start, it returns 17. After expiry, a null start time, or an elapsed span at or
        /// beyond the duration, yields 0.
        /// </summary>
        public int RemainingSessionTime
        {
            get
            {
                TimeSpan sessionSpan;
                lock (_lockStart)
                {
                    if (_start != null
                        && _sessionTimeout > (sessionSpan = DateTime.Now - _start.Value))
                    {
                        return (int)(_sessionTimeout.TotalSeconds - sessionSpan.TotalSeconds);
                    }
                    return 0;
                }
            }
        }
        #endregion

        #region Private Properties
        private Timer _timer;
        private readonly Stopwatch _watch;
        private DateTime? _start;
        private readonly object _lockStart;
        private readonly TimeSpan _sessionTimeout;
        #endregion
        #endregion

        #region Timer Event handler
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The stopwatch only measures how long the session lasted, for the log line; the event
            // is raised after the lock is released.
            lock (_lockStart)
            {
                _timer.Stop();
                _watch.Stop();
                _start = null;
            }

            LoggerHelper.Logger.LogInfo("Session expired for user : " + User.Username + " after : " + _watch.Elapsed);

            if (SessionExpired != null)
            {
                SessionExpired(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Stopping and starting the timer restarts its full interval, so expiry moves to one whole
        /// duration after this call.
        /// </summary>
        public void Reset()
        {
            lock (_lockStart)
            {
                _watch.Restart();
                _timer.Stop();
                _timer.Start();
                _start = DateTime.Now;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }
        }
        #endregion
    }
}
