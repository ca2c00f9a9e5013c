using CommunityToolkit.Maui.Views;
using F4P4SignalIRLib.DTOs;

namespace ProjectStoryBinMaker.Popups;

/// <summary>
/// Asks for a game client token's name and expiry; closes with the request, or with null when
/// cancelled.
/// </summary>
public partial class GameClientTokenCreationPopup : Popup
{
    public GameClientTokenCreationPopup()
    {
        InitializeComponent();
        ExpiresAtPicker.Date = DateTime.Today.AddDays(30);
    }

    private async void Create_Clicked(object sender, EventArgs e)
    {
        await CloseAsync(new GameClientTokenCreationRequestDto
        {
            TokenName = TokenNameEntry.Text ?? string.Empty,
            ExpiresAt = ExpiresAtPicker.Date ?? DateTime.Today,
        });
    }

    private async void Cancel_Clicked(object sender, EventArgs e) => await CloseAsync(null);
}
