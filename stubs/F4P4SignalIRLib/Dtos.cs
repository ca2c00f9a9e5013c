// Stand-in for the maker's client/server library: the data carried over HTTP and the hub.
using F4P4SignalIRLib.Models.DTO;
using F4P4StoryLib.StoryLibExternal.Asset;

namespace F4P4SignalIRLib.Models.DTO
{
    public class UserInfoDto
    {
        public int userId { get; set; }
        public string username { get; set; }
        public string? bio { get; set; }
        public string? profilePictureUrl { get; set; }
    }

    public class ProjectUserDto
    {
        public int projectId { get; set; }
        public UserInfoDto user { get; set; }
        public ProjectRole role { get; set; }
        public DateTime joinedDate { get; set; }
    }

    public class MembershipRequestDto
    {
        public int RequestID { get; set; }
        public int ProjectID { get; set; }
        public int RequesterUserID { get; set; }
        public UserInfoDto RequesterUser { get; set; }
        public DateTime RequestedDate { get; set; }
        public string? RequestDescription { get; set; }
        public ProjectRole RequestedRole { get; set; }
        public ProjectMembershipRequestStatus Status { get; set; }
        public string? StatusMessage { get; set; }
    }

    public class ProjectDto
    {
        public int ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string? Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime JoinedDate { get; set; }
        public ProjectRole MyRole { get; set; }
        public int MembersCount { get; set; } = -1;
        public List<ProjectUserDto> ProjectUsers { get; set; } = new();
        public List<MembershipRequestDto> MembershipRequests { get; set; } = new();
    }
}

namespace F4P4SignalIRLib.DTOs
{
    public class ReleaseDto
    {
        public int ReleaseId { get; set; }
        public int ProjectId { get; set; }
        public string? ProjectName { get; set; }
        public string? DisplayName { get; set; }
        public string? Description { get; set; }
        public string? Version { get; set; }
        public string? ManifestPath { get; set; }
        public string? RootPath { get; set; }
    }

    public class CreateReleaseRequestDto
    {
    }

    public class AssetInformationDto
    {
        public int AssetId { get; set; }
        public int ProjectId { get; set; }
        public string Uri { get; set; }
        public StoryAssetType Type { get; set; }
        public string LogicalPath { get; set; }
        public string? ContentType { get; set; }
        public string? ThumbnailUri { get; set; }
    }

    public class AssetCreationRequestDto
    {
        public StoryAssetType AssetType { get; set; }
        public string LogicalAssetPath { get; set; }
    }

    public class GameClientTokenCreationRequestDto
    {
        public string TokenName { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    public class TokenRequestDto
    {
        public string Username { get; set; }
        public string RefreshToken { get; set; }
    }

    public class UserLoginDto
    {
        public UserLoginDto() { }
        public UserLoginDto(string username, string password) { Username = username; Password = password; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class UserRegistrationDto
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class LoginResultDto
    {
        public LoginResult Result { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime AccessTokenExpiration { get; set; }
    }

    public class FileTransferProgressInfo
    {
        public long BytesTransferred { get; set; }
        public long TotalBytes { get; set; }
        public FileTransferStatus Status { get; set; }
    }
}

namespace F4P4SignalIRLib.Entities
{
    public class ProjectEntity
    {
        public int ProjectId { get; set; }
        public string Name { get; set; }
        public DateTime CreatedDate { get; set; }
    }

    public class ProjectUserEntity
    {
        public ProjectEntity Project { get; set; }
        public ProjectRole Role { get; set; }
        public DateTime JoinedDate { get; set; }
    }
}

namespace F4P4SignalIRLib.Exceptions
{
    public class LoginExpiredException : Exception
    {
        public LoginExpiredException(string message) : base(message) { }
    }
}
