/*
 * Builds user profile popups, giving each one a new view model that shares the injected user
 * service and targets the requested user id.
 */
using CommunityToolkit.Maui.Views;
using F4P4SignalIRLib.Client;
using ProjectStoryBinMaker.Popups.ViewModels;
using ProjectStoryBinMaker.Services;

namespace ProjectStoryBinMaker.Popups;

public class PopupHelper
{
    UserService _userService;

    public PopupHelper(UserService userSvc)
    {
        _userService = userSvc;
    }   

    public UserProfilePopup CreateUserProfilePopup(int UserId)
    {
        return new UserProfilePopup(new UserProfilePopupViewModel(_userService, UserId));
    }
}
