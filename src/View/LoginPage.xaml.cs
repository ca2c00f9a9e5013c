/*
 * Binds to LoginPageViewModel and awaits its OnAppearAsync each time the page appears, discarding
 * any exception so this async void override cannot rethrow it.
 */
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

public partial class LoginPage : ContentPage
{
	LoginPageViewModel _viewModel;

	public LoginPage(LoginPageViewModel viewModel)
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
			await _viewModel.OnAppearAsync();
		}
		catch { }
	}
}
