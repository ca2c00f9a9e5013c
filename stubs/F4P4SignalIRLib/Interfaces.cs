// Stand-in for the maker's client/server library: the hub contract. ISignalIRServer is what the
// client calls on the server; ISignalIRClient is what the server pushes to the client.
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib.Entities;
using F4P4SignalIRLib.Models.DTO;
using F4P4StoryLib.StoryLibExternal.Action.Interfaces;
using F4P4StoryLib.StoryLibExternal.Asset.Interfaces;

namespace F4P4SignalIRLib;

public interface ISignalIRServer
{
    Task<int> AddStoryAction(int projectID, string actionPath);
    Task<int> AddStoryAsset(int projectID, AssetCreationRequestDto storyAssetInfo);
    Task ApproveJoinRequest(int requestID);
    Task CreateProject(string projectName, string? ProjectDescription);
    Task DeleteProject(int projectID);
    Task DeleteStoryAction(int projectID, int actionId);
    Task DeleteStoryAsset(int projectID, string assetKey);
    Task<IStoryAction> GetActionByID(int projectID, int actionId);
    Task<List<IStoryAction>> GetActions(int projectID, int startActionId, int count);
    Task<List<IStoryAction>> GetActionsAfter(int projectID, int lastSeenActionId, int count);
    Task<List<IStoryAction>> GetActionsPaged(int projectID, int pageNumber, int countPerPage);
    Task<List<IStoryAction>> GetAllActions(int projectID);
    Task<IList<IStoryAsset>> GetAllAssets(int projectID);
    Task<IList<IStoryAsset>> GetAllAssetsSince(int projectID, DateTime Since);
    Task<List<ProjectDto>> GetAllProjects();
    Task<IList<IStoryAsset>> GetAssetsAfter(int projectID, int lastSeenAssetId, int count);
    Task<IList<IStoryAsset>> GetAssetsPaged(int projectID, int pageNumber, int assetsPerPage);
    Task<string?> GetBio();
    Task<List<MembershipRequestDto>> GetJoinRequests(int projectID);
    Task<ProjectDto> GetProject(int projectID);
    Task<List<ProjectUserDto>> GetProjectMembers(int projectID, int Page, int CountPerPage);
    Task<int> GetUserID();
    Task<string?> GetUsername();
    Task RequestToJoinProject(MembershipRequestDto request);
    Task JoinProjectGroup(int projectID);
    Task RejectJoinRequest(int requestID, string reason);
    Task<bool> SetBio(string bio);
    Task StoryActionEditBegin(int projectID, int actionId);
    Task StoryActionEditEnd(int projectID, int actionId);
    Task TransferOwnership(int projectID, int newOwnerUserID);
    Task UpdateMemberRole(int projectID, int userID, ProjectRole newRole);
    Task<bool> UpdatePassword(string currentPassword, string newPassword, bool LogOutAll);
    Task UpdateStoryAction(int projectID, byte[] action);
    Task UpdateStoryAsset(int projectID, AssetCreationRequestDto storyAssetInfo);
    Task<string> UpdateUsername(string currentPassword);
    Task<UserInfoDto> GetUserInfo();
    Task<IList<AssetInformationDto>> GetAssetsInPath(int projectID, string Path);
    Task CreateRelease(int projectID, CreateReleaseRequestDto request);
    Task CreateGameClientToken(int projectID, GameClientTokenCreationRequestDto gameClientTokenCreationRequest);
    Task<IList<AssetInformationDto>> GetAssetsInPathFilterBy(int projectID, string RootPath, string Query);
}

public interface ISignalIRClient
{
    Task ReceiveProjectUpdates(ProjectDto Updates);
    Task JoinedProject(ProjectDto project);
    Task MyJoinRequestUpdated(MembershipRequestDto updatedRequest);
    Task ProjectRoleUpdated(string? projectName, int projectID, ProjectRole oldRole, ProjectRole newRole);
    Task ReceiveOrUpdateProjectJoinRequest(MembershipRequestDto request);
    Task RemovedFromProject(string? projectName, int projectID, string? removerUsername, string? reason, bool isProjectDeleted);
    Task StoryActionAdded(ProjectUserEntity user, byte[] action);
    Task StoryActionDeleted(ProjectUserEntity user, int actionId);
    Task StoryActionEditBegan(ProjectUserEntity user, int actionId);
    Task StoryActionEditEnded(ProjectUserEntity user, int actionId);
    Task StoryActionUpdated(ProjectUserEntity user, byte[] action);
    Task StoryAssetAdded(ProjectUserDto user, int projectID, AssetInformationDto asset);
    Task StoryAssetUpdated(ProjectUserDto user, int projectID, AssetInformationDto asset);
    Task ReceiveNewUserJoinedProject(int projectId, ProjectUserDto newUser);
    Task ProjectReleaseAddedOrUpdated(int projectId, ReleaseDto ReleaseInfo);
}
