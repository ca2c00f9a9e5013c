/*
 * Keeps a client-side cache of the signed-in user, their projects, project members, user profiles,
 * releases and membership requests, and relays calls and pushes between the app and a SignalR hub.
 * LoadAsync fills the cache from server calls. The hub's push handlers then merge incoming DTOs
 * into the observable objects already held in the dictionaries, so bound views see the changes,
 * and broadcast a message through WeakReferenceMessenger. Outgoing calls are forwarded to the
 * ISignalIRServer set once through SetServerMethods, and every one of them throws until that has
 * happened. Recycle empties the cached state so the next LoadAsync fetches it again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using F4P4SignalIRLib;
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib.Entities;
using F4P4SignalIRLib.Models.DTO;
using F4P4StoryLib.StoryLibExternal.Action.Interfaces;
using F4P4StoryLib.StoryLibExternal.Action.StoryActions;
using F4P4StoryLib.StoryLibExternal.Asset.Interfaces;
using MessagePack;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Model.WRMessages;

namespace ProjectStoryBinMaker.Services;

public partial class ProjectCenter : ISignalIRClient, ISignalIRServer
{
    /// <summary>
    /// Fetched by LoadUserAsync only while it is null, and reset to null by Recycle.
    /// MyJoinRequestUpdated compares incoming requests against it, so it must be loaded before that
    /// push arrives.
    /// </summary>
    public ObservableUserInfoDto CurrentUser { get; set; }

    public ObservableProjectDto OpenProject { get; set; }

    /// <summary>
    /// Backing list for CurrentProjects. ListOnce locks on this same instance through
    /// CurrentProjects, so adds made from the load and from hub pushes do not interleave.
    /// </summary>
    private ObservableCollection<ObservableProjectDto> _currentProjects;
    /// <summary>
    /// Backing list for MyCurrentMembershipRequests. MyJoinRequestUpdated appends to it only for a
    /// request id that was not cached yet.
    /// </summary>
    private ObservableCollection<ObservableMembershipRequestDto> _myCurrentMembershipRequests;

    /// <summary>
    /// Keyed by the user's id, not by project, so a user who belongs to two projects keeps one
    /// entry here: the one written last.
    /// </summary>
    public ConcurrentDictionary<int, ObservableProjectUserDto> ObsProjectUsersDictionary { get; set; }

    /// <summary>
    /// Keyed by user id. LoadProjectsAsync stores the same user instance that its project-user
    /// entry holds, so a later merge into this cache changes what that entry shows.
    /// </summary>
    public ConcurrentDictionary<int, ObservableUserInfoDto> ObsAllUserInfosDictionary { get; set; }

    /// <summary>
    /// Keyed by release id. It is filled only by AddToOrUpdateDictionaries(ReleaseDto), which
    /// ProjectReleaseAddedOrUpdated calls.
    /// </summary>
    public ConcurrentDictionary<int, ObservableReleaseDto> ObsAllReleasesDictionary { get; set; }
    
    /// <summary>
    /// Keyed by project id. The values are the same instances that are listed in CurrentProjects,
    /// so a merge into an entry here also shows in the list.
    /// </summary>
    public ConcurrentDictionary<int, ObservableProjectDto> ObsProjectsDictionary { get; set; }

    /// <summary>
    /// Keyed by request id. It holds the requests of every cached project as well as the current
    /// user's own requests.
    /// </summary>
    public ConcurrentDictionary<int, ObservableMembershipRequestDto> ObsAllMembershipRequestsDictionary { get; set; }

    /// <summary>
    /// LoadUserAsync skips its fetch while CurrentUser is set, and LoadProjectsAsync skips its
    /// fetch while the list holds anything. Clearing both here is what lets the next LoadAsync
    /// fetch fresh data. The server connection set through SetServerMethods is kept.
    /// </summary>
    public void Recycle()
    {
        _currentProjects.Clear();
        _myCurrentMembershipRequests.Clear();
        ObsProjectUsersDictionary.Clear();
        ObsAllUserInfosDictionary.Clear();
        ObsProjectsDictionary.Clear();
        ObsAllMembershipRequestsDictionary.Clear();
        CurrentUser = null;
        OpenProject = null;
    }

    /// <summary>
    /// Only the collections are created here. Every server call, including the ones LoadAsync
    /// makes, throws until SetServerMethods has been called.
    /// </summary>
    public ProjectCenter()
    {
        _currentProjects = new ObservableCollection<ObservableProjectDto>();
        _myCurrentMembershipRequests = new ObservableCollection<ObservableMembershipRequestDto>();
        ObsProjectUsersDictionary = new ConcurrentDictionary<int, ObservableProjectUserDto>();
        ObsAllUserInfosDictionary = new ConcurrentDictionary<int, ObservableUserInfoDto>();
        ObsAllReleasesDictionary = new ConcurrentDictionary<int, ObservableReleaseDto>();
        ObsProjectsDictionary = new ConcurrentDictionary<int, ObservableProjectDto>();
        ObsAllMembershipRequestsDictionary = new ConcurrentDictionary<int, ObservableMembershipRequestDto>();
    }

    public ObservableCollection<ObservableMembershipRequestDto> MyCurrentMembershipRequests => _myCurrentMembershipRequests;

    public ObservableCollection<ObservableProjectDto> CurrentProjects => _currentProjects;

    /// <summary>
    /// Fetches the project list once, wraps each DTO, lists it, and indexes the project, its
    /// members, their user infos and its membership requests. Releases are not indexed here.
    /// </summary>
    public async Task LoadProjectsAsync()
    {
        // With a non-empty list the method returns at once, so calling it again only fetches anew
        // after Recycle.
        if (CurrentProjects.Count == 0)
        {
            // Throws if SetServerMethods has not been called yet.
            var projects = await GetAllProjects();
            
            
            foreach (var x in projects)
            {
                ObservableProjectDto e = new ObservableProjectDto(x);
                // A JoinedProject push handled while the list was loading has listed it already.
                if (!ListOnce(e)) continue;
                // This runs only for projects that ListOnce has just listed, so the cache entry
                // and the list entry are the same instance.
                ObsProjectsDictionary[e.ProjectID] = e;
                // Holds the project's monitor while its nested collections are walked.
                lock (e)
                {
                    foreach (ObservableProjectUserDto dto in e.ProjectUsers)
                    {
                        // The value is the wrapper's own project-user object, not a copy, so the
                        // cache and e.ProjectUsers share it.
                        ObsProjectUsersDictionary[dto.User.UserId] = dto;
                        ObsAllUserInfosDictionary[dto.User.UserId] = dto.User;
                    }

                    foreach (ObservableMembershipRequestDto dto in e.MembershipRequests)
                    {
                        // Requests are keyed by request id, so a later
                        // ReceiveOrUpdateProjectJoinRequest for the same id updates this instance
                        // in place.
                        ObsAllMembershipRequestsDictionary[dto.RequestID] = dto;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the project to CurrentProjects unless a project with its id is listed; false when it
    /// was. Locked, because the load and the hub's pushes run on different threads.
    /// </summary>
    private bool ListOnce(ObservableProjectDto project)
    {
        lock (CurrentProjects)
        {
            // A linear scan by id. With projects 3 and 7 listed, project 7 returns false and
            // project 9 is appended.
            if (CurrentProjects.Any(p => p.ProjectID == project.ProjectID)) return false;
            CurrentProjects.Add(project);
            return true;
        }
    }

    /// <summary>
    /// Runs GetUserInfo only when no user is cached, so a second call makes no server call.
    /// </summary>
    public async Task LoadUserAsync()
    {
        if (CurrentUser is null)
        {
           CurrentUser = new ObservableUserInfoDto(await GetUserInfo());
        }
    }

    /// <summary>
    /// Loads the user first and then the projects. Both steps need the server methods, so
    /// SetServerMethods must come before this call.
    /// </summary>
    public async Task LoadAsync()
    {
        await LoadUserAsync();
        await LoadProjectsAsync();
    }

    /// <summary>
    /// Merges a release into the cache. A null field in the incoming DTO leaves the cached value as
    /// it is. For example, a DTO with Version "2" and a null Description changes only Version. An
    /// unknown id adds a new wrapper.
    /// </summary>
    public void AddToOrUpdateDictionaries(ReleaseDto releaseDto)
    {
        ObservableReleaseDto currentRelease;
        ObsAllReleasesDictionary.TryGetValue(releaseDto.ReleaseId, out currentRelease);
        if (currentRelease is not null)
        {
            // A cached release never moves to another project. A DTO that disagrees with the
            // cached release's project id throws before any field is written.
            if (releaseDto.ProjectId != currentRelease.ReleaseProjectId)
            {
                throw new Exception("Fatal, impossible, unforgivable exception.");
            }
            if (releaseDto.ProjectName is not null) currentRelease.ProjectName = releaseDto.ProjectName;
            if (releaseDto.DisplayName is not null) currentRelease.DisplayName = releaseDto.DisplayName;
            if (releaseDto.Description is not null) currentRelease.Description = releaseDto.Description;
            if (releaseDto.Version is not null) currentRelease.Version = releaseDto.Version;
            if (releaseDto.ManifestPath is not null) currentRelease.ManifestPath = releaseDto.ManifestPath;
            if (releaseDto.RootPath is not null) currentRelease.AssetsRootPath = releaseDto.RootPath;
        }
        else
        {
            ObsAllReleasesDictionary[releaseDto.ReleaseId] = new(releaseDto);
        }
    }

    /// <summary>
    /// Same merge rule as for releases, keyed by userId. For example, a DTO with username "a" and a
    /// null bio renames the user and keeps the cached bio and picture.
    /// </summary>
    public void AddToOrUpdateDictionaries(UserInfoDto user)
    {
        ObservableUserInfoDto currentUser;
        ObsAllUserInfosDictionary.TryGetValue(user.userId, out currentUser);
        if (currentUser is not null)
        {
            if (user.profilePictureUrl is not null) currentUser.ProfilePictureUrl = user.profilePictureUrl;
            if (user.username is not null) currentUser.Username = user.username;
            if (user.bio is not null) currentUser.Bio = user.bio;
        }
        else
        {
            ObsAllUserInfosDictionary[user.userId] = new ObservableUserInfoDto(user);
        }
    }

    /// <summary>
    /// Description and StatusMessage are copied only when non-null. Status and RequestedRole are
    /// always overwritten. The requester is merged into the user cache afterwards, both for a new
    /// request and for an existing one.
    /// </summary>
    public void AddToOrUpdateDictionaries(MembershipRequestDto request)
    {
        ObservableMembershipRequestDto currentRequest;
        ObsAllMembershipRequestsDictionary.TryGetValue(request.RequestID, out currentRequest);
        if (currentRequest is not null)
        {
            if (request.RequestDescription is not null)
            {
                currentRequest.RequestDescription = request.RequestDescription;
            }

            currentRequest.Status = request.Status;

            if (request.StatusMessage is not null)
            {
                currentRequest.StatusMessage = request.StatusMessage;
            }

            currentRequest.RequestedRole = request.RequestedRole;
            
        }
        else
        {
            ObsAllMembershipRequestsDictionary[request.RequestID] = new ObservableMembershipRequestDto(request);
        }

        AddToOrUpdateDictionaries(request.RequesterUser);
    }

    /// <summary>
    /// Role and JoinedDate are overwritten on every call. The nested user is then merged into the
    /// user cache, so projectUser.user must not be null.
    /// </summary>
    public void AddToOrUpdateDictionaries(ProjectUserDto projectUser)
    {
        ObservableProjectUserDto currentProjUser;
        // The lookup uses the nested user's id alone, so a null user throws before anything is
        // changed.
        ObsProjectUsersDictionary.TryGetValue(projectUser.user.userId, out currentProjUser);
        if (currentProjUser is not null)
        {
            currentProjUser.Role = projectUser.role;
            currentProjUser.JoinedDate = projectUser.joinedDate;
        }
        else
        {
            ObsProjectUsersDictionary[projectUser.user.userId] = new ObservableProjectUserDto(projectUser);
        }
        AddToOrUpdateDictionaries(projectUser.user);
    }

    /// <summary>
    /// Merges the project and then each nested request and member. For a project that is already
    /// cached, the nested items go into the shared caches only; its own MembershipRequests and
    /// ProjectUsers collections are not changed here.
    /// </summary>
    public void AddToOrUpdateDictionaries(ProjectDto project)
    {
        ObservableProjectDto currentProj;
        ObsProjectsDictionary.TryGetValue(project.ProjectId, out currentProj);
        if (currentProj is not null)
        {
            if (project.Description is not null) currentProj.Description = project.Description;
            if (project.ProjectName is not null) currentProj.ProjectName = project.ProjectName;
            // A negative MembersCount in the DTO leaves the cached count unchanged, while 0 or
            // more replaces it.
            if (project.MembersCount >= 0) currentProj.MembersCount = project.MembersCount;
            // MyRole is copied on every merge, even when the DTO carries only partial data.
            currentProj.MyRole = project.MyRole;
        }
        else
        {
            ObsProjectsDictionary[project.ProjectId] = new ObservableProjectDto(project);
        }

        if (project.MembershipRequests is not null)
        {
            foreach (MembershipRequestDto request in project.MembershipRequests)
            {
                AddToOrUpdateDictionaries(request);
            }
        }

        if (project.ProjectUsers is not null)
        {
            foreach (ProjectUserDto projectUser in project.ProjectUsers)
            {
                AddToOrUpdateDictionaries(projectUser);
            }
        }
    }



    /// <summary>
    /// Hub push. It only merges into the caches and sends no message.
    /// </summary>
    public Task ReceiveProjectUpdates(ProjectDto Updates)
    {
        AddToOrUpdateDictionaries(Updates);

        return Task.CompletedTask;
    }

    public Task JoinedProject(ProjectDto project)
    {
        ProjectsUpdateMessage pMessage = new ProjectsUpdateMessage()
        {
            MessageType = ProjectsUpdateMessageType.AddedToProject,
            Project = project,
        };
        // The merge has to run before ListOnce, because the next line reads the project back from
        // ObsProjectsDictionary by id.
        AddToOrUpdateDictionaries(project);
        // The list entry is the instance held in ObsProjectsDictionary, so later
        // ReceiveProjectUpdates merges show up in CurrentProjects. A project already listed, e.g.
        // by a LoadProjectsAsync that ran while this push was on its way, is not listed again.
        ListOnce(ObsProjectsDictionary[project.ProjectId]);

        // Sent after listing, so recipients already find the project in CurrentProjects when they
        // handle the message.
        WeakReferenceMessenger.Default.Send(pMessage);

        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Hub push for the current user's own request. CurrentUser must already be loaded, or the id
    /// check throws a NullReferenceException.
    /// </summary>
    public async Task MyJoinRequestUpdated(MembershipRequestDto updatedRequest)
    {
        if (updatedRequest.RequesterUser.userId != CurrentUser.UserId)
        {
            throw new Exception("FATAL ERROR! THE SERVER SENT A MEMBERSHIP REQUEST UPDATE FROM ANOTHER USER!");
        }

        // The requester is replaced with the current user's DTO, so the merge below writes the
        // cached profile back into the user cache instead of whatever the server sent.
        updatedRequest.RequesterUser = CurrentUser.Dto;

        ObservableMembershipRequestDto currentRequest;
        ObsAllMembershipRequestsDictionary.TryGetValue(updatedRequest.RequestID, out currentRequest);
        // Only a request id that is not cached yet is added to MyCurrentMembershipRequests, so
        // repeated pushes for one request do not list it twice.
        if (currentRequest is null)
        {
            AddToOrUpdateDictionaries(updatedRequest);
            MyCurrentMembershipRequests.Add(ObsAllMembershipRequestsDictionary[updatedRequest.RequestID]);
        }
        else
        {
            // Unlike the general merge, these four fields are overwritten even when the pushed
            // value is null. RequestDescription is left as it is.
            currentRequest.Status = updatedRequest.Status;
            currentRequest.StatusMessage = updatedRequest.StatusMessage;
            currentRequest.RequestedRole = updatedRequest.RequestedRole;
            currentRequest.RequestedDate = updatedRequest.RequestedDate;
        }
        
        // Recipients get the raw DTO with the current user as requester, not the observable
        // wrapper.
        WeakReferenceMessenger.Default.Send(updatedRequest);
    }
    
    public async Task ProjectRoleUpdated(string? projectName, int projectID, ProjectRole oldRole, ProjectRole newRole)
    {
        // The cached project takes the new role, and the message names the project.
        ObsProjectsDictionary.TryGetValue(projectID, out var project);
        // When the project is not cached, nothing is changed, and the message below carries a DTO
        // built only from the pushed id and name.
        if (project is not null) project.MyRole = newRole;
        ProjectsUpdateMessage pMessage = new ProjectsUpdateMessage()
        {
            MessageType = ProjectsUpdateMessageType.ProjectRoleUpdated,
            Project = project?.Dto ?? new ProjectDto { ProjectId = projectID, ProjectName = projectName },
            oldRole = oldRole,
            updatedRole = newRole,
        };

        WeakReferenceMessenger.Default.Send(pMessage);
    }

    /// <summary>
    /// The project must be cached, or this throws before anything is changed. The containment check
    /// runs before the merge, because the merge adds the id: a new request 12 is appended to the
    /// project's MembershipRequests once, and a later push for 12 only updates it.
    /// </summary>
    public async Task ReceiveOrUpdateProjectJoinRequest(MembershipRequestDto request)
    {
        ObservableProjectDto currentProject;
        ObsProjectsDictionary.TryGetValue(request.ProjectID, out currentProject);
        if (currentProject is null)
        {
            throw new InvalidOperationException("This is an internal error and should be reported to the developer.");
        }
        bool UpdatingAJoinRequest = ObsAllMembershipRequestsDictionary.ContainsKey(request.RequestID);
        
        AddToOrUpdateDictionaries(request);

        if (!UpdatingAJoinRequest)
            currentProject.MembershipRequests.Add(ObsAllMembershipRequestsDictionary[request.RequestID]);

        WeakReferenceMessenger.Default.Send(request);
    }

    public async Task RemovedFromProject(string? projectName, int projectID, string? removerUsername, string? reason, bool isProjectDeleted)
    {
        // The project leaves the cache and the list, and the message names the project.
        ObsProjectsDictionary.TryRemove(projectID, out var removedProject);
        // TryRemove gives null for a project that was not cached, and then the list is left as it
        // is and the message falls back to the pushed id and name.
        if (removedProject is not null) CurrentProjects.Remove(removedProject);
        ProjectsUpdateMessage pMessage = new ProjectsUpdateMessage()
        {
            MessageType = ProjectsUpdateMessageType.RemovedFromProject,
            Project = removedProject?.Dto ?? new ProjectDto { ProjectId = projectID, ProjectName = projectName },
            Reason = reason,
            removedBy = removerUsername,
            isProjectDeleted = isProjectDeleted,
        };

        WeakReferenceMessenger.Default.Send(pMessage);
    }

    /// <summary>
    /// The payload is MessagePack-decoded as IStoryAction before sending. A decode failure throws,
    /// and no message is sent.
    /// </summary>
    public async Task StoryActionAdded(ProjectUserEntity user, byte[] action)
    {
        StoryActionUpdateMessage message = new()
        {
            User = user,
            StoryAction = MessagePackSerializer.Deserialize<IStoryAction>(action),
            MessageType = ActionUpdateMessageType.StoryActionAdded,
        };

        WeakReferenceMessenger.Default.Send(message);
    }

    public async Task StoryActionDeleted(ProjectUserEntity user, int actionId)
    {
        // The action is gone on the server, so recipients get an EmptyStoryAction that carries
        // only the id.
        StoryActionUpdateMessage message = new()
        {
            User = user,
            StoryAction = new EmptyStoryAction()
            {
                ActionID = actionId,
            },
            MessageType = ActionUpdateMessageType.StoryActionRemoved,
        };

        WeakReferenceMessenger.Default.Send(message);
    }

    /// <summary>
    /// Edit-lock notification from another user. Only the action id is known here, so it travels in
    /// an EmptyStoryAction.
    /// </summary>
    public async Task StoryActionEditBegan(ProjectUserEntity user, int actionId)
    {
        StoryActionUpdateMessage message = new()
        {
            User = user,
            StoryAction = new EmptyStoryAction()
            {
                ActionID = actionId,
            },
        MessageType = ActionUpdateMessageType.StoryActionEditBegan,
        };

        WeakReferenceMessenger.Default.Send(message);
    }

    /// <summary>
    /// Same shape as StoryActionEditBegan. Recipients tell the two apart by MessageType.
    /// </summary>
    public async Task StoryActionEditEnded(ProjectUserEntity user, int actionId)
    {
        StoryActionUpdateMessage message = new()
        {
            User = user,
            StoryAction = new EmptyStoryAction()
            {
                ActionID = actionId,
            },
            MessageType = ActionUpdateMessageType.StoryActionEditEnded,
        };

        WeakReferenceMessenger.Default.Send(message);
    }

    /// <summary>
    /// Like StoryActionAdded, the bytes are decoded here, and recipients receive the full action
    /// object.
    /// </summary>
    public async Task StoryActionUpdated(ProjectUserEntity user, byte[] action)
    {
        StoryActionUpdateMessage message = new()
        {
            User = user,
            StoryAction = MessagePackSerializer.Deserialize<IStoryAction>(action),
            MessageType = ActionUpdateMessageType.StoryActionUpdated
        };

        WeakReferenceMessenger.Default.Send(message);
    }

    /// <summary>
    /// Asset pushes bypass the caches entirely. The DTOs are forwarded unchanged with the project
    /// id and the member who made the change.
    /// </summary>
    public async Task StoryAssetAdded(ProjectUserDto user, int projectID, AssetInformationDto asset)
    {
        AssetUpdateMessage message = new AssetUpdateMessage()
        {
            AssetInfo = asset,
            MessageType = AssetUpdateMessageType.StoryAssetAdded,
            ModifiedBy = user,
            ProjectId = projectID,
        };
        
        WeakReferenceMessenger.Default.Send(message);
    }

    /// <summary>
    /// Same as StoryAssetAdded except for MessageType.
    /// </summary>
    public async Task StoryAssetUpdated(ProjectUserDto user, int projectID, AssetInformationDto asset)
    {
        AssetUpdateMessage message = new AssetUpdateMessage()
        {
            AssetInfo = asset,
            MessageType = AssetUpdateMessageType.StoryAssetUpdated,
            ModifiedBy = user,
            ProjectId = projectID,
        };
        
        WeakReferenceMessenger.Default.Send(message);
    }

    /// <summary>
    /// The project must be cached, or this throws. After the merge, the project's ProjectUsers list
    /// gets the instance stored in ObsProjectUsersDictionary, so later role merges show in the
    /// project too.
    /// </summary>
    public Task ReceiveNewUserJoinedProject(int projectId, ProjectUserDto newUser)
    {
        ObservableProjectDto currentProj;
        ObsProjectsDictionary.TryGetValue(projectId, out currentProj);
        if (currentProj is null)
        {
            throw new Exception("Fatal application logic error.");
        }
        
        AddToOrUpdateDictionaries(newUser);
        currentProj.ProjectUsers.Add(ObsProjectUsersDictionary[newUser.user.userId]);
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// The project is looked up by the release's own ProjectId. As with join requests, the
    /// containment check runs before the merge, so a release is appended to the project's Releases
    /// only on its first push.
    /// </summary>
    public async Task ProjectReleaseAddedOrUpdated(int projectId, ReleaseDto ReleaseInfo)
    {
        ObservableProjectDto currentProj;
        ObsProjectsDictionary.TryGetValue(ReleaseInfo.ProjectId, out currentProj);
        if (currentProj is null)
        {
            throw new InvalidOperationException("This is an internal error and should be reported to the developer.");
        }
        bool UpdatingAnObsRelease = ObsAllReleasesDictionary.ContainsKey(ReleaseInfo.ReleaseId);
        
        AddToOrUpdateDictionaries(ReleaseInfo);

        if (!UpdatingAnObsRelease)
            currentProj.Releases.Add(ObsAllReleasesDictionary[ReleaseInfo.ReleaseId]);
        
        // Recipients get the DTO as pushed, not the cached wrapper.
        WeakReferenceMessenger.Default.Send(ReleaseInfo);
        
    }
    
    /// <summary>
    /// The hub connection every outgoing call is forwarded to. It can be set only once per
    /// instance.
    /// </summary>
    private ISignalIRServer _ServerMethods;

    /// <summary>
    /// A second call throws even with the same instance, and Recycle does not clear the field, so
    /// one ProjectCenter stays tied to one connection.
    /// </summary>
    public void SetServerMethods(ISignalIRServer serverMethods)
    {
        if (_ServerMethods is not null) throw new InvalidOperationException("Server methods have already been set.");
        _ServerMethods = serverMethods;
    }

    /// <summary>
    /// Each outgoing method below follows this pattern: it throws a plain Exception while the
    /// server methods are unset and otherwise returns the server's task unchanged. With no path
    /// given, the action is added under "root".
    /// </summary>
    public Task<int> AddStoryAction(int projectID, string actionPath = "root")
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.AddStoryAction(projectID, actionPath);
    }

    public Task<int> AddStoryAsset(int projectID, AssetCreationRequestDto storyAssetInfo)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.AddStoryAsset(projectID, storyAssetInfo);
    }

    public Task ApproveJoinRequest(int requestID)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.ApproveJoinRequest(requestID);
    }

    public Task CreateProject(string projectName, string? ProjectDescription = null)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.CreateProject(projectName, ProjectDescription);
    }

    public Task DeleteProject(int projectID)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.DeleteProject(projectID);
    }

    public Task DeleteStoryAction(int projectID, int actionId)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.DeleteStoryAction(projectID, actionId);
    }

    public Task DeleteStoryAsset(int projectID, string assetKey)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.DeleteStoryAsset(projectID, assetKey);
    }

    public Task<IStoryAction> GetActionByID(int projectID, int actionId)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetActionByID(projectID, actionId);
    }

    public Task<List<IStoryAction>> GetActions(int projectID, int startActionId, int count)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetActions(projectID, startActionId, count);
    }

    public Task<List<IStoryAction>> GetActionsAfter(int projectID, int lastSeenActionId, int count)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetActionsAfter(projectID, lastSeenActionId, count);
    }

    public Task<List<IStoryAction>> GetActionsPaged(int projectID, int pageNumber, int countPerPage)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetActionsPaged(projectID, pageNumber, countPerPage);
    }

    public Task<List<IStoryAction>> GetAllActions(int projectID)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetAllActions(projectID);
    }
    public Task<IList<IStoryAsset>> GetAllAssets(int projectID)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetAllAssets(projectID);
    }

    public Task<IList<IStoryAsset>> GetAllAssetsSince(int projectID, DateTime Since)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetAllAssetsSince(projectID, Since);
    }

    /// <summary>
    /// LoadProjectsAsync calls this for its first fill of CurrentProjects.
    /// </summary>
    public Task<List<ProjectDto>> GetAllProjects()
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetAllProjects();
    }

    public Task<IList<IStoryAsset>> GetAssetsAfter(int projectID, int lastSeenAssetId, int count)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetAssetsAfter(projectID, lastSeenAssetId, count);
    }

    public Task<IList<IStoryAsset>> GetAssetsPaged(int projectID, int pageNumber, int assetsPerPage)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetAssetsPaged(projectID, pageNumber, assetsPerPage);
    }

    public Task<string?> GetBio()
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetBio();
    }

    public Task<List<MembershipRequestDto>> GetJoinRequests(int projectID)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetJoinRequests(projectID);
    }

    /// <summary>
    /// A cached project is answered from ObsProjectsDictionary without a server round trip. The
    /// server is asked only for ids that are not cached, and the null check still applies on a
    /// cache hit.
    /// </summary>
    public async Task<ProjectDto> GetProject(int projectID)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        if (ObsProjectsDictionary.ContainsKey(projectID)) return ObsProjectsDictionary[projectID].Dto;
        return await _ServerMethods.GetProject(projectID);
    }

    public Task<List<ProjectUserDto>> GetProjectMembers(int projectID, int Page, int CountPerPage)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetProjectMembers(projectID, Page, CountPerPage);
    }

    public Task<int> GetUserID()
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetUserID();
    }

    public Task<string?> GetUsername()
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetUsername();
    }

    public Task RequestToJoinProject(MembershipRequestDto request)
    {
        if(_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.RequestToJoinProject(request);
    }

    public Task JoinProjectGroup(int projectID)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.JoinProjectGroup(projectID);
    }

    public Task RejectJoinRequest(int requestID, string reason)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.RejectJoinRequest(requestID, reason);
    }

    public Task<bool> SetBio(string bio)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.SetBio(bio);
    }

    public Task StoryActionEditBegin(int projectID, int actionId)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.StoryActionEditBegin(projectID, actionId);
    }

    public Task StoryActionEditEnd(int projectID, int actionId)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.StoryActionEditEnd(projectID, actionId);
    }

    public Task TransferOwnership(int projectID, int newOwnerUserID)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.TransferOwnership(projectID, newOwnerUserID);
    }

    public Task UpdateMemberRole(int projectID, int userID, ProjectRole newRole)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.UpdateMemberRole(projectID, userID, newRole);
    }

    public Task<bool> UpdatePassword(string currentPassword, string newPassword, bool LogOutAll = false)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.UpdatePassword(currentPassword, newPassword, LogOutAll);
    }

    /// <summary>
    /// The action is passed on as bytes exactly as given, with no encoding step here, unlike the
    /// incoming pushes, which are decoded.
    /// </summary>
    public Task UpdateStoryAction(int projectID, byte[] action)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.UpdateStoryAction(projectID, action);
    }

    public Task UpdateStoryAsset(int projectID, AssetCreationRequestDto storyAssetInfo)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.UpdateStoryAsset(projectID, storyAssetInfo);
    }

    public Task<string> UpdateUsername(string currentPassword)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.UpdateUsername(currentPassword);
    }

    /// <summary>
    /// LoadUserAsync wraps the result of this call in CurrentUser.
    /// </summary>
    public Task<UserInfoDto> GetUserInfo()
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetUserInfo();
    }

    public Task<IList<AssetInformationDto>> GetAssetsInPath(int projectID, string Path)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetAssetsInPath(projectID, Path);
    }

    public Task CreateRelease(int projectID, CreateReleaseRequestDto request)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.CreateRelease(projectID, request);
    }

    public Task CreateGameClientToken(int projectID, GameClientTokenCreationRequestDto gameClientTokenCreationRequest)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.CreateGameClientToken(projectID, gameClientTokenCreationRequest);
    }

    public Task<IList<AssetInformationDto>> GetAssetsInPathFilterBy(int projectID, string RootPath, string Query)
    {
        if (_ServerMethods is null) throw new Exception("Server methods are not yet available.");
        return _ServerMethods.GetAssetsInPathFilterBy(projectID, RootPath, Query);
    }
}
