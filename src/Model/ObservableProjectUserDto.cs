/*
 * Binding wrapper for one project membership: role and joined date write through to the DTO and
 * notify on change. The project id is read-only, and the user is wrapped once at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using F4P4SignalIRLib;
using F4P4SignalIRLib.Models.DTO;
using System;

namespace ProjectStoryBinMaker.Model;

public class ObservableProjectUserDto : ObservableObject
{
    public ProjectUserDto Dto { get; }

    public ObservableProjectUserDto(ProjectUserDto dto)
    {
        Dto = dto;
        // Created once, so replacing dto.user later does not update User.
        User = new ObservableUserInfoDto(dto.user);
    }

    public int ProjectId => Dto.projectId;
    public ObservableUserInfoDto User { get; }
    public ProjectRole Role
    {
        // Only an actual change writes to the DTO and raises PropertyChanged.
        get => Dto.role;
        set
        {
            if (Dto.role != value)
            {
                Dto.role = value;
                OnPropertyChanged();
            }
        }
    }

    public DateTime JoinedDate
    {
        get => Dto.joinedDate;
        set
        {
            if (Dto.joinedDate != value)
            {
                Dto.joinedDate = value;
                OnPropertyChanged();
            }
        }
    }

}
