/*
 * Backs the project shell by reading the open project and current user from the injected user
 * service's project center. It offers a command that replaces the first window's page with a user
 * shell. It also provides a startup check, run on appearing, that alerts when no project is open.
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
	public partial class ProjectShellViewModel : ShellBaseViewModel
	{
		private UserService _userService;

		/// <summary>
		/// Expression-bodied, so each read goes back to the project center rather than using a
		/// value captured at construction.
		/// </summary>
		public ObservableProjectDto? OpenProject => _userService.ProjectCenter.OpenProject;
		public ObservableUserInfoDto? CurrentUser => _userService.ProjectCenter.CurrentUser;

		public ProjectShellViewModel(UserService UserSvc)
		{
			_userService = UserSvc;
		}

		[RelayCommand]
		private async Task GoHomeAsync()
		{
			// IsBusy is cleared in the finally block, so a failed navigation still resets it.
			IsBusy = true;
			try
			{
				// The user shell's view model comes from the app's service container; assigning
				// the window's page swaps out this whole shell.
				var ViewModel = App.Current.Services.GetRequiredService<UserShellViewModel>();
				Application.Current.Windows[0].Page = new UserShell(ViewModel);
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

		/// <summary>
		/// perform any necessary async startup
		/// </summary>
		/// <returns></returns>
		public async Task OnAppearing()
		{
			// contains any checks that can be made
			try
			{
				if(OpenProject == null)
				{
					await Shell.Current.DisplayAlert("Error", "No open projects found. this is an internal error and should be reported to the developer.", "ok");
					return;
				}
			}
			catch (Exception ex)
			{

			}
		}
    }
}
