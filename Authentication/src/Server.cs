/*
 * Hosts the authentication service over WCF. CreateServer wraps the logic service in an
 * AuthenticationService and builds the host through the base class with the shared logger. It then
 * adds the fault behavior to the host description before Controller starts the server.
 */
using System.ServiceModel.Description;
using Authentication.Behavior;
using Authentication.Utils;
using ProjectBase.WCF;
using ProjectBase.WCF.Behavior;
using UserManagement.Logic;

namespace Authentication
{
    internal class Server : ServerBase<AuthenticationService>
    {
        private Server(AuthenticationService service)
            : base(LoggerHelper.Logger, service)
        {
        }

        public static Server CreateServer(LogicService service)
        {
            AuthenticationService authenticationService = new AuthenticationService(service);
            Server server = new Server(authenticationService);
            server.Host.Description.Behaviors.Add(new AuthenticationFaultBehavior());
            return server;
        }
    }
}
