using F4P4SignalIRLib;
using F4P4SignalIRLib.DTOs;
using Microsoft.AspNetCore.SignalR;

namespace ProjectStoryBinMaker.Tests;

/// <summary>The story server's rules, through the app's own UserService and ProjectCenter.</summary>
public class ServerRulesTests
{
    [Fact]
    public async Task Logins_are_refused_for_an_unknown_user_a_wrong_password_and_a_stale_refresh_token()
    {
        await using var session = await AppSession.StartAsync();
        var ann = await session.OtherUserAsync("ann");

        Assert.Equal(LoginResult.Failed_Username, await ann.PasswordLogin(new UserLoginDto("nobody", "pw")));
        Assert.Equal(LoginResult.Failed_Password, await ann.PasswordLogin(new UserLoginDto("ann", "wrong")));
        var stale = ann.RefreshToken;
        Assert.Equal(LoginResult.Success, await ann.RefreshTokenLogin(new TokenRequestDto { Username = "ann", RefreshToken = stale }));
        Assert.Equal(LoginResult.Failed_TokenProblem, await ann.RefreshTokenLogin(new TokenRequestDto { Username = "ann", RefreshToken = stale }));
        session.State.RefreshTokenLifetime = TimeSpan.FromSeconds(-1);
        Assert.Equal(LoginResult.Success, await ann.PasswordLogin(new UserLoginDto("ann", "pw")));
        Assert.Equal(LoginResult.Failed_ExpiredToken, await ann.RefreshTokenLogin(new TokenRequestDto { Username = "ann", RefreshToken = ann.RefreshToken }));
    }

    [Fact]
    public async Task Join_requests_are_refused_for_an_unknown_project_and_for_a_member()
    {
        await using var session = await AppSession.StartAsync();
        var ann = await session.OtherUserAsync("ann");
        var projectId = await session.CreateProjectAsync(ann);

        await Assert.ThrowsAsync<HubException>(() => ann.ProjectCenter.RequestToJoinProject(new() { ProjectID = 999 }));
        await Assert.ThrowsAsync<HubException>(() => ann.ProjectCenter.RequestToJoinProject(new() { ProjectID = projectId }));
        Assert.Empty(session.State.Requests);
    }

    [Fact]
    public async Task A_request_is_settled_once_and_only_by_the_creator()
    {
        await using var session = await AppSession.StartAsync();
        var ann = await session.OtherUserAsync("ann");
        var bob = await session.OtherUserAsync("bob");
        await bob.ProjectCenter.RequestToJoinProject(new() { ProjectID = await session.CreateProjectAsync(ann), RequestedRole = ProjectRole.Viewer });
        var requestId = session.State.Requests[0].RequestID;

        await Assert.ThrowsAsync<HubException>(() => bob.ProjectCenter.ApproveJoinRequest(requestId));
        await ann.ProjectCenter.RejectJoinRequest(requestId, "full");
        await Assert.ThrowsAsync<HubException>(() => ann.ProjectCenter.ApproveJoinRequest(requestId));

        Assert.Equal((ProjectMembershipRequestStatus.Rejected, "full"), (session.State.Requests[0].Status, session.State.Requests[0].StatusMessage));
        Assert.Single(session.State.Projects[0].Members);
    }

    [Fact]
    public async Task Project_methods_refuse_a_caller_who_is_not_a_member()
    {
        await using var session = await AppSession.StartAsync();
        var ann = await session.OtherUserAsync("ann");
        var bob = await session.OtherUserAsync("bob");
        var projectId = await session.CreateProjectAsync(ann);

        await Assert.ThrowsAsync<HubException>(() => bob.ProjectCenter.GetAssetsInPath(projectId, "/"));
        await Assert.ThrowsAsync<HubException>(() => bob.ProjectCenter.AddStoryAsset(projectId, new() { LogicalAssetPath = "/x" }));
        await Assert.ThrowsAsync<HubException>(() => bob.ProjectCenter.CreateGameClientToken(projectId, new() { TokenName = "t" }));
        Assert.Empty(session.State.Assets);
        Assert.Empty(session.State.GameClientTokens);
    }
}
