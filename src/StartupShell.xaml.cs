/*
 * Navigation shell for the startup flow: it takes its view model through the constructor and
 * registers the startup, register and login pages as routes.
 */
using ProjectStoryBinMaker.View;
using ProjectStoryBinMaker.Shells.ViewModels;

namespace ProjectStoryBinMaker
{
    public partial class StartupShell : Shell
    {
        public StartupShell(StartupShellViewModel vm)
        {
            InitializeComponent();
            this.BindingContext = vm;
            // Each route string is the page's class name, so navigation must use that exact name.
            Routing.RegisterRoute(nameof(StartupScreen), typeof(StartupScreen));
            Routing.RegisterRoute(nameof(RegisterPage), typeof(RegisterPage));
            Routing.RegisterRoute(nameof(LoginPage), typeof(LoginPage));
        }
    }
}
