/*
 * Passes the authentication logger to the base fault behavior; Server.CreateServer attaches an
 * instance to each service host.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Authentication.Utils;
using ProjectBase.WCF.Behavior;

namespace Authentication.Behavior
{
    internal class AuthenticationFaultBehavior : FaultBehavior
    {
        public AuthenticationFaultBehavior()
            : base(LoggerHelper.Logger)
        {
        }
    }
}
