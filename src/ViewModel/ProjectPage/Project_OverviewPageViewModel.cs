/*
 * View model for a project overview page. It reads the open project through the user service's
 * project center, and on appearing it alerts and navigates to the Home route when no project is
 * open. Its two commands approve or reject a membership request by id. Each command sets IsBusy,
 * refuses requests that are no longer pending, and shows any exception's message in an alert.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using F4P4SignalIRLib;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Services;

namespace ProjectStoryBinMaker.ViewModel.ProjectPage;


public partial class Project_OverviewPageViewModel : BaseViewModel
{
    UserService userService;
    /// <summary>
    /// Read through userService on every access, so it follows whichever project center the service
    /// holds at that moment.
    /// </summary>
    private Services.ProjectCenter projectCenter => userService.ProjectCenter;

    public ObservableProjectDto CurrentProject => projectCenter.OpenProject;

    public Project_OverviewPageViewModel(UserService userSvc)
    {
        userService = userSvc;
    }

    public async Task OnAppearing()
    {
        if (CurrentProject == null)
        {
            await Shell.Current.DisplayAlert("Error!", "No project was selected. this is an internal error and should be reported to the developer.", "OK");
            await Shell.Current.GoToAsync("//Home");
        }
    }

    /// <summary>
    /// The toolkit generates AcceptJoinRequestCommand from this method, dropping the Async suffix.
    /// </summary>
    [RelayCommand]
    async Task AcceptJoinRequestAsync(int MemReqId)
    {
        try
        {
            IsBusy = true;
            // A failed lookup for an unknown id is caught below and shown as an alert.
            if (userService.ProjectCenter.ObsAllMembershipRequestsDictionary[MemReqId].Status != ProjectMembershipRequestStatus.Pending)
            {
                await Shell.Current.DisplayAlert("Error", "This request is already settled.", "ok");
                return;
            }
            await userService.ProjectCenter.ApproveJoinRequest(MemReqId);
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", ex.Message, "ok");
        }
        finally
        {
            // Runs on the early return too, so the busy flag is always cleared.
            IsBusy = false;
        }
    }

    [RelayCommand]
    async Task RejectJoinRequestAsync(int MemReqId)
    {
        try
        {
            IsBusy = true;

            if (userService.ProjectCenter.ObsAllMembershipRequestsDictionary[MemReqId].Status != ProjectMembershipRequestStatus.Pending)
            {
                await Shell.Current.DisplayAlert("Error", "This request is already settled.", "ok");
                return;
            }

            string? feedback = await Shell.Current.DisplayPromptAsync("Reject?", "You can provide a reason for rejection.",
                "Reject", "Cancel", "Why are you rejecting this request?", 2048, null, "");
            // Null means the user pressed Cancel, so nothing is rejected.
            if (feedback == null)
                return;
            // Empty or whitespace feedback is sent as "Not provided.".
            await userService.ProjectCenter.RejectJoinRequest(MemReqId, string.IsNullOrWhiteSpace(feedback) ? "Not provided." : feedback);
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", ex.Message, "ok");
        }
        finally
        {
            IsBusy = false;
        }
    }
}
