/*
 * Binding wrapper for a user profile: username, bio and picture URL write through to the DTO and
 * notify only on a real change. The user id is read-only.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using F4P4SignalIRLib.Models.DTO;

namespace ProjectStoryBinMaker.Model;
public class ObservableUserInfoDto :  ObservableObject
{
    public UserInfoDto Dto { get; }

    public ObservableUserInfoDto(UserInfoDto dto)
    {
        Dto = dto;
    }

    /// <summary>
    /// Read-only because it comes straight from the DTO and has no setter here.
    /// </summary>
    public int UserId => Dto.userId;

    public string Username
    {
        get => Dto.username;
        set
        {
            if (Dto.username != value)
            {
                // The DTO is updated before the notification so listeners that read Username see
                // the new value.
                Dto.username = value;
                OnPropertyChanged();
            }
        }
    }

    public string? Bio
    {
        get => Dto.bio;
        set
        {
            if (Dto.bio != value)
            {
                Dto.bio = value;
                OnPropertyChanged();
            }
        }
    }

    public string? ProfilePictureUrl
    {
        get => Dto.profilePictureUrl;
        set
        {
            if (Dto.profilePictureUrl != value)
            {
                Dto.profilePictureUrl = value;
                OnPropertyChanged();
            }
        }
    }

}
