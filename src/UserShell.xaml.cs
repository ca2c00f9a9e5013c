/*
 * Navigation shell for the user area: it takes its view model through the constructor and
 * registers the home, create-project and join-project pages as routes.
 */
using ProjectStoryBinMaker.Shells.ViewModels;
using ProjectStoryBinMaker.View;

namespace ProjectStoryBinMaker
{
    public partial class UserShell : Shell
    {
        public UserShell(UserShellViewModel vm)
        {
            InitializeComponent();
            this.BindingContext = vm;
            // Route names come from nameof, so renaming a page class also changes its route
            // string.
            Routing.RegisterRoute(nameof(HomePage), typeof(HomePage));
            Routing.RegisterRoute(nameof(CreateProjectPage), typeof(CreateProjectPage));
            Routing.RegisterRoute(nameof(JoinProjectPage), typeof(JoinProjectPage));
        }
    }
}
