/*
 * Collects a name and description for a new project, creates it through the user service's project
 * center, then goes to the Home route. IsBusy is set for the whole attempt and cleared in finally.
 * Any exception becomes an error alert and leaves the user on this page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectStoryBinMaker.Services;
using System;
using System.Threading.Tasks;

namespace ProjectStoryBinMaker.ViewModel
{
    public partial class CreateProjectPageViewModel:BaseViewModel
    {
        UserService userService;

        [ObservableProperty]
        string projectName=string.Empty;
        [ObservableProperty]
        string projectDescription = string.Empty;

        public CreateProjectPageViewModel(UserService userSvc) 
        {
            this.userService = userSvc;
        }

        [RelayCommand]
        async Task CreateProject()
        {
            IsBusy = true;
            // A blank or whitespace description becomes a fixed placeholder before sending. The
            // assignment writes the field, so ProjectDescription returns the placeholder below
            // without raising a change notification.
            if(string.IsNullOrWhiteSpace(projectDescription))
            {
                projectDescription = "No description.";
            }
            try
            {
                await userService.ProjectCenter.CreateProject(ProjectName, ProjectDescription);
                // The leading // makes this an absolute route, replacing the navigation stack with
                // Home.
                await Shell.Current.GoToAsync("//Home");
            }
            catch(Exception ex)
            {
                Shell.Current.DisplayAlert("Error", "Failed to create project: " + ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
