/*
 * Exposes the injected user service's pending-job collection for a status bar, reading it from the
 * service on each access.
 */
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.ViewModel.ProjectCenter;
using System.Collections.ObjectModel;

namespace ProjectStoryBinMaker.ViewModel.Controls
{
	public class StatusBarViewModel : BaseViewModel
	{
		private UserService _UserSvc;
		public ObservableCollection<PendingJobViewModel> PendingJobs => _UserSvc.PendingJobs;

		public StatusBarViewModel(UserService usersvc)
		{
			_UserSvc = usersvc;
		}
	}
}
