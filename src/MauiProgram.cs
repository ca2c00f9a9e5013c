using ProjectStoryBinMaker.Helpers.Interfaces;
using ProjectStoryBinMaker.Popups;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.Shells.ViewModels;
using ProjectStoryBinMaker.View;
using ProjectStoryBinMaker.View.ProjectPage;
using ProjectStoryBinMaker.ViewModel;
using ProjectStoryBinMaker.ViewModel.Controls;
using ProjectStoryBinMaker.ViewModel.ProjectPage;

namespace ProjectStoryBinMaker;

public static class MauiProgram
{
    /// <summary>
    /// Builds the app and its container. A host with no platform head of its own passes the
    /// services that its platform provides.
    /// </summary>
    public static MauiApp CreateMauiApp(Action<MauiAppBuilder>? platformServices = null)
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        platformServices?.Invoke(builder);

        builder.Services.AddMemoryCache();
        builder.Services.AddSingleton<ThumbCache>();
        builder.Services.AddSingleton<AppDataService>();
        builder.Services.AddSingleton<UserService>();
        builder.Services.AddSingleton<PopupHelper>();

        builder.Services.AddTransient<StartupShellViewModel>();
        builder.Services.AddTransient<UserShellViewModel>();
        builder.Services.AddTransient<ProjectShellViewModel>();

        builder.Services.AddTransient<ProjectsListViewModel>();
        builder.Services.AddTransient<StatusBarViewModel>();

        builder.Services.AddTransient<StartupScreen>();
        builder.Services.AddTransient<StartupScreenViewModel>();
        builder.Services.AddTransient<LoginPage>();
        builder.Services.AddTransient<LoginPageViewModel>();
        builder.Services.AddTransient<RegisterPage>();
        builder.Services.AddTransient<RegisterPageViewModel>();
        builder.Services.AddTransient<HomePage>();
        builder.Services.AddTransient<HomePageViewModel>();
        builder.Services.AddTransient<CreateProjectPage>();
        builder.Services.AddTransient<CreateProjectPageViewModel>();
        builder.Services.AddTransient<JoinProjectPage>();
        builder.Services.AddTransient<JoinProjectPageViewModel>();
        builder.Services.AddTransient<StoryPage>();
        builder.Services.AddTransient<StoryPageViewModel>();
        builder.Services.AddTransient<ChooseStoryActionTypePage>();
        builder.Services.AddTransient<ChooseActionTypePageViewModel>();
        builder.Services.AddTransient<AddDialogueActionPage>();
        builder.Services.AddTransient<AddDialoguePageViewModel>();

        builder.Services.AddTransient<Project_OverviewPage>();
        builder.Services.AddTransient<Project_OverviewPageViewModel>();
        builder.Services.AddTransient<Project_AssetExplorerPage>();
        builder.Services.AddTransient<Project_AssetExplorerPageViewModel>();
        builder.Services.AddTransient<Project_GameClientPage>();
        builder.Services.AddTransient<Project_GameClientPageViewModel>();
        builder.Services.AddTransient<Project_PartialSpriteEditorPage>();
        builder.Services.AddTransient<Project_PartialSpriteEditorPageViewModel>();
#if ANDROID
        builder.Services.AddSingleton<IScaledImageLoader, Platforms.Android.ScaledImageLoader>();
#elif WINDOWS
        builder.Services.AddSingleton<IScaledImageLoader, Platforms.Windows.ScaledImageLoader>();
#endif

        return builder.Build();
    }
}
