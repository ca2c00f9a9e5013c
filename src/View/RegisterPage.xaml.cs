/*
 * Builds the page's XAML layout, then binds it to the supplied view model.
 */
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

public partial class RegisterPage : ContentPage
{
	public RegisterPage(RegisterPageViewModel viewModel)
	{
		InitializeComponent();
		this.BindingContext = viewModel;
	}
}
