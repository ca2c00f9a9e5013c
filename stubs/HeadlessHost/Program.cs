// Stand-in platform's start: starts the app against the story server at the given address and
// prints what the startup screen shows, then the route the app ends on.
using HeadlessHost;

var serverUrl = args.ElementAtOrDefault(0) ?? "http://127.0.0.1:5150";
var dataDirectory = args.ElementAtOrDefault(1)
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProjectStoryBinMaker");

// The startup screen shows its progress in an Editor, which keeps growing after the screen is left.
Editor? screen = null;
HeadlessPlatform.PageShown += page => screen ??= page.GetVisualTreeDescendants().OfType<Editor>().FirstOrDefault();
var platform = HeadlessPlatform.Start(serverUrl, dataDirectory);
var shown = string.Empty;
var quietSince = DateTime.UtcNow;
while (DateTime.UtcNow - quietSince < TimeSpan.FromSeconds(2))
{
    await Task.Delay(100);
    var text = screen?.Text ?? string.Empty;
    if (text.Length > shown.Length && text.StartsWith(shown))
    {
        Console.Write(text[shown.Length..]);
        shown = text;
        quietSince = DateTime.UtcNow;
    }
}
Console.WriteLine($"Route: {(platform.Window.Page as Shell)?.CurrentState.Location}");
Console.WriteLine($"Window: {platform.Window.Page?.GetType().Name}");
