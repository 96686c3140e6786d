// Stand-in for the outside ProjectBase framework's WCF server: hosts one service instance with the
// endpoints of the program's configuration file.
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using ProjectBase.Tools.Logging;

namespace ProjectBase.WCF
{
    public class ServerBase<TService> : IDisposable
    {
        private readonly ILogger _logger;

        protected ServerBase(ILogger logger, TService service)
        {
            _logger = logger;
            Host = new ServiceHost(service);
            Host.Description.Behaviors.Add(new ParameterInspectionBehavior());
        }

        public ServiceHost Host { get; private set; }

        public bool IsStarted
        {
            get { return Host.State == CommunicationState.Opened; }
        }

        public void Start()
        {
            Host.Open();
            foreach (var endpoint in Host.Description.Endpoints)
            {
                _logger.LogInfo("Listening on " + endpoint.Address.Uri);
            }
        }

        public void Stop()
        {
            Host.Close();
        }

        public void Dispose()
        {
            if (Host.State == CommunicationState.Faulted)
            {
                Host.Abort();
            }
            else
            {
                ((IDisposable)Host).Dispose();
            }
        }

        /// <summary>
        /// Mono's dispatcher never calls the parameter inspectors of an operation, so each invoker
        /// is wrapped in one that does.
        /// </summary>
        private class ParameterInspectionBehavior : IServiceBehavior
        {
            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
                {
                    foreach (var endpoint in channelDispatcher.Endpoints)
                    {
                        foreach (var operation in endpoint.DispatchRuntime.Operations)
                        {
                            operation.Invoker = new InspectingInvoker(operation);
                        }
                    }
                }
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }
        }

        private class InspectingInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _inner;
            private readonly DispatchOperation _operation;

            public InspectingInvoker(DispatchOperation operation)
            {
                _inner = operation.Invoker;
                _operation = operation;
            }

            public bool IsSynchronous
            {
                get { return true; }
            }

            public object[] AllocateInputs()
            {
                return _inner.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                var states = new object[_operation.ParameterInspectors.Count];
                for (var i = 0; i < states.Length; i++)
                {
                    try
                    {
                        states[i] = _operation.ParameterInspectors[i].BeforeCall(_operation.Name, inputs);
                    }
                    catch (Exception e)
                    {
                        // Mono turns the inner exception of a TargetInvocationException into the
                        // fault it sends, as for an exception of the operation itself.
                        throw new TargetInvocationException(e);
                    }
                }

                var result = _inner.Invoke(instance, inputs, out outputs);

                for (var i = states.Length - 1; i >= 0; i--)
                {
                    _operation.ParameterInspectors[i].AfterCall(_operation.Name, outputs, result, states[i]);
                }
                return result;
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                throw new NotSupportedException();
            }
        }
    }
}
