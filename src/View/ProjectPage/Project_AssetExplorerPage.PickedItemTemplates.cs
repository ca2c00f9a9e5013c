/*
 * Defines three static item templates for picked files, built by one factory and differing only in
 * which item property the label shows. Each template displays a label whose tap gesture carries
 * the whole bound item as its command parameter.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Maui.Controls;
using ProjectStoryBinMaker.ViewModel;
using ProjectStoryBinMaker.ViewModel.FileManager;

namespace ProjectStoryBinMaker.View.ProjectPage
{
    public partial class Project_AssetExplorerPage : ContentPage
    {
        private static readonly DataTemplate PickedImageItemTemplate =
            CreatePickedFileTemplate(nameof(PickedFileViewModel.FileName));

        private static readonly DataTemplate PickedAudioItemTemplate =
            CreatePickedFileTemplate(nameof(PickedFileViewModel.FullPath));

        private static readonly DataTemplate PickedTextItemTemplate =
            CreatePickedFileTemplate(nameof(PickedFileViewModel.ContentType));

        private static DataTemplate CreatePickedFileTemplate(string displayPath)
            => new DataTemplate(() =>
            {
                var label = new Label();
                // displayPath is resolved against each item's BindingContext when the item is
                // shown.
                label.SetBinding(Label.TextProperty, new Binding(displayPath));

                var tap = new TapGestureRecognizer();
                // SelfPath binds to the item itself rather than to one of its properties.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(Binding.SelfPath));
                label.GestureRecognizers.Add(tap);

                return label;
            });
    }
}
