using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Authentication.Common;
using ProfileManagement.Common;
using UserManagement.Common;
using UserManagement.DataManagement.DataManagers;
using UserManagement.Logic;
using Xunit;

namespace Authentication.Tests
{
    /// <summary>
    /// The real service on the endpoints of this assembly's App.config, over a new test database,
    /// with a token of the recovery user, who holds "TORBETOR Administrator".
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private const string BaseAddress = "http://localhost:8739/";
        private readonly Server _server;

        public ServiceFixture()
        {
            _server = Server.CreateServer(new LogicService(new DataManager(TestDatabase.Factory())));
            _server.Start();

            Users(null, s => s.CreateRecoveryUser(new[] { "TORBETOR Administrator" }));
        }

        /// <summary>
        /// A new session of the recovery user.
        /// </summary>
        public string AdminToken
        {
            get { return Auth(null, s => s.Authenticate("RecoveryUser", RecoveryPassword(AppDomain.CurrentDomain.BaseDirectory))); }
        }

        /// <summary>
        /// The password of the recovery file that the service in the directory wrote.
        /// </summary>
        public static string RecoveryPassword(string directory)
        {
            var lines = File.ReadAllLines(Path.Combine(directory, "RecoveryUser", "RecoveryUser.txt"));
            return lines[1].Substring("Recovery password : ".Length);
        }

        public T Auth<T>(string token, Func<IAuthenticationService, T> call)
        {
            return Call(BaseAddress + "Authentication", token, call);
        }

        public T Users<T>(string token, Func<IUserManagementService, T> call)
        {
            return Call(BaseAddress + "UserManagement", token, call);
        }

        public void Users(string token, Action<IUserManagementService> call)
        {
            Call<IUserManagementService, object>(BaseAddress + "UserManagement", token, s => { call(s); return null; });
        }

        public T Profiles<T>(string token, Func<IProfileManagementService, T> call)
        {
            return Call(BaseAddress + "ProfileManagement", token, call);
        }

        /// <summary>
        /// Calls the service as a client does, with the token in the "Token" header unless it is
        /// null.
        /// </summary>
        public static T Call<TContract, T>(string address, string token, Func<TContract, T> call)
        {
            var factory = new ChannelFactory<TContract>(new BasicHttpBinding(), address);
            var channel = factory.CreateChannel();
            try
            {
                using (new OperationContextScope((IContextChannel)channel))
                {
                    if (token != null)
                    {
                        OperationContext.Current.OutgoingMessageHeaders.Add(
                            MessageHeader.CreateHeader(AuthenticationOperationContext.TokenHeaderName, ContractNamespace.Value, token));
                    }
                    return call(channel);
                }
            }
            finally
            {
                ((ICommunicationObject)channel).Abort();
                factory.Abort();
            }
        }

        public void Dispose()
        {
            _server.Stop();
            _server.Dispose();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
