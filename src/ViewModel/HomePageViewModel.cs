/*
 * Backs the home page. On appearing, it loads projects through the shared user service and shows
 * the content only once a current user is available. CurrentUser reads straight through to the
 * project center, so it reflects whatever LoadProjectsAsync left there. Two commands navigate to
 * the create and join routes with absolute routes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.View;
using F4P4SignalIRLib.Models.DTO;
using System;
using System.Threading.Tasks;

namespace ProjectStoryBinMaker.ViewModel
{
    public partial class HomePageViewModel : BaseViewModel
    {
        UserService userService;

        [ObservableProperty]
        bool contentVisible;

        public ProjectStoryBinMaker.Model.ObservableUserInfoDto CurrentUser => userService.ProjectCenter.CurrentUser;
        public HomePageViewModel(UserService UserSvc)
        {
            this.userService=UserSvc;
            // Content starts hidden and is revealed only by a successful OnAppearing.
            ContentVisible = false;
        }

        /// <summary>
        /// ContentVisible stays false if loading throws or leaves no current user, and an alert
        /// explains which case occurred. IsBusy is cleared in finally on every path, including the
        /// early return.
        /// </summary>
        public async Task OnAppearing()
        {
            IsBusy = true;
            try
            {
                await userService.ProjectCenter.LoadProjectsAsync();
                if(CurrentUser == null)
                {
                    await Shell.Current.DisplayAlert("Error", "Could not load user information, try restarting the app.", "Ok");
                    return;
                }
                ContentVisible = true;
            }
            catch(Exception ex)
            {
                await Shell.Current.DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        async Task CreateNewProjectAsync()
        {
            await Shell.Current.GoToAsync("//CreateProject");
        }
        [RelayCommand]
        async Task JoinProject()
        {
            await Shell.Current.GoToAsync("//JoinProject");
        }
    }
}
