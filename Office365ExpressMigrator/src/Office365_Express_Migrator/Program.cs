/*
 * Entry point. It starts the main window only when exactly two command-line arguments are given,
 * passing them as the source and target type strings. Before any UI starts, it checks for another
 * running process with the same name and shows an alert instead of starting if one is found. Any
 * exception is logged, and the program then exits.
 */
namespace Office365_Express_Migrator
{
    using Office365ExpressMigrator.View;
    using SysFramework.Tools;
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;

    internal static class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                // With any other argument count, the program ends at once with no message.
                if (args.Length == 2)
                {
                    string sourceType = args[0];
                    string targetType = args[1];
                    // The check runs before log4net is configured, so the duplicate-instance path
                    // writes nothing to the log.
                    if (CheckIfAppRunning())
                    {
                        SysUtil.ShowAlert("PrinoVex Office365 Express Migrator", "Another instance of application is already running. Please close the previous instance and try it again.", Choice.OK, IconType.InformationError);
                    }
                    else
                    {
                        log4net.Config.XmlConfigurator.Configure();
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new MainForm(sourceType, targetType));
                    }
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger("Program").Error("Program->Main: " + ex.Message, ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckIfAppRunning()
        {
            bool isRunning = false;
            try
            {
                // Matching is by process name, so any process with the same executable name
                // counts. The result is more than one because the list includes the current
                // process. If the lookup fails, the result stays false and the application starts.
                string processName = Process.GetCurrentProcess().ProcessName;
                Process[] processesByName = Process.GetProcessesByName(processName);
                if (processesByName.Length > 1)
                {
                    isRunning = true;
                }
            }
            catch (Exception)
            {
            }
            return isRunning;
        }
    }
}
