using System.ServiceProcess;

namespace ValsaLio
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new ValsaLio() 
			};
            // Blocks until the service stops; works only when started by the Service Control
            // Manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
