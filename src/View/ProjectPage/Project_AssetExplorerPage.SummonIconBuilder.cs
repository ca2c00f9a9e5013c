/*
 * Handles an event by having the current MainPage toggle the asset icon panel, passing its body
 * view, its list entry and a command that resets the project asset prompt flag to false.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using MessagePack;
using ProjectStoryBinMaker.ViewModel.FileManager;

namespace ProjectStoryBinMaker.View.ProjectPage;

public partial class Project_AssetExplorerPage : ContentPage
{
    private async void SummonIconBuilder(object sender, EventArgs e)
    {
        var mainPage = Shell.Current.CurrentPage as MainPage;
        // Both collections need an AssetIconPanel entry, since First throws when nothing matches.
        await mainPage.TogglePanel(bodyViewCollection.First(p => p.GetType() == typeof(AssetIconPanel)),
            listHolder.First(p => p.Control.GetType() == typeof(AssetIconPanel)),
            new Command(() => ViewModel.CurrentProjectAsset_PromptActivator = false));
    }
}
