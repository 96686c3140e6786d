// Stand-in for the outside ProjectBase framework's failover monitor, for a single node: the node
// is active from Start until Dispose.
using System;
using System.Threading;

namespace ProjectBase.Status
{
    public class SingleNodeStatusMonitor : IStatusMonitor
    {
        private CancellationTokenSource _cancellation;
        private Thread _worker;
        private Action<CancellationToken> _disable;

        public void Start(Action<CancellationToken> enable, Action<CancellationToken> disable)
        {
            _cancellation = new CancellationTokenSource();
            _disable = disable;
            var token = _cancellation.Token;
            _worker = new Thread(() => enable(token)) { IsBackground = true, Name = "StatusMonitor" };
            _worker.Start();
        }

        public void Dispose()
        {
            if (_cancellation == null)
            {
                return;
            }

            _cancellation.Cancel();
            _disable(_cancellation.Token);
            _worker.Join();
            _cancellation.Dispose();
            _cancellation = null;
        }
    }
}
