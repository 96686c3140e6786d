// Stand-in for the outside ProjectBase framework's service installer with recovery actions.
// Installing needs the Windows service control manager, which Mono lacks; the failure actions are
// kept for the installer to read.
using System.Collections.Generic;
using System.ServiceProcess;

namespace ProjectBase.Install
{
    public enum RecoverAction
    {
        None,
        Restart,
        Reboot,
        RunCommand
    }

    public class FailureAction
    {
        public FailureAction(RecoverAction type, int delay)
        {
            Type = type;
            Delay = delay;
        }

        public RecoverAction Type { get; private set; }

        /// <summary>
        /// Milliseconds to wait before the action.
        /// </summary>
        public int Delay { get; private set; }
    }

    public class ServiceInstallerEx : ServiceInstaller
    {
        public ServiceInstallerEx()
        {
            FailureActions = new List<FailureAction>();
        }

        public List<FailureAction> FailureActions { get; private set; }
    }
}
