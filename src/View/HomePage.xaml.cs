/*
 * Binds to HomePageViewModel and awaits its OnAppearing each time the page appears, discarding any
 * exception so this async void override cannot rethrow it.
 */
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

public partial class HomePage : ContentPage
{
	HomePageViewModel _viewModel;

	public HomePage(HomePageViewModel viewModel)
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
