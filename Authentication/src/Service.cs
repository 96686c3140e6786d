/*
 * Windows service shell that forwards start and stop requests to one Controller created with the
 * service instance.
 */
using System.ServiceProcess;

namespace Authentication
{
    internal class Service : ServiceBase
    {
        private Controller controller;

        public Service() : base()
        {
            controller = new Controller();
        }

        protected override void OnStart(string[] args)
        {
            controller.Start();
        }

        protected override void OnStop()
        {
            controller.Stop();
        }
    }
}
