/*
 * Page that builds its XAML-defined content and binds it to the view model passed to its
 * constructor.
 */
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

public partial class CreateProjectPage : ContentPage
{
	public CreateProjectPage(CreateProjectPageViewModel vm)
	{
		InitializeComponent();
        BindingContext = vm;
    }
}
