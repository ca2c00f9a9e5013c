/*
 * Page that uses the injected StoryPageViewModel as its binding context.
 */
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

public partial class StoryPage : ContentPage
{
	public StoryPage(StoryPageViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}
}
