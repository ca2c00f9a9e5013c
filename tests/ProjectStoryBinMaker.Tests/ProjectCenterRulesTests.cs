/*
 * Calls ProjectCenter's push handlers directly with hand-built DTOs and checks how each one merges
 * into the cached collections and dictionaries. A partial update keeps cached fields, and repeated
 * requests or releases update in place. A removal empties both the list and the dictionary, and
 * pushes for an unknown project throw without leaving entries behind. No server or app runs; each
 * test builds its own ProjectCenter.
 */
using F4P4SignalIRLib;
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib.Models.DTO;
using CommunityToolkit.Mvvm.Messaging;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Model.WRMessages;
using ProjectStoryBinMaker.Services;

namespace ProjectStoryBinMaker.Tests;

/// <summary>The merge rules that ProjectCenter's pushes rest on, without a server.</summary>
public class ProjectCenterRulesTests
{
    /// <summary>
    /// Ann's user id 1 is the requester in Request and the CurrentUser set in the last test, so her
    /// updates are accepted.
    /// </summary>
    private static readonly UserInfoDto Ann = new() { userId = 1, username = "ann" };

    /// <summary>
    /// Project 7 starts with "old" and one member; Request always uses request id 3 on project 7,
    /// so repeated calls hit the same entry.
    /// </summary>
    private static ProjectDto Project(int id = 7) => new() { ProjectId = id, ProjectName = "Tales", Description = "old", MembersCount = 1 };

    private static MembershipRequestDto Request(ProjectMembershipRequestStatus status, string? message = null)
        => new() { RequestID = 3, ProjectID = 7, RequesterUserID = 1, RequesterUser = Ann, Status = status, StatusMessage = message };

    [Fact]
    public async Task A_project_merge_keeps_the_cached_fields_a_partial_update_omits()
    {
        var center = new ProjectCenter();
        await center.JoinedProject(Project());

        // A null name and a member count of -1 are treated as not sent: "Tales" and 1 stay, while
        // "new" replaces "old".
        await center.ReceiveProjectUpdates(new ProjectDto { ProjectId = 7, ProjectName = null, Description = "new", MembersCount = -1, ProjectUsers = null, MembershipRequests = null });

        var project = Assert.Single(center.CurrentProjects);
        Assert.Equal(("Tales", "new", 1), (project.ProjectName, project.Description, project.MembersCount));
    }

    [Fact]
    public async Task A_repeated_join_request_is_listed_once_and_updated()
    {
        var center = new ProjectCenter();
        await center.JoinedProject(Project());

        await center.ReceiveOrUpdateProjectJoinRequest(Request(ProjectMembershipRequestStatus.Pending));
        // The second call reuses RequestID 3, so the entry is updated rather than listed twice.
        await center.ReceiveOrUpdateProjectJoinRequest(Request(ProjectMembershipRequestStatus.Rejected, "no"));

        var request = Assert.Single(center.CurrentProjects[0].MembershipRequests);
        Assert.Equal((ProjectMembershipRequestStatus.Rejected, "no"), (request.Status, request.StatusMessage));
    }

    [Fact]
    public async Task A_release_is_appended_once_and_merged_after()
    {
        var center = new ProjectCenter();
        await center.JoinedProject(Project());

        await center.ProjectReleaseAddedOrUpdated(7, new ReleaseDto { ReleaseId = 2, ProjectId = 7, Version = "1.0", DisplayName = "First" });
        // The second release omits DisplayName, so "First" is kept while the version becomes
        // "1.1".
        await center.ProjectReleaseAddedOrUpdated(7, new ReleaseDto { ReleaseId = 2, ProjectId = 7, Version = "1.1" });

        var release = Assert.Single(center.CurrentProjects[0].Releases);
        Assert.Equal(("1.1", "First"), (release.Version, release.DisplayName));
    }

    [Fact]
    public async Task A_role_change_and_a_removal_update_the_cached_project_and_name_it()
    {
        var center = new ProjectCenter();
        await center.JoinedProject(Project());
        var sent = new List<ProjectsUpdateMessage>();
        var recipient = new object();
        // Messages are gathered under a plain recipient object that is unregistered right after
        // the two calls.
        WeakReferenceMessenger.Default.Register<ProjectsUpdateMessage>(recipient, (_, m) => sent.Add(m));

        await center.ProjectRoleUpdated("Tales", 7, ProjectRole.Writer, ProjectRole.Artist);
        await center.RemovedFromProject("Tales", 7, "bob", "gone", false);
        WeakReferenceMessenger.Default.Unregister<ProjectsUpdateMessage>(recipient);

        // The first message carries the new role, and both messages name project 7; the removal
        // then empties the list and the dictionary.
        Assert.Equal(ProjectRole.Artist, sent[0].Project.MyRole);
        Assert.Equal([7, 7], sent.Select(m => m.Project.ProjectId));
        Assert.Empty(center.CurrentProjects);
        Assert.Empty(center.ObsProjectsDictionary);
    }

    [Fact]
    public async Task Pushes_for_an_unknown_project_throw_before_any_change()
    {
        var center = new ProjectCenter();

        await Assert.ThrowsAsync<InvalidOperationException>(() => center.ReceiveOrUpdateProjectJoinRequest(Request(ProjectMembershipRequestStatus.Pending)));
        // ThrowsAsync requires the exact type, so this push must throw a plain Exception while the
        // other two throw InvalidOperationException.
        await Assert.ThrowsAsync<Exception>(() => center.ReceiveNewUserJoinedProject(7, new ProjectUserDto { projectId = 7, user = Ann }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => center.ProjectReleaseAddedOrUpdated(7, new ReleaseDto { ReleaseId = 2, ProjectId = 7 }));

        // The dictionaries stay empty, so each throw happens before anything is inserted.
        Assert.Empty(center.ObsAllMembershipRequestsDictionary);
        Assert.Empty(center.ObsProjectUsersDictionary);
        Assert.Empty(center.ObsAllReleasesDictionary);
    }

    [Fact]
    public async Task My_join_request_update_is_refused_for_another_user_and_merged_for_me()
    {
        // The current user is bob, id 2, while the request names requester 1, so the update is
        // refused and nothing is listed.
        var center = new ProjectCenter { CurrentUser = new ObservableUserInfoDto(new UserInfoDto { userId = 2, username = "bob" }) };

        await Assert.ThrowsAsync<Exception>(() => center.MyJoinRequestUpdated(Request(ProjectMembershipRequestStatus.Pending)));
        Assert.Empty(center.MyCurrentMembershipRequests);

        center.CurrentUser = new ObservableUserInfoDto(Ann);
        await center.MyJoinRequestUpdated(Request(ProjectMembershipRequestStatus.Pending, "why"));
        await center.MyJoinRequestUpdated(Request(ProjectMembershipRequestStatus.Approved));
        var mine = Assert.Single(center.MyCurrentMembershipRequests);
        // The second update carries no StatusMessage, and the merged entry ends with null, unlike
        // the project merge, which keeps omitted fields.
        Assert.Equal((ProjectMembershipRequestStatus.Approved, null), (mine.Status, mine.StatusMessage));
    }
}
