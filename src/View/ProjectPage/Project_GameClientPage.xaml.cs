/*
 * Hosts the view model's UI: it gives the view model a delegate that opens the token-creation
 * popup and returns what the user submits, and it reloads view-model data whenever the page
 * appears, showing any load failure as an alert.
 */
using CommunityToolkit.Maui.Extensions;
using F4P4SignalIRLib.DTOs;
using ProjectStoryBinMaker.ViewModel.ProjectPage;
namespace ProjectStoryBinMaker.View.ProjectPage;

public partial class Project_GameClientPage : ContentPage
{
    Project_GameClientPageViewModel ViewModel;
    public Project_GameClientPage(Project_GameClientPageViewModel VM)
    {
        InitializeComponent();
        ViewModel = VM;
        // The view model calls this delegate to ask the page for a popup.
        ViewModel.ShowGameClientTokenCreationPopup = ShowPopupAsync;
        BindingContext = VM;
    }
    private async Task<GameClientTokenCreationRequestDto?> ShowPopupAsync()
    {
        var popup = new Popups.GameClientTokenCreationPopup();
        var res = await this.ShowPopupAsync<GameClientTokenCreationRequestDto>(popup);
        return res.Result;
    }
    /// <summary>
    /// Exceptions are caught here because the handler is async void.
    /// </summary>
    private async void ContentPage_Appearing(object sender, EventArgs e)
    {
        try
        {
           await ViewModel.LoadAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "ok");
        }
    }
}
