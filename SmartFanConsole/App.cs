/*
 * Calls WorkingDirectory.Change2ExeDirectory and then WpfSingleInstance.Make when the WPF
 * application starts, before the base startup logic runs.
 */
using System.Windows;
using Norrano.Shell;
using Norrano.SystemManagement;

namespace SmartFanConsole
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            new WorkingDirectory().Change2ExeDirectory();
            WpfSingleInstance.Make();
            // Called last, so the Startup event fires only after both setup calls have finished.
            base.OnStartup(e);
        }
    }
}
