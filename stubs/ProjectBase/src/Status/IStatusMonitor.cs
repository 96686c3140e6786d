// Stand-in for the outside ProjectBase framework's failover status monitor contract.
using System;
using System.Threading;

namespace ProjectBase.Status
{
    public interface IStatusMonitor : IDisposable
    {
        /// <summary>
        /// Calls enable when this node becomes active, with a token that is cancelled when it stops
        /// being active, and then calls disable.
        /// </summary>
        void Start(Action<CancellationToken> enable, Action<CancellationToken> disable);
    }
}
