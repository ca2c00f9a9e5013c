/*
 * Drives screens that the tests resolve from the app session's container: each test starts a
 * session, resolves a page, takes its view model from BindingContext and acts on it, then waits
 * with session.Until for work that ends later. The game client test answers the token popup twice,
 * first cancelling and then creating, and checks that only the second answer leaves a token in
 * session state. The sprite editor tests write a manifest and image files before loading. They
 * then read the visible layer rows and capture what the preview drawable draws through a proxy
 * canvas that records where each image starts.
 */
using System.Reflection;
using F4P4StoryLib.StoryLibExternal.Action;
using Microsoft.Maui.Graphics;
using ProjectStoryBinMaker.Popups;
using ProjectStoryBinMaker.View;
using ProjectStoryBinMaker.View.ProjectPage;
using ProjectStoryBinMaker.ViewModel;
using ProjectStoryBinMaker.ViewModel.Controls;
using ProjectStoryBinMaker.ViewModel.ProjectPage;
using ProjectStoryBinMaker.ViewModel.SpriteEditor;

namespace ProjectStoryBinMaker.Tests;

/// <summary>Screens that no shell, route or menu of this version reaches, created as the container creates them.</summary>
public class ScreensTests
{
    [Fact]
    public async Task Game_client_page_sends_a_filled_in_token_request_and_nothing_when_cancelled()
    {
        await using var session = await AppSession.StartAsync();
        await session.LogInAsync("ann");
        var center = session.UserService.ProjectCenter;
        await session.CreateProjectAsync(session.UserService);
        await session.Resolve<ProjectsListViewModel>().OpenProject(center.CurrentProjects[0]);
        var page = session.Resolve<Project_GameClientPage>();
        var viewModel = (Project_GameClientPageViewModel)page.BindingContext;
        await session.Shell.Navigation.PushAsync(page);
        // Waits until the view model shows the opened project; the final check compares the stored
        // token against that project's ProjectID.
        await session.Until(() => viewModel.OpenProject?.ProjectName == "Tales");

        // Waits for the popup to be the only modal page, types the name into its single Entry and
        // clicks the button whose text matches; Single throws if the popup holds more than one
        // Entry or matching button.
        async Task Answer(string button, string name)
        {
            await session.Until(() => page.Navigation.ModalStack.Count == 1);
            var popup = (GameClientTokenCreationPopup)((ContentPage)page.Navigation.ModalStack[0]).Content;
            popup.GetVisualTreeDescendants().OfType<Entry>().Single().Text = name;
            ((IButton)popup.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == button)).Clicked();
        }

        // The command's task is kept, not awaited, so that Answer can click on the popup the
        // command opened; the task is awaited only after the answer.
        var cancelled = viewModel.CreateGameClientTokenCommand.ExecuteAsync(null);
        await Answer("Cancel", "ignored");
        await cancelled;
        var created = viewModel.CreateGameClientTokenCommand.ExecuteAsync(null);
        await Answer("Create", "tester");
        await created;

        // Single also proves that the cancelled call stored no token.
        var token = Assert.Single(session.State.GameClientTokens);
        Assert.Equal((center.CurrentProjects[0].ProjectID, "tester"), (token.ProjectId, token.Request.TokenName));
    }

    /// <summary>Records what a drawable draws: the bounds of each image, in order.</summary>
    public class RecordingCanvas : DispatchProxy
    {
        public List<float> DrawnLefts { get; } = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            // ICanvas.DrawImage takes the image and then x, y, width and height, so args[1] is the
            // left edge of each drawn image.
            if (method!.Name == nameof(ICanvas.DrawImage)) DrawnLefts.Add((float)args![1]!);
            // Every other call gets a default value for value-type results and null otherwise, so
            // getters, setters and void calls on the proxy do not fail.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    private static async Task<Project_PartialSpriteEditorPageViewModel> LoadSpriteEditorAsync(AppSession session)
    {
        // The editor reads the folder its code names; here that is a folder name relative to the working directory.
        var folder = Directory.CreateDirectory(@"C:\Users\user\Desktop\LayeredExport").FullName;
        // The four file names match the fileName entries in the manifest written below.
        foreach (var name in new[] { "a.png", "b.png", "c.png", "root.png" })
            File.WriteAllBytes(Path.Combine(folder, name), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII="));
        // The layers are listed flat and nest by path: group holds A, Sub and B, Sub holds C, and
        // root sits at the top. Lefts 1 to 4 let the drawn list show which images were drawn.
        File.WriteAllText(Path.Combine(folder, "manifest.json"), """
            { "CanvasWidth": 100, "CanvasHeight": 80, "layers": [
              { "path": "group", "name": "Group", "type": "collection" },
              { "path": "group/a", "name": "A", "type": "image", "fileName": "a.png", "bounds": { "left": 1, "width": 10, "height": 10 } },
              { "path": "group/sub", "name": "Sub", "type": "collection" },
              { "path": "group/sub/c", "name": "C", "type": "image", "fileName": "c.png", "bounds": { "left": 3, "width": 10, "height": 10 } },
              { "path": "group/b", "name": "B", "type": "image", "fileName": "b.png", "bounds": { "left": 2, "width": 10, "height": 10 } },
              { "path": "root", "name": "Root", "type": "image", "fileName": "root.png", "bounds": { "left": 4, "width": 10, "height": 10 } } ] }
            """);
        var page = session.Resolve<Project_PartialSpriteEditorPage>();
        var editor = (Project_PartialSpriteEditorPageViewModel)page.BindingContext;
        await editor.LoadAsync();
        return editor;
    }

    private static List<float> Drawn(Project_PartialSpriteEditorPageViewModel editor)
    {
        // Each call draws onto a new proxy, so the list holds one Draw pass only; the cast through
        // object reaches the RecordingCanvas behind the ICanvas.
        var canvas = DispatchProxy.Create<ICanvas, RecordingCanvas>();
        editor.PreviewImageDrawable.Draw(canvas, new RectF(0, 0, 100, 80));
        return ((RecordingCanvas)(object)canvas).DrawnLefts;
    }

    private static string[] Rows(Project_PartialSpriteEditorPageViewModel editor) => editor.LayerCollectionItems.Select(i => i.DisplayName).ToArray();

    [Fact]
    public async Task Sprite_editor_lists_root_layers_and_loads_visible_images_in_manifest_order()
    {
        await using var session = await AppSession.StartAsync();
        var editor = await LoadSpriteEditorAsync(session);
        // Before any group is expanded, only the two top-level layers are rows.
        Assert.Equal(["Group", "Root"], Rows(editor));
        var group = editor.LayerCollectionItems[0];

        group.IsExpanded = true;
        Assert.Equal(["Group", "A", "Sub", "B", "Root"], Rows(editor));
        // A, B and Root are made visible while Group itself stays hidden, so only Root, with left
        // 4, is drawn.
        editor.LayerCollectionItems[1].LayerVisible = true;
        editor.LayerCollectionItems[3].LayerVisible = true;
        editor.LayerCollectionItems[4].LayerVisible = true;
        await session.Until(() => Drawn(editor).Count == 1);
        Assert.Equal([4f], Drawn(editor));

        group.LayerVisible = true;
        await session.Until(() => Drawn(editor).Count == 3);
        // Once Group is visible, A and B are drawn after Root. Sub is still hidden, so C is not
        // drawn.
        Assert.Equal([4f, 1f, 2f], Drawn(editor));

        group.LayerVisible = false;
        await session.Until(() => Drawn(editor).Count == 1);

        // Hidden again while its image loads, the layer is not drawn when the load ends.
        var root = editor.LayerCollectionItems[4];
        // Root is switched off, on and off again, so a load starts that ends while the layer is
        // hidden. With Group visible, only A and B are expected.
        root.LayerVisible = false;
        root.LayerVisible = true;
        root.LayerVisible = false;
        group.LayerVisible = true;
        await session.Until(() => Drawn(editor).Count == 2);
        Assert.Equal([1f, 2f], Drawn(editor));
    }

    [Fact]
    public async Task Collapsing_a_group_keeps_a_childs_expanded_state_for_the_next_expand()
    {
        await using var session = await AppSession.StartAsync();
        var editor = await LoadSpriteEditorAsync(session);
        var group = editor.LayerCollectionItems[0];
        group.IsExpanded = true;
        editor.LayerCollectionItems.Single(i => i.DisplayName == "Sub").IsExpanded = true;
        Assert.Equal(["Group", "A", "Sub", "C", "B", "Root"], Rows(editor));
        // C is a child of Sub, which is a child of Group, giving depths 0, 1 and 2.
        Assert.Equal(2, editor.LayerCollectionItems[3].Depth);

        // A is made visible before the collapse and is checked again after the group expands a
        // second time.
        editor.LayerCollectionItems[1].LayerVisible = true;

        group.IsExpanded = false;
        Assert.Equal(["Group", "Root"], Rows(editor));
        group.IsExpanded = true;
        Assert.Equal(["Group", "A", "Sub", "C", "B", "Root"], Rows(editor));
        Assert.True(editor.LayerCollectionItems[1].LayerVisible);
        Assert.Equal(ImageLayerTreeviewItemType.Group, editor.LayerCollectionItems[2].Type);
    }

    [Fact]
    public async Task Story_pages_and_the_profile_popup_are_created_by_the_container()
    {
        await using var session = await AppSession.StartAsync();

        Assert.IsType<StoryPageViewModel>(session.Resolve<StoryPage>().BindingContext);
        Assert.IsType<AddDialoguePageViewModel>(session.Resolve<AddDialogueActionPage>().BindingContext);
        var choose = (ChooseActionTypePageViewModel)session.Resolve<ChooseStoryActionTypePage>().BindingContext;
        // The choice list must cover every StoryActionType value in declaration order.
        Assert.Equal(Enum.GetValues<StoryActionType>(), choose.AllActionTypes.Select(a => a.Type));
        Assert.NotNull(session.Resolve<PopupHelper>().CreateUserProfilePopup(1));
    }
}
