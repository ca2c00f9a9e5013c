/*
 * Logs in, restarts the app, and checks that the window shows the user shell on the home page,
 * with the stored session still holding the same user.
 */
using ProjectStoryBinMaker.View;

namespace ProjectStoryBinMaker.Tests;

public class StartupTests
{
    [Fact]
    public async Task A_stored_session_survives_a_restart_and_the_start_opens_home()
    {
        await using var session = await AppSession.StartAsync();
        await session.LogInAsync("ann");

        session.StartApp();

        await session.Until(() => session.Platform.Window.Page is UserShell && session.Shell.CurrentPage is HomePage);
        Assert.Equal("ann", session.UserService.ProjectCenter.CurrentUser.Username);
    }
}
