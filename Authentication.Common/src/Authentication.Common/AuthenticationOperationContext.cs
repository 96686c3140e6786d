using System.ServiceModel;

namespace Authentication.Common
{
    /// <summary>
    /// The session token of the current WCF call, read from its incoming SOAP header "Token".
    /// </summary>
    public class AuthenticationOperationContext
    {
        public const string TokenHeaderName = "Token";

        private AuthenticationOperationContext(string token)
        {
            Token = token;
        }

        /// <summary>
        /// Null outside a WCF call.
        /// </summary>
        public static AuthenticationOperationContext Current
        {
            get
            {
                var operationContext = OperationContext.Current;
                if (operationContext == null)
                {
                    return null;
                }

                var headers = operationContext.IncomingMessageHeaders;
                var index = headers.FindHeader(TokenHeaderName, ContractNamespace.Value);
                return new AuthenticationOperationContext(index < 0 ? null : headers.GetHeader<string>(index));
            }
        }

        public string Token { get; private set; }
    }
}
