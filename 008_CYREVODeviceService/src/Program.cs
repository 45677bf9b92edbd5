using System.ServiceProcess;

namespace CYREVODeviceService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run returns only after the service has stopped.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new DeviceService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
