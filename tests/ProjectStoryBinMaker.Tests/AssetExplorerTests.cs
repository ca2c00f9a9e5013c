/*
 * Exercises the project asset explorer page. A shared helper builds ann's project with one root
 * file, one folder and a file inside that folder. It opens the project and the explorer and hands
 * back the session, the page's view model and the project id. Tests drive browsing, folder
 * creation, search, picking and uploading, thumbnail caching and the status bar of pending jobs.
 * They check the view model's lists, the server's StoryState and the recorded alerts. Asset
 * changes reach the page as AssetUpdateMessage sends on the WeakReferenceMessenger, so several
 * steps wait for a push or send such messages by hand.
 */
using CommunityToolkit.Mvvm.Messaging;
using F4P4SignalIRLib.DTOs;
using F4P4StoryLib.StoryLibExternal.Asset;
using ProjectStoryBinMaker.Controls;
using ProjectStoryBinMaker.Model.WRMessages;
using ProjectStoryBinMaker.View;
using ProjectStoryBinMaker.View.ProjectPage;
using ProjectStoryBinMaker.ViewModel.Controls;
using ProjectStoryBinMaker.ViewModel.FileManager;
using ProjectStoryBinMaker.ViewModel.ProjectCenter;
using ProjectStoryBinMaker.ViewModel.ProjectPage;

namespace ProjectStoryBinMaker.Tests;

public class AssetExplorerTests
{
    /// <summary>
    /// ann's project with a file and a folder holding a file, opened on the asset explorer.
    /// </summary>
    private static async Task<(AppSession, Project_AssetExplorerPageViewModel, int)> OpenExplorerAsync()
    {
        // The caller owns the returned session and disposes it.
        var session = await AppSession.StartAsync();
        await session.LogInAsync("ann");
        var center = session.UserService.ProjectCenter;
        var projectId = await session.CreateProjectAsync(session.UserService);
        // The assets' pushes arrive before the page opens, so that none lands on its first load.
        var pushes = 0;
        // A plain object serves as the messenger recipient so the counting handler can be
        // unregistered afterwards.
        var counter = new object();
        // Interlocked keeps increments from whichever thread delivers a message from being lost
        // while Until reads the count.
        WeakReferenceMessenger.Default.Register<AssetUpdateMessage>(counter, (_, _) => Interlocked.Increment(ref pushes));
        await center.AddStoryAsset(projectId, new() { AssetType = StoryAssetType.Asset, LogicalAssetPath = "/zeta.txt" });
        await center.AddStoryAsset(projectId, new() { AssetType = StoryAssetType.AssetCollection, LogicalAssetPath = "/alpha" });
        await center.AddStoryAsset(projectId, new() { AssetType = StoryAssetType.Asset, LogicalAssetPath = "/alpha/inner.png" });
        // Three adds give three pushes; unregistering right after stops the counting.
        await session.Until(() => pushes == 3);
        WeakReferenceMessenger.Default.Unregister<AssetUpdateMessage>(counter);
        await session.Resolve<ProjectsListViewModel>().OpenProject(center.CurrentProjects[0]);
        // Setting the preference to false makes the right panel start hidden, which the browse
        // test checks before the first click.
        Preferences.Set("ProjectAssetsRightPanelStatus", false);
        await session.GoToAsync("//AssetExplorer");
        var explorer = await session.PageViewModel<Project_AssetExplorerPageViewModel>();
        // The root holds two entries, "alpha" and "zeta.txt"; "inner.png" sits inside alpha and is
        // not counted.
        await session.Until(() => explorer.CurrentAssetsPage.Count == 2);
        return (session, explorer, projectId);
    }

    /// <summary>
    /// Names reduces the page to its visible order for comparison.
    /// </summary>
    private static string[] Names(Project_AssetExplorerPageViewModel explorer) => explorer.CurrentAssetsPage.Select(a => a.AssetName).ToArray();

    [Fact]
    public async Task Browse_lists_folders_first_opens_folders_and_shows_details()
    {
        var (session, explorer, _) = await OpenExplorerAsync();
        await using var _s = session;
        // "alpha" comes first although it was added after "zeta.txt": folders are listed before
        // files.
        Assert.Equal(["alpha", "zeta.txt"], Names(explorer));
        var page = (Project_AssetExplorerPage)session.Shell.CurrentPage;
        // The right panel is found by its 350 width request; Single fails if no ContentView, or
        // more than one, has that width.
        var panel = page.GetVisualTreeDescendants().OfType<ContentView>().Single(v => v.WidthRequest == 350);
        Assert.False(panel.IsVisible);

        // With nothing selected, Move only alerts.
        await explorer.MoveAssetCommand.ExecuteAsync(null);
        Assert.True(session.Alerted("Select an asset first."));

        // A single click selects the folder, shows its details and the panel, and stores the panel
        // state as true in preferences.
        await explorer.AssetClickCommand.ExecuteAsync(explorer.CurrentAssetsPage[0]);
        Assert.Equal("AssetDetails", explorer.RightPanelHeaderText);
        var details = page.GetVisualTreeDescendants().OfType<Grid>().Single(g => g.BindingContext == explorer.SelectedAsset);
        Assert.True(((Border)details.Parent).IsVisible);
        Assert.True(panel.IsVisible);
        Assert.True(Preferences.Get("ProjectAssetsRightPanelStatus", false));

        // A double click opens the folder, and its listing replaces the page with just
        // "inner.png".
        await explorer.AssetDoubleClickCommand.ExecuteAsync(explorer.CurrentAssetsPage[0]);
        await session.Until(() => Names(explorer).SequenceEqual(["inner.png"]));
    }

    [Fact]
    public async Task Create_folder_appears_through_the_push_and_other_folders_or_projects_are_ignored()
    {
        var (session, explorer, projectId) = await OpenExplorerAsync();
        await using var _s = session;

        explorer.NameOfAssetToCreateText = "maps";
        await explorer.CreateDesiredAssetBtnCommand.ExecuteAsync(null);

        // The new folder shows only when the server's push arrives, so the count is awaited.
        await session.Until(() => explorer.CurrentAssetsPage.Count == 3);
        // "maps" sorts before the other entries as a folder.
        Assert.Equal(("maps", StoryAssetType.AssetCollection), (explorer.CurrentAssetsPage[0].AssetName, explorer.CurrentAssetsPage[0].AssetType));
        Assert.Contains(session.State.Assets, a => a.Info.LogicalPath == "/maps");

        // Running the command again with the same name makes the server report the path as taken.
        await explorer.CreateDesiredAssetBtnCommand.ExecuteAsync(null);
        Assert.True(session.Alerted("The path /maps is not free."));

        // One message names a project that is not open, the other a path two levels deep; neither
        // belongs to the root listing shown.
        foreach (var (project, path) in new[] { (projectId + 1, "/other"), (projectId, "/alpha/deep") })
            WeakReferenceMessenger.Default.Send(new AssetUpdateMessage
            {
                ProjectId = project,
                MessageType = AssetUpdateMessageType.StoryAssetAdded,
                AssetInfo = new AssetInformationDto { ProjectId = project, LogicalPath = path, Type = StoryAssetType.AssetCollection },
            });
        Assert.Equal(3, explorer.CurrentAssetsPage.Count);
    }

    [Fact]
    public async Task Search_shows_the_matches_under_the_current_folder_and_a_newer_search_cancels_an_older_one()
    {
        var (session, explorer, _) = await OpenExplorerAsync();
        await using var _s = session;

        // Upper-case "INN" still finds "inner.png", which lives inside alpha, below the current
        // folder.
        explorer.SearchText = "INN";
        await explorer.PerformSearchCommand.ExecuteAsync(null);

        Assert.Equal(["inner.png"], Names(explorer));

        // A newer search cancels the running one, which then adds none of its matches.
        var older = explorer.PerformSearchCommand.ExecuteAsync(null);
        explorer.SearchText = "zeta";
        await explorer.PerformSearchCommand.ExecuteAsync(null);
        await older;
        Assert.Equal(["zeta.txt"], Names(explorer));
    }

    [Fact]
    public async Task Upload_takes_the_picked_files_and_hashes_then_uploads_them_into_the_folder()
    {
        var (session, explorer, projectId) = await OpenExplorerAsync();
        await using var _s = session;
        // Uploading with nothing picked only alerts.
        await explorer.UploadPickedFilesCommand.ExecuteAsync(null);
        Assert.True(session.Alerted("Pick some files first."));
        var file = Path.Combine(session.DataDirectory, "cover.png");
        // 300,000 bytes repeating 0 to 255, so the upload's final progress can be checked against
        // an exact count.
        var bytes = Enumerable.Range(0, 300_000).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(file, bytes);
        // FilesToPick queues what the headless picker returns on the next pick.
        session.Platform.FilesToPick.Add(new FileResult(file, "image/png"));
        // The upload button reads red while nothing is picked and lime once a file is.
        Assert.Equal(Colors.Red, explorer.UploadMenuUploadButtonTextColor);

        await explorer.PickFileCommand.ExecuteAsync(null);

        Assert.Equal("cover.png", Assert.Single(explorer.PickedFiles).FileName);
        Assert.Equal(Colors.Lime, explorer.UploadMenuUploadButtonTextColor);

        // What OnUploadPickedFiles does once the platform has opened the file (FileResult.OpenReadAsync
        // has no net10.0 implementation).
        var user = session.UserService;
        // The hash job's callback receives the hash and starts the upload with it in the query, so
        // the jobs run one after the other: hash first, then upload.
        user.StartHashCalculationJob("cover.png", "Hashing", new MemoryStream(bytes), hash =>
            user.StartUploadJob("cover.png", "image/png", Utils.Helpers.BuildUrl("/project/files/upload/stream",
            [
                ("ProjectId", $"{projectId}"), ("AssetId", "-1"), ("FileInformation.Path", "/cover.png"),
                ("FileInformation.Hash", hash), ("FileInformation.AssetType", $"{StoryAssetType.Asset}"), ("FileInformation.ContentType", "image/png"),
            ]), new MemoryStream(bytes), "application/octet-stream"), false);

        await session.Until(() => user.PendingJobs.Count == 2 && user.PendingJobs.All(j => j.IsFinished));
        // The hash job's result is a 64-character string.
        Assert.Equal(64, ((string)user.PendingJobs[0].JobResult).Length);
        // The upload job ends Completed, with its progress equal to the byte count and 100.00%.
        Assert.Equal(("Completed", 300_000L, "100.00%"), (user.PendingJobs[1].JobStatus, user.PendingJobs[1].JobProgress, user.PendingJobs[1].JobProgressPercentText));
        // The server stored exactly the uploaded bytes, and the explorer then lists the file
        // through a push.
        Assert.Equal(bytes, session.State.Assets.Single(a => a.Info.LogicalPath == "/cover.png").Content);
        await session.Until(() => Names(explorer).Contains("cover.png"));
    }

    [Fact]
    public async Task An_upload_whose_hash_does_not_match_ends_as_a_failed_job()
    {
        var (session, _, projectId) = await OpenExplorerAsync();
        await using var _s = session;
        var user = session.UserService;

        // The hash "00" cannot match the bytes 1, 2, 3, so the server refuses the upload.
        user.StartUploadJob("bad.png", "image/png", Utils.Helpers.BuildUrl("/project/files/upload/stream",
        [
            ("ProjectId", $"{projectId}"), ("FileInformation.Path", "/bad.png"), ("FileInformation.Hash", "00"),
            ("FileInformation.AssetType", $"{StoryAssetType.Asset}"),
        ]), new MemoryStream([1, 2, 3]));

        await session.Until(() => user.PendingJobs.Count == 1 && user.PendingJobs[0].IsFinished);
        Assert.Equal("Failed", user.PendingJobs[0].JobStatus);
        // The failed job leaves nothing stored under /bad.png.
        Assert.DoesNotContain(session.State.Assets, a => a.Info.LogicalPath == "/bad.png");
    }

    [Fact]
    public async Task A_thumbnail_is_downloaded_once_per_size_and_then_taken_from_the_cache()
    {
        var (session, explorer, _) = await OpenExplorerAsync();
        await using var _s = session;
        var stored = session.State.Assets.Single(a => a.Info.LogicalPath == "/zeta.txt");
        // The server copy's content is set to known bytes so the downloaded thumbnail can be
        // compared.
        stored.Content = [7, 7, 7];
        var userId = session.UserService.ProjectCenter.CurrentUser.UserId;

        // ShowAt lays out a SmartAssetImage of the given square size bound to zeta.txt. It waits
        // for the ThumbnailUri to end with the asset URI, the user id and a size bucket: sizes
        // over 16 ask for 512x512 and others for 16x16. For example, 300 and 400 both wait for
        // "512x512_Thumb.webp", and 10 waits for "16x16_Thumb.webp".
        async Task<AssetViewModel> ShowAt(int size)
        {
            var asset = explorer.CurrentAssetsPage.Single(a => a.AssetName == "zeta.txt");
            var image = new SmartAssetImage { BindingContext = asset };
            image.Layout(new Rect(0, 0, size, size));
            await session.Until(() => asset.ThumbnailUri.EndsWith($"{asset.Uri}{userId}{(size > 16 ? 512 : 16)}x{(size > 16 ? 512 : 16)}_Thumb.webp"));
            return asset;
        }

        var shown = await ShowAt(300);
        Assert.Equal([7, 7, 7], File.ReadAllBytes(shown.ThumbnailUri));
        // After the server content changes and the URI is reset, size 400 still reads 7, 7, 7: it
        // falls in the same 512 bucket, so the cached file is used and nothing is fetched again.
        stored.Content = [1];
        shown.ThumbnailUri = "image_placeholder.png";
        Assert.Equal([7, 7, 7], File.ReadAllBytes((await ShowAt(400)).ThumbnailUri));
        // Size 10 falls in the 16 bucket, which is not cached yet, so it downloads the new
        // content.
        Assert.Equal([1], File.ReadAllBytes((await ShowAt(10)).ThumbnailUri));
    }

    [Fact]
    public async Task The_status_bar_shows_each_pending_jobs_progress()
    {
        await using var session = await AppSession.StartAsync();
        // The status bar's view model mirrors the UserService's PendingJobs, so adding a job there
        // is enough to list it.
        var bar = new StatusBar();
        var job = new PendingJobViewModel("cover.png", "Hashing", Status: "Running", Progress: 3, ProgressMax: 10, ProgressPercent01: 0.256f);
        session.UserService.PendingJobs.Add(job);

        var shown = Assert.Single(((StatusBarViewModel)bar.BindingContext).PendingJobs);
        // Progress 3 of 10 reads "3/10", and 0.256 reads "25.60%" with two decimals.
        Assert.Equal(("cover.png", "Hashing", "Running", "3/10", "25.60%"),
            (shown.JobTitle, shown.JobDescription, shown.JobStatus, shown.JobProgressText, shown.JobProgressPercentText));
        job.JobProgressMax = -1;
        job.JobProgressPercent01 = 0;
        // With max -1 and percent 0, the text shows only the progress count and the percent reads
        // N/A.
        Assert.Equal(("3", "N/A"), (job.JobProgressText, job.JobProgressPercentText));
    }
}
