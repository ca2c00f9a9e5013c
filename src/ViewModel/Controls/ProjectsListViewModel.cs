/*
 * Lists the user's projects from the project center and opens a chosen one by recording it in the
 * center, then replacing the first window's page with a project shell.
 */
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Services;
using System.Collections.ObjectModel;
using System.Threading.Tasks;


namespace ProjectStoryBinMaker.ViewModel.Controls
{
	public class ProjectsListViewModel : BaseViewModel
	{
		private UserService _userService;
		public ProjectsListViewModel(UserService userService)
		{
			_userService = userService;
		}

		public ObservableCollection<ObservableProjectDto> CurrentProjects => _userService.ProjectCenter.CurrentProjects;
		public async Task OpenProject(ObservableProjectDto selectedProject)
		{
			IsBusy = true;
			// Set before the page swap; ProjectShellViewModel reads OpenProject from the project
			// center and alerts when it is null.
			_userService.ProjectCenter.OpenProject = selectedProject;
			App.Current.Windows[0].Page = new ProjectShell();
			IsBusy = false;
		}
	}
}
