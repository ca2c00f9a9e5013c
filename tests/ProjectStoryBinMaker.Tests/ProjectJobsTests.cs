/*
 * Covers an opened project. One helper logs ann in, creates "Tales" with a description and opens
 * it from the home list, ending on the project shell's overview page. Another has bob ask to join
 * through his own UserService and waits until ann's overview lists the request. Tests check the
 * shell and overview contents, and accepting and rejecting requests, with both users' views
 * updated through pushes. They also check what the shell and overview do when no project is open.
 */
using F4P4SignalIRLib;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.Shells.ViewModels;
using ProjectStoryBinMaker.View.ProjectPage;
using ProjectStoryBinMaker.ViewModel.Controls;
using ProjectStoryBinMaker.ViewModel.ProjectPage;

namespace ProjectStoryBinMaker.Tests;

public class ProjectJobsTests
{
    /// <summary>Logs ann in, has her create a project and opens it from the home list.</summary>
    private static async Task<AppSession> OpenProjectAsync()
    {
        var session = await AppSession.StartAsync();
        await session.LogInAsync("ann");
        await session.CreateProjectAsync(session.UserService, description: "old stories");
        // Opening the project switches the window to the project shell, so the helper waits for
        // its overview page.
        await session.Resolve<ProjectsListViewModel>().OpenProject(session.UserService.ProjectCenter.CurrentProjects[0]);
        await session.Until(() => session.Shell.CurrentPage is Project_OverviewPage);
        return session;
    }

    /// <summary>bob asks to join the open project; returns him and the request the overview lists.</summary>
    private static async Task<(UserService, ObservableMembershipRequestDto)> RequestFromBobAsync(AppSession session, Project_OverviewPageViewModel overview, ProjectRole role)
    {
        var bob = await session.OtherUserAsync("bob");
        // The request reaches ann's open overview only through a push, hence the wait on its list.
        await bob.ProjectCenter.RequestToJoinProject(new() { ProjectID = overview.CurrentProject.ProjectID, RequestedRole = role });
        await session.Until(() => overview.CurrentProject.MembershipRequests.Count == 1);
        return (bob, overview.CurrentProject.MembershipRequests[0]);
    }

    [Fact]
    public async Task Opening_a_project_shows_its_shell_and_overview_and_home_goes_back()
    {
        await using var session = await OpenProjectAsync();

        var shell = Assert.IsType<ProjectShellViewModel>(session.Shell.BindingContext);
        // The shell shows the opened project, ann's Creator role and the logged-in user.
        Assert.Equal(("Tales", ProjectRole.Creator, "ann"), (shell.OpenProject.ProjectName, shell.OpenProject.MyRole, shell.CurrentUser.Username));
        var overview = await session.PageViewModel<Project_OverviewPageViewModel>();
        Assert.Equal("old stories", overview.CurrentProject.Description);
        Assert.Equal("ann", Assert.Single(overview.CurrentProject.ProjectUsers).User.Username);
        // With a project open, the shell raises no missing-project alert.
        Assert.False(session.Alerted("No open projects found"));

        await shell.GoHomeCommand.ExecuteAsync(null);

        Assert.IsType<UserShell>(session.Platform.Window.Page);
    }

    [Fact]
    public async Task Accepting_a_join_request_makes_the_requester_a_member_on_both_sides()
    {
        await using var session = await OpenProjectAsync();
        var overview = await session.PageViewModel<Project_OverviewPageViewModel>();
        var (bob, request) = await RequestFromBobAsync(session, overview, ProjectRole.Artist);

        // The command takes the request id as its parameter.
        await overview.AcceptJoinRequestCommand.ExecuteAsync(request.RequestID);

        await session.Until(() => overview.CurrentProject.ProjectUsers.Count == 2);
        Assert.Equal(ProjectMembershipRequestStatus.Approved, request.Status);
        // The new member is listed second, with the role that was requested.
        Assert.Equal(ProjectRole.Artist, overview.CurrentProject.ProjectUsers[1].Role);
        // On bob's side the project appears with his role, and his own request turns Approved,
        // each through a push.
        await session.Until(() => bob.ProjectCenter.CurrentProjects.Count == 1);
        Assert.Equal(ProjectRole.Artist, bob.ProjectCenter.CurrentProjects[0].MyRole);
        await session.Until(() => bob.ProjectCenter.MyCurrentMembershipRequests.Single().Status == ProjectMembershipRequestStatus.Approved);

        // Rejecting a settled request only alerts; the server keeps it Approved.
        await overview.RejectJoinRequestCommand.ExecuteAsync(request.RequestID);
        Assert.True(session.Alerted("This request is already settled."));
        Assert.Equal(ProjectMembershipRequestStatus.Approved, Assert.Single(session.State.Requests).Status);
    }

    [Fact]
    public async Task Rejecting_asks_for_a_reason_that_cancel_aborts_and_blank_fills()
    {
        await using var session = await OpenProjectAsync();
        var overview = await session.PageViewModel<Project_OverviewPageViewModel>();
        var (bob, request) = await RequestFromBobAsync(session, overview, ProjectRole.Writer);

        // A null answer stands for cancelling the prompt, so the request stays Pending on the
        // server.
        session.Platform.PromptAnswer = null;
        await overview.RejectJoinRequestCommand.ExecuteAsync(request.RequestID);
        Assert.Equal(ProjectMembershipRequestStatus.Pending, session.State.Requests[0].Status);

        // A blank reason is accepted and replaced by "Not provided.", which both sides then show.
        session.Platform.PromptAnswer = " ";
        await overview.RejectJoinRequestCommand.ExecuteAsync(request.RequestID);

        await session.Until(() => request.Status == ProjectMembershipRequestStatus.Rejected);
        Assert.Equal("Not provided.", request.StatusMessage);
        await session.Until(() => bob.ProjectCenter.MyCurrentMembershipRequests.Single().StatusMessage == "Not provided.");
        Assert.Equal(ProjectMembershipRequestStatus.Rejected, bob.ProjectCenter.MyCurrentMembershipRequests[0].Status);
        // The rejected requester gets no project.
        Assert.Empty(bob.ProjectCenter.CurrentProjects);
    }

    [Fact]
    public async Task Without_an_open_project_the_shell_and_overview_report_it()
    {
        await using var session = await AppSession.StartAsync();
        await session.LogInAsync("ann");
        // Clearing OpenProject before the shell is created makes the shell find no project.
        session.UserService.ProjectCenter.OpenProject = null;

        // Assigning the page to the window starts the project shell directly, without going
        // through a project list.
        session.Platform.Window.Page = new ProjectShell();

        await session.Until(() => session.Alerted("No open projects found") && session.Shell.CurrentPage is Project_OverviewPage);
        // The overview's own appearing ran while the window still named the previous shell; it
        // reports again on its next appearing. ProjectShell has no //Home route, so the navigation
        // that follows the alert throws.
        var overview = (Project_OverviewPageViewModel)session.Shell.CurrentPage.BindingContext;
        // Any exception type satisfies ThrowsAnyAsync here.
        await Assert.ThrowsAnyAsync<Exception>(overview.OnAppearing);
        Assert.True(session.Alerted("No project was selected"));
    }
}
