/*
 * Entry point that hands a ValsaLio.ValsaLio instance to ServiceBase.Run, which runs it as a
 * Windows service.
 */
using System.ServiceProcess;

namespace AutoPO
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new ValsaLio.ValsaLio() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
