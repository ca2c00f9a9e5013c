/*
 * Backs the user shell. It exposes the current user from the user service's project center and
 * offers a log-out command that, after a successful log-out, replaces the first window's page with
 * a startup shell.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Services;
using System;
using System.Threading.Tasks;

namespace ProjectStoryBinMaker.Shells.ViewModels
{
	public partial class UserShellViewModel : ShellBaseViewModel
	{
		private UserService _userService;
		public UserShellViewModel(UserService UserSvc)
		{
			_userService = UserSvc;			
		}

		public ObservableUserInfoDto? CurrentUser => _userService.ProjectCenter.CurrentUser;

		[RelayCommand]
		private async Task LogOutAsync()
		{
			IsBusy = true;
			try
			{
				// The alert and the swap to the startup shell happen only when the service returns
				// true; a false result leaves this shell showing, with no message.
				if(await _userService.LogOutAsync())
				{
					await Shell.Current.DisplayAlert("Success","Logged out.","ok");
					var ViewModel = App.Current.Services.GetRequiredService<StartupShellViewModel>();
					Application.Current.Windows[0].Page = new StartupShell(ViewModel);
				}
			}
			catch (Exception ex)
			{
				await Shell.Current.DisplayAlert("Error", ex.Message, "ok");
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
