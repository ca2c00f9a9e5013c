/*
 * Runs the app's startup sequence and reports each step by appending a line to DisplayText: test
 * the server connection, confirm a stored refresh token and username, log in with the refresh
 * token, start a session, load the user, then swap the first window's page for the user shell.
 * Missing credentials or a failed refresh route to Auth. A failed connection or session start
 * stops with a message on this screen. Any exception ends the sequence with its message appended.
 */
using System;
using System.Threading.Tasks;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.Shells.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using F4P4SignalIRLib;
using Microsoft.Extensions.DependencyInjection;


namespace ProjectStoryBinMaker.ViewModel;



public partial class StartupScreenViewModel : BaseViewModel
{
    UserService _userService;
    AppDataService _appDataService;


    [ObservableProperty]
    string displayText = "Startup in progress...\n";
    public StartupScreenViewModel(UserService usersvc, AppDataService datasvc)
    {
        _userService = usersvc;
        _appDataService = datasvc;
    }
    public async Task Startup()
    {
        IsBusy = true;
        try
        {
            DisplayText += "Checking server connection...\n";
            if (!await _userService.TestConnectionAsync())
            {
                DisplayText += "Server connection failed. Please check your internet connection or server status.\n";
                return;
            }
            DisplayText += "Server connection is available.\n";
            DisplayText += "Checking for user session...\n";
            // Both values must be present; if either is blank, the refresh attempt is skipped and
            // the user goes straight to login.
            if (string.IsNullOrWhiteSpace(await _appDataService.GetSecureString(SecureStorageItem.RefreshToken)) ||
                string.IsNullOrWhiteSpace(await _appDataService.GetSecureString(SecureStorageItem.Username)))
            {
                DisplayText += "Login is necessary.\n";
                await Shell.Current.GoToAsync("//Auth");
                return;
            }
            DisplayText += "Starting user session...\n";
            var loginresult = await _userService.RefreshTokenLogin();

            // An already-logged-in result counts as success. A result not listed here also falls
            // through to starting the session.
            switch (loginresult)
            {
                case LoginResult.Success:
                case LoginResult.Failed_AlreadyLoggedIn:
                    DisplayText += "Successfully refreshed log-in.\n";
                    break;
                case LoginResult.Failed_Unknown:
                case LoginResult.Failed_TokenProblem:
                case LoginResult.Failed_Password:
                case LoginResult.Failed_Username:
                case LoginResult.Failed_ExpiredToken:
                case LoginResult.Failed_PCCFailed:
                case LoginResult.Failed_NoSuchClient:
                    DisplayText += "Couldn't refresh log-in.\n";
                    await Shell.Current.GoToAsync("//Auth");
                    return;
            }


            var started = await _userService.StartSession();

            if (started)
            {
                DisplayText += "Loading User...\n";
                await _userService.ProjectCenter.LoadUserAsync();
                var shellViewModel = App.Current.Services.GetRequiredService<UserShellViewModel>();
                // Replaces the page of the first open window directly, so at least one window must
                // exist.
                App.Current.Windows[0].Page = new UserShell(shellViewModel);
            }
            else
            {
                DisplayText += "could not start user session.\n";
            }
        }
        catch (Exception ex)
        {
            DisplayText += $"{ex.Message}\n";
        }
        finally
        {
            IsBusy = false;
        }
    }
}
