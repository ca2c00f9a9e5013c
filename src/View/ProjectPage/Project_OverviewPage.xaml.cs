/*
 * Binds to the Project_OverviewPageViewModel passed to its constructor and awaits its OnAppearing
 * each time the page appears; the empty catch discards any exception that call throws.
 */
using ProjectStoryBinMaker.ViewModel.ProjectPage;

namespace ProjectStoryBinMaker.View.ProjectPage;

public partial class Project_OverviewPage : ContentPage
{
	Project_OverviewPageViewModel _viewModel;

	public Project_OverviewPage(Project_OverviewPageViewModel viewModel)
	{
		InitializeComponent();
		_viewModel = viewModel;
		BindingContext = viewModel;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		try
		{
			await _viewModel.OnAppearing();
		}
		catch { }
	}
}
