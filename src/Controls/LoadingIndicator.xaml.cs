/*
 * Slides a bar across the view on a repeating timer while the bindable Showing flag is true. Each
 * timer tick moves to the UI dispatcher, parks the bar just left of the view, then translates it
 * past the right edge over one second. Setting Showing or reloading the view schedules ticks every
 * 1450 ms; clearing Showing or unloading ends the repeats.
 */
using System;

namespace ProjectStoryBinMaker.Controls;

public partial class LoadingIndicator : ContentView
{
    #region layout Fields
    public int BarWidth { get; set; } = 100;
    #endregion layout Fields

    System.Threading.Timer LoadingWorker;

    #region Layout methods, down here because they are load specific.
    public LoadingIndicator()
    {
        InitializeComponent();
        // A due time of 0 with an infinite period runs one tick at once, then waits for Change to
        // schedule repeats.
        LoadingWorker = new System.Threading.Timer(
                LoadingWorker_Elapsed, null, 0, Timeout.Infinite);
        // Stopped while the view is off the page, and started again when it comes back showing.
        Unloaded += (s, e) => LoadingWorker.Change(Timeout.Infinite, Timeout.Infinite);
        Loaded += (s, e) => { if (Showing) LoadingWorker.Change(0, 1450); };
    }

    private void LoadingWorker_Elapsed(object? state)
    {
        // Timer callbacks run on a pool thread, so view changes go through the dispatcher.
        Dispatcher.Dispatch(async () =>
        {
            try
            {
                // With BarWidth 100, the bar starts at -101 and ends at Width + 100.
                ProgressBar.TranslationX = -(BarWidth + 1);
                await Task.Delay(50);
                await ProgressBar.TranslateTo(this.Width + BarWidth, 0, 1000, Easing.Linear);

                ProgressBar.WidthRequest = BarWidth;
            }
            catch (Exception) { }
        });
    }

    #region Bindable Properties

    public static readonly BindableProperty ShowingProperty =
        BindableProperty.Create(nameof(Showing), typeof(bool), typeof(LoadingIndicator), defaultValue: false, defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnShowingChanged);
    public bool Showing
    {
        get => (bool)GetValue(ShowingProperty);
        set => SetValue(ShowingProperty, value);
    }

    private static void OnShowingChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is LoadingIndicator view && newValue is bool isLoading)
        {
            view.ProgressBar.IsVisible = isLoading;
            if (isLoading)
                view.LoadingWorker.Change(0, 1450);
            else
                view.LoadingWorker.Change(0, Timeout.Infinite);
        }
    }
    #endregion Bindable Properties
    #endregion Layout methods, down here because they are load specific.
}
