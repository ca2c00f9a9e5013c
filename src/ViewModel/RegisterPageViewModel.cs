/*
 * Backs the registration form: the register command rejects blank input with an alert, sends the
 * username and password to the user service as a registration DTO, and on success shows an alert
 * and routes to the login page. IsBusy is held for the whole command, including the alert shown
 * for blank input.
 */
using ProjectStoryBinMaker.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using F4P4SignalIRLib;
using F4P4SignalIRLib.DTOs;

namespace ProjectStoryBinMaker.ViewModel
{
    public partial class RegisterPageViewModel : BaseViewModel
    {
        UserService userSvc;

        [ObservableProperty]
        string username;
        [ObservableProperty]
        string password;

        public RegisterPageViewModel(UserService UserService)
        {
            userSvc = UserService;
        }

        [RelayCommand]
        async Task RegisterAsync()
        {
            try
            {
                IsBusy = true;
                // Reads the generated properties' backing fields, which hold the same values as
                // Username and Password; returning here still runs the finally block.
                if(string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                {
                    await Application.Current.MainPage.DisplayAlert("Invalid input", "Please type in a proper Username and Password", "OK");
                    return;
                }
                var dto = new UserRegistrationDto() { Username = Username, Password = Password };
                var result = await userSvc.RegisterAsync(dto);
                // Every result other than Success gets the same generic message and
                // stays on this page.
                if(result == RegistrationResult.Success)
                {
                    await Application.Current.MainPage.DisplayAlert("Success", "Registration succeeded. You can log in now.", "OK");
                    await Shell.Current.GoToAsync("//Auth/Login");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Something went wrong during registration, try again later.", "OK");
                }

            }
            finally
            {
                // There is no catch, so an exception from the service leaves the command right
                // after this reset.
                IsBusy = false;
            }
        }

        [RelayCommand]
        async Task GotoLoginAsync()
        {
            await Shell.Current.GoToAsync("//Auth/Login");
        }
    }
}
