// Story server stand-in: everything the server knows, kept in memory for the life of the process.
// All reads and writes go through Lock.
using F4P4SignalIRLib;
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib.Models.DTO;
using F4P4StoryLib.StoryLibExternal.Asset;

namespace StoryServer;

public class User
{
    public int Id;
    public string Name;
    public string Password;
    public string RefreshToken;
    public DateTime RefreshTokenExpiration;
    public UserInfoDto Info => new() { userId = Id, username = Name };
}

public class Member
{
    public int UserId;
    public ProjectRole Role;
    public DateTime JoinedDate;
}

public class Project
{
    public int Id;
    public string Name;
    public string Description;
    public DateTime CreatedDate;
    public List<Member> Members = new();
    public Member? MemberOf(int userId) => Members.FirstOrDefault(m => m.UserId == userId);
}

public class Asset
{
    public AssetInformationDto Info;
    public byte[] Content = [];
}

public class StoryState
{
    public object Lock { get; } = new();
    public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);
    public TimeSpan RefreshTokenLifetime { get; } = TimeSpan.FromDays(30);

    public List<User> Users { get; } = new();
    public Dictionary<string, (int UserId, DateTime Expiration)> AccessTokens { get; } = new();
    public List<Project> Projects { get; } = new();
    public List<MembershipRequestDto> Requests { get; } = new();
    public List<Asset> Assets { get; } = new();
    public List<(int ProjectId, int UserId, GameClientTokenCreationRequestDto Request, string Token)> GameClientTokens { get; } = new();

    private int _nextId;
    public int NextId() => ++_nextId;

    public User? FindUser(string name) => Users.FirstOrDefault(u => u.Name == name);

    public ProjectUserDto MemberDto(Project project, Member member) => new()
    {
        projectId = project.Id,
        user = Users.First(u => u.Id == member.UserId).Info,
        role = member.Role,
        joinedDate = member.JoinedDate,
    };

    /// <summary>
    /// The project as a member sees it; only its Creator gets the join requests to settle.
    /// </summary>
    public ProjectDto ProjectDtoFor(Project project, int userId)
    {
        var me = project.MemberOf(userId)!;
        return new ProjectDto
        {
            ProjectId = project.Id,
            ProjectName = project.Name,
            Description = project.Description,
            CreatedDate = project.CreatedDate,
            JoinedDate = me.JoinedDate,
            MyRole = me.Role,
            MembersCount = project.Members.Count,
            ProjectUsers = project.Members.Select(m => MemberDto(project, m)).ToList(),
            MembershipRequests = me.Role == ProjectRole.Creator
                ? Requests.Where(r => r.ProjectID == project.Id).Select(Copy).ToList()
                : new(),
        };
    }

    public MembershipRequestDto Copy(MembershipRequestDto r) => new()
    {
        RequestID = r.RequestID,
        ProjectID = r.ProjectID,
        RequesterUserID = r.RequesterUserID,
        RequesterUser = Users.First(u => u.Id == r.RequesterUserID).Info,
        RequestedDate = r.RequestedDate,
        RequestDescription = r.RequestDescription,
        RequestedRole = r.RequestedRole,
        Status = r.Status,
        StatusMessage = r.StatusMessage,
    };

    /// <summary>"/a/b" is in "/a"; "/a" is in "/".</summary>
    public static string ParentOf(string path)
    {
        var index = path.LastIndexOf('/');
        return index <= 0 ? "/" : path[..index];
    }

    public AssetInformationDto AddAsset(int projectId, string path, StoryAssetType type, string? contentType, byte[] content)
    {
        if (!path.StartsWith('/') || path.EndsWith('/') || Assets.Any(a => a.Info.ProjectId == projectId && a.Info.LogicalPath == path))
            throw new InvalidOperationException($"The path {path} is not free.");
        var info = new AssetInformationDto
        {
            AssetId = NextId(),
            ProjectId = projectId,
            Uri = Guid.NewGuid().ToString("N"),
            Type = type,
            LogicalPath = path,
            ContentType = contentType,
        };
        Assets.Add(new Asset { Info = info, Content = content });
        return info;
    }
}
