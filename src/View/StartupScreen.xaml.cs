/*
 * Binds the injected view model and runs its Startup each time the page appears, ignoring any
 * exception it throws.
 */
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

public partial class StartupScreen : ContentPage
{
	StartupScreenViewModel _viewModel;
	public StartupScreen(StartupScreenViewModel viewmodel)
	{
		InitializeComponent();
		BindingContext = viewmodel;
		_viewModel = viewmodel;

	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();

		try
		{
			await _viewModel.Startup();
		}
		catch { }
	}
}
