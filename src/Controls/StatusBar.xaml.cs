/*
 * Content view that loads its XAML, then takes its view model from the app's service container and
 * binds to it.
 */
using Microsoft.Extensions.DependencyInjection;
using ProjectStoryBinMaker.ViewModel.Controls;

namespace ProjectStoryBinMaker.Controls;

public partial class StatusBar : ContentView
{
	#region -- Member Variables --

	private StatusBarViewModel _ViewModel = null;

	#endregion

	#region -- Constructor(s) --

	public StatusBar()
	{
		InitializeComponent();

		// GetRequiredService throws if StatusBarViewModel is unregistered, so constructing this
		// view fails without that registration.
		_ViewModel = App.Current.Services.GetRequiredService<StatusBarViewModel>();
		BindingContext = _ViewModel;
	}

	#endregion
}
