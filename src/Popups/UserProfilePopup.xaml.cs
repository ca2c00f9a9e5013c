/*
 * Popup whose constructor loads its XAML layout and keeps the supplied profile view model in a
 * field.
 */
using CommunityToolkit.Maui.Views;

namespace ProjectStoryBinMaker.Popups;

public partial class UserProfilePopup : Popup
{
    ViewModels.UserProfilePopupViewModel viewModel;
    public UserProfilePopup(ViewModels.UserProfilePopupViewModel vm)
    {        
            InitializeComponent();
            viewModel = vm;
    }
}
