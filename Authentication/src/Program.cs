/*
 * Runs the authentication service either as a Windows service or, given the /console argument, in
 * the foreground until Enter is pressed.
 */
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace Authentication
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Relative configuration file names such as CastleConfig.xml then resolve against the
            // executable's folder, even when the service control manager starts the process
            // elsewhere.
            Directory.SetCurrentDirectory(System.AppDomain.CurrentDomain.BaseDirectory);
            if (args.Length > 0 && args.Contains("/console"))
            {
                Controller controller = new Controller();
                controller.Start();
                System.Console.WriteLine();
                System.Console.WriteLine("Press <ENTER> to terminate");
                System.Console.ReadLine();
                controller.Stop();
            }
            else
            {
                ServiceBase.Run(new Service());
            }
        }
    }
}
