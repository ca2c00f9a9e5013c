/*
 * Page that receives its view model through the constructor, keeps a reference, and makes it the
 * binding source.
 */
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.View;

public partial class JoinProjectPage : ContentPage
{
    JoinProjectPageViewModel _viewModel;
    public JoinProjectPage(JoinProjectPageViewModel vm)
    {
        InitializeComponent();
        _viewModel = vm;
        BindingContext = vm;
    }
}
