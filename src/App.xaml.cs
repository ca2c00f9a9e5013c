using ProjectStoryBinMaker.Shells.ViewModels;

namespace ProjectStoryBinMaker;

public partial class App : Application
{
    /// <summary>
    /// The running app, typed as App so that its Services can be reached from anywhere.
    /// </summary>
    public static new App Current => (App)Application.Current;

    /// <summary>
    /// The container MauiProgram built; pages and controls resolve their view models from it.
    /// </summary>
    public IServiceProvider Services { get; }

    public App(IServiceProvider services)
    {
        Services = services;
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
        => new Window(new StartupShell(Services.GetRequiredService<StartupShellViewModel>()));
}
