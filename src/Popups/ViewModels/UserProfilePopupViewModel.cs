/*
 * View model that stores the user service and the id of the user a profile popup is opened for.
 */
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib.Models.DTO;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.ViewModel;

namespace ProjectStoryBinMaker.Popups.ViewModels;

public class UserProfilePopupViewModel : BaseViewModel
{
    UserService _userService;
    int _userId;

    public UserProfilePopupViewModel(UserService usersvc, int userId) { _userService = usersvc; _userId = userId; }


    public async Task OnAppearing()
    {
    }
}
