/*
 * Keeps every live session in one process-wide instance. CreateSession starts a session with the
 * configured duration and subscribes to its expiry, so the session is disposed and dropped when
 * its timer fires. The other methods find sessions by token, or case-insensitively by username.
 * They remove those sessions or update their user's roles and groups. Lookups work on a snapshot
 * of the collection taken under its lock.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using ProjectBase.Tools.Logging;
using UserManagement.Common;
using Authentication.Common;
using System.Collections.Generic;
using Authentication.Utils;
using System.Timers;

namespace Authentication
{
    /// <summary>
    /// Singleton class to manage the session.
    /// </summary>
    internal class SessionManager
    {
        private const string SessionDurationSettingName = "SessionDuration";
        /// <summary>
        /// Durations below this are rejected in the constructor, which logs a fatal message and
        /// throws.
        /// </summary>
        private static readonly TimeSpan MinimumSessionDuration
            = TimeSpan.FromSeconds(30);

        private readonly TimeSpan _sessionDuration;

        #region Constructor
        public SessionManager()
        {
            _sessionDuration = GetSessionDuration();

            if (_sessionDuration < MinimumSessionDuration)
            {
                string message = string.Format(
                    CultureInfo.InvariantCulture,
                    "The session duration must be at least {0}. Check the value in the configuration file.",
                    MinimumSessionDuration);
                LoggerHelper.Logger.LogFatal(message);
                throw new ArgumentException(message);
            }

            sessions = new System.Collections.Generic.SynchronizedCollection<Session>();
        }
        #endregion

        #region private properties

        private System.Collections.Generic.SynchronizedCollection<Session> sessions;

        #endregion

        #region public static Singleton properties
        /// <summary>
        /// Lazy defers reading the configuration until Instance is first used. In its default
        /// thread-safety mode a constructor exception is cached, so every later Instance access
        /// rethrows it.
        /// </summary>
        private static Lazy<SessionManager> instance = new Lazy<SessionManager>(() => { return new SessionManager(); });

        /// <summary>
        /// Get the current session manager instance
        /// </summary>
        public static SessionManager Instance
        {
            get { return instance.Value; }
        }

        #endregion

        #region Methods

        public Session CreateSession(User user)
        {
            var session = new Session(user, _sessionDuration);
            // The handler runs on the session's timer thread and removes the session there.
            session.SessionExpired += new EventHandler(session_SessionExpired);
            sessions.Add(session);
            return session;
        }

        /// <summary>
        /// Disposing stops the session's timer before the session leaves the collection.
        /// </summary>
        private void RemoveSession(Session session)
        {
            session.Dispose();
            sessions.Remove(session);
        }

        /// <summary>
        /// An unknown token makes GetSession throw SessionExpiredException here rather than doing
        /// nothing.
        /// </summary>
        public void RemoveSession(string token)
        {
            RemoveSession(GetSession(token));
        }

        void session_SessionExpired(object sender, EventArgs e)
        {
            RemoveSession(sender as Session);
        }

        /// <summary>
        /// Any exception, including the one for an unknown token, is swallowed and reported as
        /// false.
        /// </summary>
        public bool IsSessionActive(string token)
        {
            try
            {
                if (GetActiveUser(token) != null)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        public void InvalidateSessionsOfUser(string username)
        {
            // Passing the empty string removes all of the user's sessions, because no token, being
            // a GUID string, is empty.
            InvalidateSessionsOfUserExceptToken(string.Empty, username);
        }

        public void InvalidateSessionsOfUserExceptToken(string token, string username)
        {
            foreach (var session in GetSessions(username))
            {
                // Every session of the user is removed except the one whose token equals the given
                // token.
                if (session.Token != token)
                {
                    RemoveSession(session);
                }
            }
        }

        public void ChangeRolesForUser(string username, string[] roles)
        {
            foreach (var session in GetSessions(username))
            {
                // The new roles are written into each session's User object, so those sessions see
                // them without a new login.
                session.User.Roles = roles;
            }
        }

        public void ChangeGroupsForUser(string username, string[] groups)
        {
            foreach (var session in GetSessions(username))
            {
                session.User.Groups = groups;
            }
        }

        private List<Session> GetSessions(string username)
        { 
            return GetSessions().Where(u => u.User.Username.Equals(username, StringComparison.InvariantCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// Copying under SyncRoot gives callers a list they can iterate while other threads add or
        /// remove sessions. Changes made after the copy are not seen.
        /// </summary>
        private List<Session> GetSessions()
        {
            List<Session> copy;
            lock (sessions.SyncRoot)
            {
                copy = sessions.ToList();
            }
            return copy;
        }

        /// <summary>
        /// Returns the first session with this exact token. If there is none, it throws
        /// SessionExpiredException, whether the token expired or was never issued.
        /// </summary>
        public Session GetSession(string token)
        {
            var session = GetSessions().FirstOrDefault(s => s.Token == token);
            
            if (session == null)
            {
                throw new SessionExpiredException();
            }
            
            return session;
        }

        public User GetActiveUser(string token)
        {
            return GetSession(token).User;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads the setting with invariant TimeSpan parsing, so "00:20:00" is twenty minutes while
        /// a bare "30" parses as thirty days. A missing or malformed value is logged and throws
        /// ArgumentException.
        /// </summary>
        public static TimeSpan GetSessionDuration()
        {
            var sessionDurationString = ConfigurationManager.AppSettings[SessionDurationSettingName];
            TimeSpan sessionDuration;
            if (!TimeSpan.TryParse(
                sessionDurationString,
                CultureInfo.InvariantCulture,
                out sessionDuration))
            {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Could not parse the setting '{0}' from the configuration file. Should be a valid Timespan in invairant culture.",
                    SessionDurationSettingName);
                LoggerHelper.Logger.LogError(message);
                throw new ArgumentException(message);
            }

            return sessionDuration;
        }
        #endregion
    }
}
