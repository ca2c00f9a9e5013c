// Story server stand-in: the hub methods of ISignalIRServer that the app's jobs call, and the pushes
// they send to ISignalIRClient. A join request is refused from a member; every other project method
// refuses a caller who is not a member, and only the creator settles join requests.
using F4P4SignalIRLib;
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib.Models.DTO;
using Microsoft.AspNetCore.SignalR;

namespace StoryServer;

public class ClientHub(StoryState state) : Hub
{
    private int Me => int.Parse(Context.UserIdentifier!);

    private Task Push(int userId, string method, params object?[] args)
        => Clients.User(userId.ToString()).SendCoreAsync(method, args);

    private Project MemberProject(int projectId)
    {
        var project = state.Projects.FirstOrDefault(p => p.Id == projectId) ?? throw new HubException("No such project.");
        if (project.MemberOf(Me) is null) throw new HubException("You are not a member of this project.");
        return project;
    }

    /// <summary>The request, if the caller is its project's Creator and it is still Pending.</summary>
    private (MembershipRequestDto Request, Project Project) RequestToSettle(int requestId)
    {
        var request = state.Requests.FirstOrDefault(r => r.RequestID == requestId) ?? throw new HubException("No such request.");
        var project = MemberProject(request.ProjectID);
        if (project.MemberOf(Me)!.Role != ProjectRole.Creator) throw new HubException("Only the project's creator settles join requests.");
        if (request.Status != ProjectMembershipRequestStatus.Pending) throw new HubException("This request is already settled.");
        return (request, project);
    }

    public UserInfoDto GetUserInfo()
    {
        lock (state.Lock) return state.Users.First(u => u.Id == Me).Info;
    }

    public List<ProjectDto> GetAllProjects()
    {
        lock (state.Lock)
            return state.Projects.Where(p => p.MemberOf(Me) is not null).Select(p => state.ProjectDtoFor(p, Me)).ToList();
    }

    public async Task CreateProject(string projectName, string? ProjectDescription)
    {
        if (string.IsNullOrWhiteSpace(projectName)) throw new HubException("A project needs a name.");
        ProjectDto created;
        lock (state.Lock)
        {
            var project = new Project { Id = state.NextId(), Name = projectName, Description = ProjectDescription, CreatedDate = DateTime.UtcNow };
            project.Members.Add(new Member { UserId = Me, Role = ProjectRole.Creator, JoinedDate = DateTime.UtcNow });
            state.Projects.Add(project);
            created = state.ProjectDtoFor(project, Me);
        }
        await Push(Me, nameof(ISignalIRClient.JoinedProject), created);
    }

    public async Task RequestToJoinProject(MembershipRequestDto request)
    {
        MembershipRequestDto stored;
        int creator;
        lock (state.Lock)
        {
            var project = state.Projects.FirstOrDefault(p => p.Id == request.ProjectID) ?? throw new HubException("No such project.");
            if (project.MemberOf(Me) is not null) throw new HubException("You are already a member of this project.");
            stored = new MembershipRequestDto
            {
                RequestID = state.NextId(),
                ProjectID = project.Id,
                RequesterUserID = Me,
                RequestedDate = DateTime.UtcNow,
                RequestDescription = request.RequestDescription,
                RequestedRole = request.RequestedRole,
                Status = ProjectMembershipRequestStatus.Pending,
            };
            state.Requests.Add(stored);
            stored = state.Copy(stored);
            creator = project.Members.First(m => m.Role == ProjectRole.Creator).UserId;
        }
        await Push(creator, nameof(ISignalIRClient.ReceiveOrUpdateProjectJoinRequest), stored);
        await Push(Me, nameof(ISignalIRClient.MyJoinRequestUpdated), stored);
    }

    public async Task ApproveJoinRequest(int requestID)
    {
        MembershipRequestDto settled;
        ProjectUserDto newMember;
        ProjectDto joined;
        lock (state.Lock)
        {
            var (request, project) = RequestToSettle(requestID);
            request.Status = ProjectMembershipRequestStatus.Approved;
            var member = new Member { UserId = request.RequesterUserID, Role = request.RequestedRole, JoinedDate = DateTime.UtcNow };
            project.Members.Add(member);
            settled = state.Copy(request);
            newMember = state.MemberDto(project, member);
            joined = state.ProjectDtoFor(project, request.RequesterUserID);
        }
        await Push(Me, nameof(ISignalIRClient.ReceiveOrUpdateProjectJoinRequest), settled);
        await Push(Me, nameof(ISignalIRClient.ReceiveNewUserJoinedProject), settled.ProjectID, newMember);
        await Push(settled.RequesterUserID, nameof(ISignalIRClient.JoinedProject), joined);
        await Push(settled.RequesterUserID, nameof(ISignalIRClient.MyJoinRequestUpdated), settled);
    }

    public async Task RejectJoinRequest(int requestID, string reason)
    {
        MembershipRequestDto settled;
        lock (state.Lock)
        {
            var (request, _) = RequestToSettle(requestID);
            request.Status = ProjectMembershipRequestStatus.Rejected;
            request.StatusMessage = reason;
            settled = state.Copy(request);
        }
        await Push(Me, nameof(ISignalIRClient.ReceiveOrUpdateProjectJoinRequest), settled);
        await Push(settled.RequesterUserID, nameof(ISignalIRClient.MyJoinRequestUpdated), settled);
    }

    public async Task<int> AddStoryAsset(int projectID, AssetCreationRequestDto storyAssetInfo)
    {
        AssetInformationDto asset;
        ProjectUserDto creator;
        List<string> members;
        lock (state.Lock)
        {
            var project = MemberProject(projectID);
            try
            {
                asset = state.AddAsset(projectID, storyAssetInfo.LogicalAssetPath, storyAssetInfo.AssetType, null, []);
            }
            catch (InvalidOperationException ex)
            {
                throw new HubException(ex.Message);
            }
            creator = state.MemberDto(project, project.MemberOf(Me)!);
            members = project.Members.Select(m => m.UserId.ToString()).ToList();
        }
        await Clients.Users(members).SendAsync(nameof(ISignalIRClient.StoryAssetAdded), creator, projectID, asset);
        return asset.AssetId;
    }

    public IList<AssetInformationDto> GetAssetsInPath(int projectID, string Path)
    {
        lock (state.Lock)
        {
            MemberProject(projectID);
            return state.Assets.Select(a => a.Info)
                .Where(a => a.ProjectId == projectID && StoryState.ParentOf(a.LogicalPath) == Path).ToList();
        }
    }

    public IList<AssetInformationDto> GetAssetsInPathFilterBy(int projectID, string RootPath, string Query)
    {
        var prefix = RootPath.EndsWith('/') ? RootPath : RootPath + "/";
        lock (state.Lock)
        {
            MemberProject(projectID);
            return state.Assets.Select(a => a.Info)
                .Where(a => a.ProjectId == projectID && a.LogicalPath.StartsWith(prefix)
                            && a.LogicalPath[(a.LogicalPath.LastIndexOf('/') + 1)..].Contains(Query ?? "", StringComparison.OrdinalIgnoreCase))
                .ToList();
        }
    }

    public void CreateGameClientToken(int projectID, GameClientTokenCreationRequestDto gameClientTokenCreationRequest)
    {
        lock (state.Lock)
        {
            MemberProject(projectID);
            state.GameClientTokens.Add((projectID, Me, gameClientTokenCreationRequest, Guid.NewGuid().ToString("N")));
        }
    }
}
