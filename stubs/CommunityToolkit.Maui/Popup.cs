// Stand-in for CommunityToolkit.Maui (not served here): a Popup is shown on a modal page over the
// calling page until it closes with a result.
using CommunityToolkit.Maui.Views;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        internal TaskCompletionSource<object?> Closed { get; } = new();

        /// <summary>
        /// In this stub, CloseAsync ignores the token and only completes Closed, and ShowPopupAsync
        /// then pops the modal page, whereas the toolkit's CloseAsync closes the popup itself.
        /// </summary>
        public Task CloseAsync(object? result = null, CancellationToken token = default)
        {
            Closed.TrySetResult(result);
            return Task.CompletedTask;
        }
    }

    public interface IPopupResult<T>
    {
        T? Result { get; }
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        public static async Task<IPopupResult<T>> ShowPopupAsync<T>(this Page page, Popup popup)
        {
            await page.Navigation.PushModalAsync(new ContentPage { Content = popup }, false);
            var result = await popup.Closed.Task;
            await page.Navigation.PopModalAsync(false);
            return new PopupResult<T>(result is T value ? value : default);
        }

        private sealed record PopupResult<T>(T? Result) : IPopupResult<T>;
    }
}
