using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using ProjectBase.Install;
using ProjectBase.Tools.Logging;

namespace Authentication
{
    /// <summary>
    /// Install configuration class
    /// </summary>
    [RunInstaller(true)]
    public class SelvotixServiceInstaller : Installer
    {
        /// <summary>
        /// Registers the service to run as LocalSystem, start automatically, and restart 60 seconds
        /// after a failure.
        /// </summary>
        public SelvotixServiceInstaller()
        {
            // Instantiate installer for process and services.
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstallerEx serviceInstaller = new ServiceInstallerEx();

            // The services will run under the system account.
            processInstaller.Account = ServiceAccount.LocalSystem;

            // No username and password needs to be provided as we are using LocalSystem account.
            processInstaller.Username = null;
            processInstaller.Password = null;

            serviceInstaller.DisplayName = "TORBETOR Authentication Service";

            // We use automatic startup for the service
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            
            // Set the recover events for the service
            serviceInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 60000));

            // Adding dependency on HTTPFilter service for the Authentication service
            string httpFilterServiceName = "HTTPFilter";
            // The HTTPFilter dependency is added only when that service exists at install time.
            // Otherwise the install would fail on a missing dependency.
            ServiceController[] services = ServiceController.GetServices();
            var httpFilterService = services.FirstOrDefault(s => s.ServiceName == httpFilterServiceName);
            if(httpFilterService != null)
            {
                serviceInstaller.ServicesDependedOn = new string[] { httpFilterServiceName };
            }

            // The name of the service.
            // For the Authentication Service, The name needs to be specified by hand
            // because we are unable to add the name via the Service.cs class.
            serviceInstaller.ServiceName = "TORBETOR Authentication Service";
            

            // Add the install commands.
            Installers.Add(processInstaller);
            Installers.Add(serviceInstaller);
        }
    }
}
