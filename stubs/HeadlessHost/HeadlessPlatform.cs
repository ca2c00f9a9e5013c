// Stand-in for the MAUI platform (Android, iOS, Windows), which doesn't run on this machine. It does
// what a platform does for the app and no more: a dispatcher, handlers that create no native views,
// a Shell renderer's part (the current page is created and shown), Essentials (secure storage in a
// file, preferences, folders, a file picker), answered alerts, and an image loader.
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using ProjectStoryBinMaker;
using ProjectStoryBinMaker.Helpers.Interfaces;
using ProjectStoryBinMaker.Services;

namespace HeadlessHost;

public sealed class HeadlessPlatform
{
    public MauiApp MauiApp { get; private set; }
    public App App { get; private set; }
    public Window Window { get; private set; }
    public IMauiContext Context { get; private set; }

    /// <summary>Every alert and prompt shown, as "title: message".</summary>
    public List<string> Alerts { get; } = new();
    /// <summary>What the user types into the next prompts; null presses Cancel.</summary>
    public string? PromptAnswer { get; set; }
    /// <summary>The files the platform's picker returns.</summary>
    public List<FileResult> FilesToPick { get; } = new();
    public Action<string> Print { get; set; } = Console.WriteLine;

    /// <summary>
    /// Creates the app against the server at serverUrl, keeping its data under dataDirectory, and
    /// shows its first window.
    /// </summary>
    public static HeadlessPlatform Start(string serverUrl, string dataDirectory, Action<string>? print = null)
    {
        var platform = new HeadlessPlatform();
        if (print is not null) platform.Print = print;
        DispatcherProvider.SetCurrent(new InlineDispatcherProvider());
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontNamedSizes());
        Directory.CreateDirectory(dataDirectory);

        platform.MauiApp = MauiProgram.CreateMauiApp(builder =>
        {
            builder.Services.AddSingleton<ISecureStorage>(new FileSecureStorage(Path.Combine(dataDirectory, "secure-storage.txt")));
            builder.Services.AddSingleton<IPreferences>(new MemoryPreferences());
            builder.Services.AddSingleton<IFileSystem>(new FolderFileSystem(dataDirectory));
            builder.Services.AddSingleton<IFilePicker>(new HostFilePicker(platform));
            builder.Services.AddSingleton<IScaledImageLoader, BytesImageLoader>();
            builder.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
                (_, _) => (page, alert) => { platform.Show($"{alert.Title}: {alert.Message}"); return Task.FromResult(true); });
            builder.Services.AddKeyedSingleton<Func<Page, PromptArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayPrompt",
                (_, _) => (page, prompt) => { platform.Show($"{prompt.Title}: {prompt.Message}"); return Task.FromResult(platform.PromptAnswer); });
        });

        // The app's own setting, before anything resolves UserService.
        platform.MauiApp.Services.GetRequiredService<AppDataService>().ServerBaseUrl = serverUrl;

        platform.Context = new MauiContext(platform.MauiApp.Services);
        platform.App = (App)platform.MauiApp.Services.GetRequiredService<IApplication>();
        Attach(platform.App, new HeadlessApplicationHandler(), platform.Context);
        platform.Window = (Window)((IApplication)platform.App).CreateWindow(new ActivationState(platform.Context));
        Attach(platform.Window, new HeadlessWindowHandler(), platform.Context);
        return platform;
    }

    private void Show(string text)
    {
        lock (Alerts) Alerts.Add(text);
        Print($"[alert] {text}");
    }

    /// <summary>Raised when a page is shown, i.e. gets its handler.</summary>
    public static event Action<Page>? PageShown;

    /// <summary>Gives an element a handler that creates no native view.</summary>
    public static void Attach(IElement element, IElementHandler handler, IMauiContext context)
    {
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    /// <summary>
    /// A renderer's part: the window's page and the Shell's current page get handlers, which makes
    /// the Shell create the current content's page through the app's container and raise its
    /// appearing.
    /// </summary>
    internal static void ShowPage(Page? page, IMauiContext context)
    {
        if (page is null) return;
        if (page.Handler is null)
        {
            Attach(page, new HeadlessViewHandler(), context);
            PageShown?.Invoke(page);
            if (page is Shell newShell)
                newShell.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName is nameof(Shell.CurrentState) or nameof(Shell.CurrentItem))
                        ShowPage(newShell, context);
                };
        }
        if (page is Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                content.GetOrCreateContent();
            var current = shell.CurrentPage;
            if (current is not null && current.Handler is null)
            {
                Attach(current, new HeadlessViewHandler(), context);
                PageShown?.Invoke(current);
            }
        }
    }
}

public class HeadlessApplicationHandler : ApplicationHandler
{
    protected override object CreatePlatformElement() => new object();
}

public class HeadlessWindowHandler : WindowHandler
{
    public static new readonly IPropertyMapper<IWindow, HeadlessWindowHandler> Mapper =
        new PropertyMapper<IWindow, HeadlessWindowHandler>(WindowHandler.Mapper)
        {
            [nameof(IWindow.Content)] = (handler, window) => HeadlessPlatform.ShowPage(window.Content as Page, handler.MauiContext!),
        };

    public HeadlessWindowHandler() : base(Mapper) { }

    protected override object CreatePlatformElement() => new object();
}

public class HeadlessViewHandler : ViewHandler<IView, object>
{
    public HeadlessViewHandler() : base(ViewMapper) { }

    protected override object CreatePlatformView() => new object();
}
