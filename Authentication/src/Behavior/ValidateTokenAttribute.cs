/*
 * Guards a service operation by its session token. Placed on an operation, the attribute registers
 * itself as a dispatcher parameter inspector. Before each call it reads the caller's token from
 * the current authentication context and validates it through SessionValidator. By default it also
 * restarts that session's expiry countdown. A failed validation is thrown as a fault, so the
 * operation body does not run.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Configuration;
using System.ServiceModel.Web;
using Authentication.Utils;
using Authentication.Common;

namespace Authentication.Behavior
{
    public class ValidateTokenAttribute : Attribute, IOperationBehavior, IParameterInspector
    {
        bool resetSession;
        /// <summary>
        /// Passing false still validates the token but leaves the countdown alone, so such calls do
        /// not keep an idle session alive.
        /// </summary>
        public ValidateTokenAttribute(bool resetSession = true)
        {
            this.resetSession = resetSession;
        }

        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
            
        }

        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
            
        }

        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            // This registration is what makes BeforeCall run on the service side; the client-side,
            // binding and validation hooks stay empty.
            dispatch.ParameterInspectors.Add(this);
        }

        public void Validate(OperationDescription description)
        {
            
        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {

        }

        public object BeforeCall(string operationName, object[] inputs)
        {
            string token = null;
            // With no current authentication context the token stays null, which SessionValidator
            // rejects with an invalid token fault.
            if (AuthenticationOperationContext.Current != null)
            {
                token = AuthenticationOperationContext.Current.Token;
            }

            var session = SessionValidator.GetSessionAndValidate(token);

            if (resetSession)
            {
                session.Reset();
            }
            return null;
        }
    }
}
