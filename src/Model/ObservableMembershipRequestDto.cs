/*
 * Wraps a membership request DTO for data binding. Each editable property reads and writes the
 * wrapped DTO directly, so edits change that DTO object itself. A setter raises PropertyChanged
 * only when the new value differs. The id properties are read-only pass-throughs that never
 * notify.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using F4P4SignalIRLib;
using F4P4SignalIRLib.Models.DTO;

namespace ProjectStoryBinMaker.Model;

public class ObservableMembershipRequestDto : ObservableObject
{
    public MembershipRequestDto Dto { get; }

    public ObservableMembershipRequestDto(MembershipRequestDto dto)
    {
        Dto = dto;
        // The requester's user info wrapper is built once, here, from RequesterUser, and is not
        // rebuilt if the DTO's requester changes later.
        UserInfo = new ObservableUserInfoDto(dto.RequesterUser);
    }

    public ObservableUserInfoDto UserInfo { get; }

    public int RequestID => Dto.RequestID;
    public int ProjectID => Dto.ProjectID;
    public int RequesterID => Dto.RequesterUserID;

    public DateTime RequestedDate
    {
        get => Dto.RequestedDate;
        set
        {
            // An equal value returns early, so assigning the same date raises no notification; the
            // other setters follow the same pattern.
            if (Dto.RequestedDate != value)
            {
                Dto.RequestedDate = value;
                OnPropertyChanged();
            }
        }
    }

    public string? RequestDescription
    {
        get => Dto.RequestDescription;
        set
        {
            if (Dto.RequestDescription != value)
            {
                Dto.RequestDescription = value;
                OnPropertyChanged();
            }
        }
    }

    public ProjectRole RequestedRole
    {
        get => Dto.RequestedRole;
        set
        {
            if (Dto.RequestedRole != value)
            {
                Dto.RequestedRole = value;
                OnPropertyChanged();
            }
        }
    }

    public ProjectMembershipRequestStatus Status
    {
        get => Dto.Status;
        set
        {
            if (Dto.Status != value)
            {
                Dto.Status = value;
                OnPropertyChanged();
            }
        }
    }

    public string? StatusMessage
    {
        get => Dto.StatusMessage;
        set
        {
            if (Dto.StatusMessage != value)
            {
                Dto.StatusMessage = value;
                OnPropertyChanged();
            }
        }
    }
}
