/*
 * Drives the account flows end to end. Each test starts a fresh AppSession, which is the
 * in-process server plus the headless app. It acts through page view model commands or the
 * UserService. It then checks the result in three places: the alerts and route the app shows, the
 * server's StoryState, and what AppDataService holds in secure storage. Other users are separate
 * UserService instances that can be watched receiving server pushes. Waits go through
 * session.Until, which polls every 20 ms and throws a TimeoutException after ten seconds, because
 * page changes and pushes land asynchronously.
 */
using F4P4SignalIRLib;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.Shells.ViewModels;
using ProjectStoryBinMaker.View;
using ProjectStoryBinMaker.ViewModel;
using ProjectStoryBinMaker.ViewModel.ProjectCenter;

namespace ProjectStoryBinMaker.Tests;

public class AccountJobsTests
{
    [Fact]
    public async Task Register_creates_the_user_and_goes_to_login()
    {
        // Disposing the session stops each extra user's session, then the app's session, then the
        // server, so the next test starts on a new server and data folder.
        await using var session = await AppSession.StartAsync();
        // GoToAsync also waits until the new page has a handler, so the view model fetched next
        // belongs to a page that has been built.
        await session.GoToAsync("//Auth/Register");
        // PageViewModel polls until the current page binds a RegisterPageViewModel; a page bound
        // to another type keeps it waiting until the timeout.
        var register = await session.PageViewModel<RegisterPageViewModel>();
        register.Username = "bob";
        register.Password = "pw";

        await register.RegisterCommand.ExecuteAsync(null);

        // Alerted matches a substring against every alert recorded so far, not only the latest
        // one.
        Assert.True(session.Alerted("Registration succeeded"));
        Assert.Equal("//Auth/Login", session.Route);
        Assert.NotNull(session.State.FindUser("bob"));
    }

    [Fact]
    public async Task Register_refuses_blank_input_without_a_request_and_a_taken_name()
    {
        await using var session = await AppSession.StartAsync();
        // RegisterAsync goes straight through the UserService and asserts Success, so "bob" exists
        // before the register page is even opened.
        await session.RegisterAsync("bob");
        await session.GoToAsync("//Auth/Register");
        var register = await session.PageViewModel<RegisterPageViewModel>();

        register.Username = "carl";
        register.Password = " ";
        await register.RegisterCommand.ExecuteAsync(null);
        // A password of one space counts as blank: the command alerts and "carl" never reaches
        // StoryState.
        Assert.True(session.Alerted("Invalid input"));
        Assert.Null(session.State.FindUser("carl"));

        register.Username = "bob";
        register.Password = "other";
        await register.RegisterCommand.ExecuteAsync(null);
        // "bob" is already taken, so the server refuses; the route staying on register shows the
        // page does not move on to login after a failed request.
        Assert.True(session.Alerted("Something went wrong during registration"));
        Assert.Equal("//Auth/Register", session.Route);
    }

    [Fact]
    public async Task Login_stores_the_session_and_opens_home_with_the_users_projects()
    {
        await using var session = await AppSession.StartAsync();
        // ann's project is made by a separate UserService logged in as ann. The app can only show
        // it by loading from the server once it logs in, and LogInAsync then skips registering
        // because ann already exists.
        var elsewhere = await session.OtherUserAsync("ann");
        await session.CreateProjectAsync(elsewhere);

        await session.LogInAsync("ann");

        var data = session.Resolve<AppDataService>();
        // The refresh token compared is the one the app's UserService holds after login, so
        // storage and memory must agree.
        Assert.Equal("ann", await data.GetSecureString(SecureStorageItem.Username));
        Assert.Equal(session.UserService.RefreshToken, await data.GetSecureString(SecureStorageItem.RefreshToken));
        var home = await session.PageViewModel<HomePageViewModel>();
        // The user and project list are read only once ContentVisible turns true, after the home
        // page's load.
        await session.Until(() => home.ContentVisible);
        Assert.Equal("ann", home.CurrentUser.Username);
        var project = Assert.Single(session.Resolve<ProjectStoryBinMaker.ViewModel.Controls.ProjectsListViewModel>().CurrentProjects);
        // Name, role and member count are compared as one tuple: ann created the only project and
        // is its only member.
        Assert.Equal(("Tales", ProjectRole.Creator, 1), (project.ProjectName, project.MyRole, project.MembersCount));

        // Both home buttons are checked only by the route each navigates to.
        await home.CreateNewProjectCommand.ExecuteAsync(null);
        Assert.Equal("//CreateProject/CreateProjectPage", session.Route);
        await home.JoinProjectCommand.ExecuteAsync(null);
        Assert.Equal("//JoinProject/JoinProjectPage", session.Route);

        // With the connection gone, loading the projects fails and says so.
        session.UserService.ProjectCenter.CurrentProjects.Clear();
        await session.UserService.StopSession();
        // OnAppearing is called directly instead of through navigation, and it runs after the
        // session was stopped.
        await home.OnAppearing();
        // Only the "Error: " prefix is required, so any error text after it satisfies the check.
        Assert.True(session.Alerted("Error: "));
    }

    [Fact]
    public async Task Login_refuses_a_wrong_password_and_empty_fields_and_prefills_the_stored_name()
    {
        await using var session = await AppSession.StartAsync();
        await session.RegisterAsync("ann");
        // The username is saved before StartApp, which builds a new platform on the same data
        // folder, as after a restart with a remembered name.
        await session.Resolve<AppDataService>().SaveSecureString(SecureStorageItem.Username, "ann");
        session.StartApp();
        // The restarted app reaches the login page on its own; the test waits for it instead of
        // navigating.
        await session.Until(() => session.Shell.CurrentPage is LoginPage);
        var login = await session.PageViewModel<LoginPageViewModel>();
        // The stored name is filled in after the page shows, so it is polled rather than read
        // once.
        await session.Until(() => login.Username == "ann");

        login.Password = "wrong";
        await login.SubmitInfoCommand.ExecuteAsync(null);
        Assert.Equal("Could not log in with the given info.", login.ErrorText);
        // A refused login keeps both fields as typed, including the wrong password.
        Assert.Equal(("ann", "wrong"), (login.Username, login.Password));

        login.Password = "";
        await login.SubmitInfoCommand.ExecuteAsync(null);
        Assert.Equal("Please make sure to fill in both username and password.", login.ErrorText);
        // The empty-field message must also be made visible, not only set.
        Assert.True(login.ErrorTextVisible);
    }

    [Fact]
    public async Task An_access_token_with_less_than_ten_minutes_left_is_renewed()
    {
        await using var session = await AppSession.StartAsync();
        // A nine-minute lifetime puts every token the server issues under the ten-minute margin,
        // so the first FetchAccessToken after login has to renew.
        session.State.AccessTokenLifetime = TimeSpan.FromMinutes(9);
        await session.RegisterAsync("ann");
        var user = session.UserService;
        Assert.Equal(LoginResult.Success, await user.UserPassLogin("ann", "pw"));
        var renewed = new List<string>();
        // The handler is attached after login, so only a renewal during FetchAccessToken is
        // recorded; Single then proves exactly one happened.
        user.AccessTokenUpdated += (_, token) => renewed.Add(token);

        var token = await user.FetchAccessToken();

        // FetchAccessToken must return the renewed token, not the one issued at login.
        Assert.Equal(renewed.Single(), token);
        // A refresh token the server never issued ends in Failed_TokenProblem for that user.
        Assert.Equal(LoginResult.Failed_TokenProblem, await user.RefreshTokenLogin(new() { Username = "ann", RefreshToken = "stale" }));
    }

    [Fact]
    public async Task Create_project_adds_it_to_home_and_refusals_alert()
    {
        await using var session = await AppSession.StartAsync();
        await session.LogInAsync("ann");
        await session.GoToAsync("//CreateProject");
        var create = await session.PageViewModel<CreateProjectPageViewModel>();

        create.ProjectName = "Tales";
        // No description is given, and the server stores "No description." in its place.
        await create.CreateProjectCommand.ExecuteAsync(null);

        var project = Assert.Single(session.State.Projects);
        Assert.Equal(("Tales", "No description."), (project.Name, project.Description));
        // The home list gets the new project through a push, so it is awaited rather than read at
        // once.
        await session.Until(() => session.UserService.ProjectCenter.CurrentProjects.Count == 1);
        Assert.Equal("Tales", session.UserService.ProjectCenter.CurrentProjects[0].ProjectName);
        Assert.StartsWith("//Home", session.Route);

        await session.GoToAsync("//CreateProject");
        // The earlier view model reference is used again. A one-space name is refused, and the
        // alert may arrive after the command returns, hence Until.
        create.ProjectName = " ";
        await create.CreateProjectCommand.ExecuteAsync(null);
        await session.Until(() => session.Alerted("Failed to create project"));
        // The refused name added nothing to the server's single project.
        Assert.Single(session.State.Projects);
    }

    [Fact]
    public async Task Join_request_reaches_the_creator_live_and_a_negative_id_is_refused()
    {
        await using var session = await AppSession.StartAsync();
        var creator = await session.OtherUserAsync("bob");
        var projectId = await session.CreateProjectAsync(creator);
        await session.LogInAsync("ann");
        await session.GoToAsync("//JoinProject");
        var join = await session.PageViewModel<JoinProjectPageViewModel>();
        // The role picker offers neither Creator nor Unknown.
        Assert.DoesNotContain(ProjectRole.Creator, join.ProjectRoles);
        Assert.DoesNotContain(ProjectRole.Unknown, join.ProjectRoles);

        join.ProjectID = -1;
        // A negative id is refused in the app, so no request reaches StoryState.
        await join.SendJoinRequestCommand.ExecuteAsync(null);
        Assert.True(session.Alerted("Invalid input"));
        Assert.Empty(session.State.Requests);

        // Only one project exists, so projectId + 1 names none. The server's refusal comes back as
        // an alert, and IsBusy must be cleared afterwards.
        join.ProjectID = projectId + 1;
        await join.SendJoinRequestCommand.ExecuteAsync(null);
        Assert.True(session.Alerted("No such project."));
        Assert.False(join.IsBusy);

        (join.ProjectID, join.RequestDescription, join.RequestRole) = (projectId, "let me write", ProjectRole.Writer);
        await join.SendJoinRequestCommand.ExecuteAsync(null);

        Assert.True(session.Alerted("Join request sent"));
        Assert.Equal(ProjectMembershipRequestStatus.Pending, Assert.Single(session.State.Requests).Status);
        // ann's own request list and bob's project list both fill through pushes, so each is
        // awaited on its own.
        await session.Until(() => session.UserService.ProjectCenter.MyCurrentMembershipRequests.Count == 1);
        await session.Until(() => creator.ProjectCenter.CurrentProjects[0].MembershipRequests.Count == 1);
        var received = creator.ProjectCenter.CurrentProjects[0].MembershipRequests[0];
        // The creator receives the requester's name, description and role exactly as sent.
        Assert.Equal(("ann", "let me write", ProjectRole.Writer), (received.UserInfo.Username, received.RequestDescription, received.RequestedRole));
    }

    [Fact]
    public async Task Log_out_clears_the_session_but_not_while_a_job_runs()
    {
        await using var session = await AppSession.StartAsync();
        await session.LogInAsync("ann");
        var shell = (UserShellViewModel)session.Shell.BindingContext;
        // A PendingJobViewModel whose IsFinished is still false counts as a running job.
        var job = new PendingJobViewModel("upload", "running");
        session.UserService.PendingJobs.Add(job);

        await shell.LogOutCommand.ExecuteAsync(null);
        // With the job running, log out leaves the user shell in place.
        Assert.IsType<UserShell>(session.Platform.Window.Page);

        job.IsFinished = true;
        // Once the job is marked finished, the same command logs out.
        await shell.LogOutCommand.ExecuteAsync(null);

        Assert.True(session.Alerted("Logged out."));
        Assert.IsType<StartupShell>(session.Platform.Window.Page);
        var data = session.Resolve<AppDataService>();
        // Log out removes both secure-storage entries and clears the in-memory user and project
        // list.
        Assert.Null(await data.GetSecureString(SecureStorageItem.Username));
        Assert.Null(await data.GetSecureString(SecureStorageItem.RefreshToken));
        Assert.Null(session.UserService.ProjectCenter.CurrentUser);
        Assert.Empty(session.UserService.ProjectCenter.CurrentProjects);
    }
}
