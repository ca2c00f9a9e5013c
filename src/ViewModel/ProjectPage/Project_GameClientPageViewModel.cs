using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using F4P4SignalIRLib.DTOs;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Services;

namespace ProjectStoryBinMaker.ViewModel.ProjectPage;

public partial class Project_GameClientPageViewModel : BaseViewModel
{
    UserService _userService;

    /// <summary>
    /// Set by the page: shows the token creation popup and returns the filled-in request, or null
    /// when it was cancelled.
    /// </summary>
    public Func<Task<GameClientTokenCreationRequestDto?>> ShowGameClientTokenCreationPopup { get; set; }

    [ObservableProperty]
    ObservableProjectDto openProject;

    public Project_GameClientPageViewModel(UserService userSvc)
    {
        _userService = userSvc;
    }

    public async Task LoadAsync()
    {
        OpenProject = _userService.ProjectCenter.OpenProject;
    }

    [RelayCommand]
    async Task CreateGameClientTokenAsync()
    {
        var request = await ShowGameClientTokenCreationPopup();
        // A cancelled popup sends nothing.
        if (request is null || OpenProject is null)
            return;
        await _userService.ProjectCenter.CreateGameClientToken(OpenProject.ProjectID, request);
    }
}
