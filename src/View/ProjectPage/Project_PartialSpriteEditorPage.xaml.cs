/*
 * Code-behind for a MAUI page that edits partial sprites through an injected view model, which
 * also becomes the page's binding context. The view model gets a callback to redraw the preview
 * graphics view and receives that view's rounded pixel size whenever its size changes. Loading
 * starts once the page is loaded, and tree item grids forward their unload to the item's command.
 */
using System;
using Microsoft.Maui.Controls;
using ProjectStoryBinMaker.ViewModel.ProjectPage;

namespace ProjectStoryBinMaker.View.ProjectPage
{
    public partial class Project_PartialSpriteEditorPage : Microsoft.Maui.Controls.ContentPage
    {
        Project_PartialSpriteEditorPageViewModel ViewModel;

        public Project_PartialSpriteEditorPage(
            Project_PartialSpriteEditorPageViewModel vm)
        {
            InitializeComponent();

            ViewModel = vm;
            this.BindingContext = vm;
            // The view model calls this delegate to request a redraw; the null-conditional skips
            // it while the graphics view is null.
            vm.InvalidatePreview = () =>
            {
                this.previewImageGraphicsView?.Invalidate();
            };
            // make sure you update PreviewImageHeight/Width after the first layout:
            previewImageGraphicsView.SizeChanged += (s, e) =>
            {
                // Height and Width are doubles, so 240.6 rounds to 241 before the cast.
                vm.PreviewImageHeight = (int)Math.Round(previewImageGraphicsView.Height);
                vm.PreviewImageWidth = (int)Math.Round(previewImageGraphicsView.Width);
            };
        }

        private async void ContentPage_Loaded(object? sender, EventArgs e)
        {
            try
            {
                // Errors from loading are caught here and shown in an alert, so they do not escape
                // the async void handler.
                await ViewModel.LoadAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message + ex.StackTrace, "OK");
            }
        }

        private async void TreeviewItemMainGrid_Loaded(object? sender, EventArgs e)
        {
           
        }

        private async void TreeviewItemMainGrid_Unloaded(object? sender, EventArgs e)
        {
            // Only grids bound to a tree item run its unload command; other senders are ignored.
            if (sender is Grid g && g.BindingContext is ProjectStoryBinMaker.ViewModel.SpriteEditor.ImageLayerTreeviewItem itm)
                await itm.UnloadedCommand.ExecuteAsync(null);
        }
    }
}
