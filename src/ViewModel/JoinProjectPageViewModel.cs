/*
 * Builds a project membership request from the user's input and sends it through the user
 * service's project center. ProjectRoles offers the roles a user may ask for. The send command
 * checks the project ID and fills a MembershipRequestDto with the current user's ID, a Pending
 * status and the chosen role. It then reports success or failure in an alert, and IsBusy is
 * cleared on each exit path before that alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.Model;
using F4P4SignalIRLib;
using F4P4SignalIRLib.Models.DTO;

namespace ProjectStoryBinMaker.ViewModel
{
    public partial class JoinProjectPageViewModel:BaseViewModel
    {
        UserService _userService;

        /// <summary>
        /// Rebuilt as a new list on every read: all ProjectRole values except Creator and Unknown,
        /// in the enum's value order.
        /// </summary>
        public List<ProjectRole> ProjectRoles
        {
            get
            {
                return Enum.GetValues(typeof(ProjectRole))
                           .Cast<ProjectRole>()
                           .Where(x => x != ProjectRole.Creator && x != ProjectRole.Unknown)
                           .ToList();
            }
        }


        [ObservableProperty]
        int projectID;
        [ObservableProperty]
        string requestDescription;
        [ObservableProperty]
        ProjectRole requestRole;
        

        public JoinProjectPageViewModel(UserService UserSvc)
        {
            _userService = UserSvc;
        }

        [RelayCommand]
        //send join request
        async Task SendJoinRequestAsync()
        {
            IsBusy = true;
            // Only negative IDs are rejected here; zero passes on to the request.
            if(ProjectID<0) 
            {
                IsBusy = false;
                await Shell.Current.DisplayAlert("Invalid input", "Please enter a valid project ID", "ok");
                return;
            }
            // CurrentUser must already be set when this command runs, since its UserId is read
            // here, outside the try.
            MembershipRequestDto dto = new MembershipRequestDto
            {
                RequesterUserID = _userService.ProjectCenter.CurrentUser.UserId,
                Status = ProjectMembershipRequestStatus.Pending,
                ProjectID = this.ProjectID,
                RequestDescription=this.RequestDescription,
                RequestedRole=this.RequestRole
            };
            //send
            try
            {
                // A failure ends the command with an error alert, so the success alert is shown
                // only when this call completes.
                await _userService.ProjectCenter.RequestToJoinProject(dto);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await Shell.Current.DisplayAlert("Error", ex.Message, "ok");
                return;
            }
            IsBusy = false;
            await Shell.Current.DisplayAlert("Success", "Join request sent. wait patiently until the project managers accept it.", "ok");
          
        }
       
    }
}
