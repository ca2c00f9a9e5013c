/*
 * A page whose XAML bindings resolve against the view model passed into its constructor.
 */
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

public partial class ChooseStoryActionTypePage : ContentPage
{
	public ChooseStoryActionTypePage(ChooseActionTypePageViewModel viewModel)
	{
		InitializeComponent();
        BindingContext = viewModel;
    }
}
