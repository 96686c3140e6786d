/*
 * Drives the service's lifecycle under a failover status monitor. Start builds a container from
 * the failover configuration and hands the monitor two callbacks. Enable builds the main container
 * for the configured authentication mode, resolves the logic service, and creates and starts the
 * WCF server. Disable stops and releases that server and container. Stop disposes the monitor and
 * the failover container, then calls Disable. Enable and Disable share the _server and _container
 * fields.
 */
using System;
using System.Configuration;
using System.ServiceProcess;
using System.Timers;
using Authentication.Behavior;
using Authentication.Common;
using Authentication.Utils;
using Castle.Core.Resource;
using Castle.MicroKernel;
using Castle.Windsor;
using Castle.Windsor.Configuration.Interpreters;
using ProjectBase.Status;
using ProjectBase.Tools.Logging;
using ProjectBase.WCF;
using ProjectBase.WCF.Behavior;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Logic;

namespace Authentication
{
    internal class Controller
    {
        private const string AuthenticationModeSettingName = "AuthenticationMode";
        private Server _server;
        private WindsorContainer _container;
        private WindsorContainer _failoverContainer;

        /// <summary>
        /// Read once in the constructor, so a change to the setting needs a restart, and an
        /// unparsable value makes construction throw.
        /// </summary>
        private readonly EAuthenticationMode _authenticationMode;
        private LogicService _service;
        private IStatusMonitor _statusMonitor;

        public Controller()
        {
            _authenticationMode = GetAuthenticationMode();
        }

        public void Start()
        {
            LoggerHelper.Logger.LogInfo("------------------------------------");
            LoggerHelper.Logger.LogInfo("Starting...");

            _failoverContainer = new WindsorContainer(
                new XmlInterpreter("CastleFailoverConfig.xml"));
            _statusMonitor = _failoverContainer.Resolve<IStatusMonitor>();
            // The monitor receives Enable, which takes a cancellation token, and a disable
            // callback that ignores its argument and runs Disable.
            _statusMonitor.Start(Enable, c => Disable());
        }

        private void Enable(System.Threading.CancellationToken cancellationToken)
        {
            // Repeats the whole setup, one second apart, while it fails with a data-layer error,
            // until it succeeds or the token is cancelled.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    switch (_authenticationMode)
                    {
                        case EAuthenticationMode.Normal:
                            _container = new WindsorContainer(
                                new XmlInterpreter("CastleConfig.xml"));
                            _service = _container.Resolve<LogicService>();
                            break;
                        case EAuthenticationMode.ActiveDirectory:
                            _container = new WindsorContainer(
                                new XmlInterpreter("ADCastleConfig.xml"));

                           // Active directory mode binds to the domain of the local machine, read
                           // from its network configuration. The resulting context is supplied
                           // under the argument name context to resolve the data manager. That
                           // data manager is then supplied as dataManager when resolving the logic
                           // service.
                           var ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
                           var domainName = ipGlobalProperties.DomainName;
                                var principalContext =
                                           new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, domainName);
                            IDataManager dataManager = _container.Resolve<IDataManager>(Arguments.FromProperties(new { context = principalContext }));
                            _service = _container.Resolve<LogicService>(
                                Arguments.FromProperties(new { dataManager = dataManager }));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    if (_service == null)
                    {
                        throw new InvalidOperationException("Could not resolve service.");
                    }

                    _container.Register();

                    // Cancellation is checked between the setup steps, so a request arriving
                    // mid-setup stops before the server is created or started.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    _server = Server.CreateServer(_service);
                    if (_server == null)
                    {
                        throw new InvalidOperationException("Could not create the server.");
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    _server.Start();
                    LoggerHelper.Logger.LogInfo("Started.");
                    break;
                }
                catch (Exception e)
                {
                if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Only an error whose inner exception's inner exception is a data-layer
                    // exception counts as retryable. In that case it is logged, the container is
                    // released, and the loop waits. Any other error is logged and rethrown out of
                    // Enable.
                    if (e.InnerException != null
                        && e.InnerException.InnerException != null
                        && e.InnerException.InnerException is ProjectBase.Data.EntityFramework.DataException)
                    {
                        LoggerHelper.Logger.LogError(e.InnerException.InnerException);
                        // The failed attempt's container is released before the next attempt builds
                        // a new one.
                        _container.Dispose();
                        _container = null;
                    }
                    else
                    {
                        LoggerHelper.Logger.LogError(e);
                        throw;
                    }

                    // Waiting on the token's handle instead of sleeping lets a cancellation end
                    // the one-second pause at once.
                    cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(1));
                }
            }
        }

        private void Disable()
        {
            LoggerHelper.Logger.LogInfo("Disabling the service...");

            // The server is stopped only if it started, since Enable may be cancelled between
            // creating and starting it. Both objects are disposed and set to null, so Disable can
            // run more than once.
            if (_server != null)
            {
                if (_server.IsStarted)
                {
                    _server.Stop();
                }
                _server.Dispose();
                _server = null;
            }

            if (_container != null)
            {
                _container.Dispose();
                _container = null;
            }

            LoggerHelper.Logger.LogInfo("The service is disabled.");
        }

        public void Stop()
        {
            LoggerHelper.Logger.LogInfo("Stopping...");

            // The monitor and the failover container go first; the server and main container are
            // then released through Disable, the same path the monitor's disable callback uses.
            if (_statusMonitor != null)
            {
                _statusMonitor.Dispose();
                _statusMonitor = null;
            }

            if (_failoverContainer != null)
            {
                _failoverContainer.Dispose();
            }

            Disable();

            LoggerHelper.Logger.LogInfo("Stopped.");
        }

        /// <summary>
        /// Parses the setting case-insensitively, so "activedirectory" yields ActiveDirectory. A
        /// missing or empty setting means Normal, and an unknown name makes Enum.Parse throw
        /// ArgumentException.
        /// </summary>
        public static EAuthenticationMode GetAuthenticationMode()
        {
            var enumString = ConfigurationManager.AppSettings[AuthenticationModeSettingName];
            if (!string.IsNullOrEmpty(enumString))
            {
                return (EAuthenticationMode)Enum.Parse(typeof(EAuthenticationMode), enumString, true);
            }
            return EAuthenticationMode.Normal;
        }
    }
}
