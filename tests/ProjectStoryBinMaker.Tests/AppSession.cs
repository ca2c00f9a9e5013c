using F4P4SignalIRLib;
using F4P4SignalIRLib.DTOs;
using HeadlessHost;
using Microsoft.AspNetCore.Builder;
using ProjectStoryBinMaker.Services;
using StoryServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectStoryBinMaker.Tests;

/// <summary>
/// The story server started in-process on a free loopback port, and the app started on the
/// headless platform against it (MAUI's statics allow one app at a time, so tests run one by one).
/// </summary>
public sealed class AppSession : IAsyncDisposable
{
    public WebApplication Server { get; private set; }
    public string Url { get; private set; }
    public StoryState State => Server.Services.GetRequiredService<StoryState>();
    public string DataDirectory { get; } = Directory.CreateTempSubdirectory("psbm-").FullName;
    public HeadlessPlatform Platform { get; private set; }
    private readonly List<UserService> _others = new();

    public static async Task<AppSession> StartAsync()
    {
        var session = new AppSession();
        session.Server = await StoryServerHost.StartAsync();
        session.Url = session.Server.Urls.First();
        session.StartApp();
        await session.Until(() => session.Route.StartsWith("//Auth"));
        return session;
    }

    /// <summary>Starts the app (again) on the same data folder, as after a restart.</summary>
    public void StartApp() => Platform = HeadlessPlatform.Start(Url, DataDirectory, _ => { });

    public T Resolve<T>() => Platform.MauiApp.Services.GetRequiredService<T>();
    public UserService UserService => Resolve<UserService>();
    public Shell Shell => (Shell)Platform.Window.Page!;
    public string Route => Shell.CurrentState?.Location.ToString() ?? "";

    /// <summary>The view model of the page the Shell shows now, once it is of type T.</summary>
    public async Task<T> PageViewModel<T>()
    {
        await Until(() => Shell.CurrentPage?.BindingContext is T);
        return (T)Shell.CurrentPage.BindingContext;
    }

    public async Task GoToAsync(string route)
    {
        await Shell.GoToAsync(route);
        await Until(() => Shell.CurrentPage?.Handler is not null);
    }

    public bool Alerted(string text)
    {
        lock (Platform.Alerts) return Platform.Alerts.Any(a => a.Contains(text));
    }

    public async Task Until(Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("The condition did not come true.");
            await Task.Delay(20);
        }
    }

    public async Task RegisterAsync(string name, string password = "pw")
        => Assert.Equal(RegistrationResult.Success, await UserService.RegisterAsync(new UserRegistrationDto { Username = name, Password = password }));

    /// <summary>Logs the app in through its login page and waits for the home page's projects.</summary>
    public async Task LogInAsync(string name, string password = "pw")
    {
        if (State.FindUser(name) is null) await RegisterAsync(name, password);
        await GoToAsync("//Auth/Login");
        var login = await PageViewModel<ProjectStoryBinMaker.ViewModel.LoginPageViewModel>();
        login.Username = name;
        login.Password = password;
        await login.SubmitInfoCommand.ExecuteAsync(null);
        await Until(() => Platform.Window.Page is UserShell && Shell.CurrentPage?.BindingContext is ProjectStoryBinMaker.ViewModel.HomePageViewModel { ContentVisible: true });
    }

    /// <summary>Has the user create a project and waits for its JoinedProject push; returns its id.</summary>
    public async Task<int> CreateProjectAsync(UserService user, string name = "Tales", string? description = null)
    {
        var known = user.ProjectCenter.CurrentProjects.Count;
        await user.ProjectCenter.CreateProject(name, description);
        await Until(() => user.ProjectCenter.CurrentProjects.Count == known + 1);
        return user.ProjectCenter.CurrentProjects[known].ProjectID;
    }

    /// <summary>Another user, logged in elsewhere with the app's own UserService, hub connected.</summary>
    public async Task<UserService> OtherUserAsync(string name)
    {
        var other = new UserService(new AppDataService { ServerBaseUrl = Url });
        await other.RegisterAsync(new UserRegistrationDto { Username = name, Password = "pw" });
        Assert.Equal(LoginResult.Success, await other.PasswordLogin(new UserLoginDto(name, "pw")));
        await other.StartSession();
        await other.ProjectCenter.LoadAsync();
        _others.Add(other);
        return other;
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var other in _others) await other.StopSession();
        await UserService.StopSession();
        await Server.StopAsync();
        await Server.DisposeAsync();
    }
}
