/*
 * Wraps a ProjectDto for binding: scalar properties read and write straight through to the DTO and
 * raise change notifications only when the value actually changes. The user and membership request
 * lists are copied into observable collections of wrappers. Handlers then push every later add,
 * remove, replace or reset back into the DTO's own lists, which keeps the DTO in step with the UI.
 * Releases is a separate collection that starts empty and is not mirrored into the DTO.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using F4P4SignalIRLib;
using F4P4SignalIRLib.Models.DTO;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.Transactions;

namespace ProjectStoryBinMaker.Model;

public class ObservableProjectDto : ObservableObject
{
    public ProjectDto Dto { get; }

    public ObservableProjectDto(ProjectDto dto)
    {
        Dto = dto;

        // The collections are filled here, before the handlers below are attached, so the initial
        // items are not added to the DTO lists a second time.
        ProjectUsers = new ObservableCollection<ObservableProjectUserDto>(dto.ProjectUsers.Select(x => new ObservableProjectUserDto(x)));

        MembershipRequests = new ObservableCollection<ObservableMembershipRequestDto>(dto.MembershipRequests.Select(x => new ObservableMembershipRequestDto(x)));

        // Mirrors by wrapped DTO: removing a wrapper removes its Dto from the underlying list. A
        // Move action matches no case, so reordering the observable collection leaves the DTO
        // list's order as it was.
        MembershipRequests.CollectionChanged += (s, e) =>
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (ObservableMembershipRequestDto item in e.NewItems!)
                        Dto.MembershipRequests.Add(item.Dto);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (ObservableMembershipRequestDto item in e.OldItems!)
                        Dto.MembershipRequests.Remove(item.Dto);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (ObservableMembershipRequestDto item in e.OldItems!)
                        Dto.MembershipRequests.Remove(item.Dto);
                    foreach (ObservableMembershipRequestDto item in e.NewItems!)
                        Dto.MembershipRequests.Add(item.Dto);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // A Reset from Clear() arrives with the collection already empty, so the DTO
                    // list is emptied and the loop adds nothing. A Reset in any other state
                    // rebuilds the list from whatever the collection then holds.
                    Dto.MembershipRequests.Clear();
                    foreach (ObservableMembershipRequestDto item in MembershipRequests)
                        Dto.MembershipRequests.Add(item.Dto);
                    break;
            }
        };
        ProjectUsers.CollectionChanged += (s, e) =>
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (ObservableProjectUserDto item in e.NewItems!)
                        Dto.ProjectUsers.Add(item.Dto);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (ObservableProjectUserDto item in e.OldItems!)
                        Dto.ProjectUsers.Remove(item.Dto);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (ObservableProjectUserDto item in e.OldItems!)
                        Dto.ProjectUsers.Remove(item.Dto);
                    foreach (ObservableProjectUserDto item in e.NewItems!)
                        Dto.ProjectUsers.Add(item.Dto);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    Dto.ProjectUsers.Clear();
                    foreach (ObservableProjectUserDto item in ProjectUsers)
                        Dto.ProjectUsers.Add(item.Dto);
                    break;
            }
        };
    }

    // --- Project fields ---
    public string ProjectName
    {
        get => Dto.ProjectName;
        set
        {
            // The equality check suppresses PropertyChanged when the same value is assigned again.
            // OnPropertyChanged picks up the property name from the caller.
            if (Dto.ProjectName != value)
            {
                Dto.ProjectName = value;
                OnPropertyChanged();
            }
        }
    }

    public int ProjectID
    {
        get => Dto.ProjectId;
        set
        {
            if (Dto.ProjectId != value)
            {
                Dto.ProjectId = value;
                OnPropertyChanged();
            }
        }
    }

    public string? Description
    {
        get => Dto.Description;
        set
        {
            if (Dto.Description != value)
            {
                Dto.Description = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Read-only pass-throughs that raise no notification, so the UI only sees changes made here
    /// after the wrapper is rebound.
    /// </summary>
    public DateTime CreatedDate => Dto.CreatedDate;

    public DateTime JoinedDate => Dto.JoinedDate;
    public ProjectRole MyRole
    {
        get => Dto.MyRole;
        set
        {
            if (Dto.MyRole != value)
            {
                Dto.MyRole = value;
                OnPropertyChanged();
            }
        }
    }

    public int MembersCount
    {
        get => Dto.MembersCount;
        set
        {
            if (Dto.MembersCount != value)
            {
                Dto.MembersCount = value;
                OnPropertyChanged();
            }
        }
    }

    public ObservableCollection<ObservableProjectUserDto> ProjectUsers { get; }
    public ObservableCollection<ObservableMembershipRequestDto> MembershipRequests { get; }
    /// <summary>
    /// Not taken from the DTO and not mirrored into it, so its contents are held only by this
    /// wrapper.
    /// </summary>
    public ObservableCollection<ObservableReleaseDto> Releases { get; } = new();
}
