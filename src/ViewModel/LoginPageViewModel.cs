/*
 * Drives the login form: when the page appears the username is prefilled from secure storage, and
 * the submit command checks both fields, asks the user service to log in with them, then either
 * shows an error text or navigates to the startup screen. ErrorText is the only channel for
 * feedback, and IsBusy brackets the service call so the view can show progress.
 */
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.Shells.ViewModels;
using ProjectStoryBinMaker.View;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using F4P4SignalIRLib;
using ProjectStoryBinMaker.Model;
using Microsoft.Extensions.DependencyInjection;

namespace ProjectStoryBinMaker.ViewModel
{
    public partial class LoginPageViewModel : BaseViewModel
    {
        UserService userService;
        AppDataService _appDataService;

        [ObservableProperty]
        string username;
        [ObservableProperty]
        string password;
        /// <summary>
        /// Derived from ErrorText rather than stored; the NotifyPropertyChangedFor attribute on
        /// errorText raises its change notification whenever ErrorText is set.
        /// </summary>
        public bool ErrorTextVisible => !String.IsNullOrWhiteSpace(ErrorText);

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ErrorTextVisible))]
        string errorText;

        public LoginPageViewModel(UserService userSvc, AppDataService dataSvc)
        {
            userService = userSvc;
            _appDataService = dataSvc;
        }

        public async Task OnAppearAsync()
        {
            var DefaultUserName = await _appDataService.GetSecureString(SecureStorageItem.Username);
            // A missing stored name becomes an empty string, so the entry never binds to null.
            Username = DefaultUserName ?? string.Empty;
        }

        [RelayCommand]
        async Task SubmitInfoAsync()
        {
            if (String.IsNullOrWhiteSpace(Username) || String.IsNullOrWhiteSpace(Password)) 
            {
                ErrorText = "Please make sure to fill in both username and password.";
                return;
            }
            try
            {
                IsBusy = true;
                
                var result = await userService.UserPassLogin(Username,Password);

                // Bad username and bad password share one message and return before the fields are
                // cleared, keeping the input for another try. A result not listed here clears the
                // fields without setting any error text.
                switch (result)
                {
                    case LoginResult.Failed_Password:
                    case LoginResult.Failed_Username:
                        ErrorText = "Could not log in with the given info.";
                        return;
                    case LoginResult.Failed_AlreadyLoggedIn:
                        ErrorText = "Already logged in, please restart the app.";
                        break;
                    case LoginResult.Success:
                        await Shell.Current.GoToAsync($"//{nameof(StartupScreen)}");
                        break;
                }
                Username = String.Empty;
                Password = String.Empty;
            }
            catch (Exception)
            {
                ErrorText = "There was an error trying to log you in.";
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand]
        async Task GotoRegisterAsync()
        {
            await Shell.Current.GoToAsync("//Auth/Register");
        }
    }
}
