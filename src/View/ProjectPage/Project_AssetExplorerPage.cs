/*
 * Code-behind for an asset browser page with a right-side flyout of eight tab borders and an asset
 * grid whose column count follows its width. A panel-mode event from the view model shows the
 * matching tab, sets the header text and slides the flyout in. The flyout's open state is saved
 * under one preferences key and restored in OnAppearing before assets load in the background.
 * Width changes start a debounced task that recomputes the grid span.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProjectStoryBinMaker.ViewModel.ProjectPage;

namespace ProjectStoryBinMaker.View.ProjectPage;

public partial class Project_AssetExplorerPage : ContentPage
{
	Project_AssetExplorerPageViewModel _viewModel;
	public Project_AssetExplorerPage(Project_AssetExplorerPageViewModel vm)
	{
		InitializeComponent();
		_viewModel = vm;

		LastWidth = (int)AssetsCollectionView.Width;

		BindingContext = vm;
		// Array order matters: tab i is shown when the mode converts to the integer i, so the enum
		// values must line up with RPTab1 to RPTab8.
		RPTabs = [RPTab1, RPTab2,RPTab3,RPTab4,RPTab5, RPTab6, RPTab7, RPTab8];

		vm.OnRightPanelStatusChangeRequested += Vm_OnRightPanelStatusChangeRequested;

		
		assetsCollectionViewLastWidth = AssetsCollectionView.Bounds.Width;
    }

    private void Vm_OnRightPanelStatusChangeRequested(object? sender, AssetExplorerRightSidePanelMode e)
    {
        if(e.Equals(AssetExplorerRightSidePanelMode.AssetDetails) || 
			e.Equals(AssetExplorerRightSidePanelMode.Move) ||
			e.Equals(AssetExplorerRightSidePanelMode.Download) || 
			e.Equals(AssetExplorerRightSidePanelMode.Edit) || 
			e.Equals(AssetExplorerRightSidePanelMode.Delete))
		{
			// For these five modes an alert is shown when no asset is selected, but the tab below
			// still switches.
			if(_viewModel.SelectedAsset == null)
			{
				DisplayAlert("Alert","Select an asset first.", "OK");
			}
		}

        for (int i = 0; i < RPTabs.Length; i++)
        {
            RPTabs[i].IsVisible = false;

            // A mode whose integer value falls outside 0 to 7 leaves every tab hidden.
            if (i == (int)e)
                RPTabs[i].IsVisible = true;
        }
		_viewModel.RightPanelHeaderText = e.ToString();

		if(RightFlyout.IsVisible==false)
		{
			RightFlyout.IsVisible = true;
			Dispatcher.Dispatch(async () => await RightFlyout.TranslateTo(0, 0, 150, Easing.CubicOut));
			Preferences.Set(RightPanelStatusKey, true);
		}

    }

    protected override async void OnAppearing()
	{
		try
		{
			base.OnAppearing();
			
			//open the panel if it was open before
            if (Preferences.ContainsKey(RightPanelStatusKey))
            {
				bool RPCurrentStatus = Preferences.Get(RightPanelStatusKey, false); //Status, default value
                if (RPCurrentStatus == false) //if closed before, hide it
                {
                    RightFlyout.IsVisible = false;
                    // Zero duration places the flyout 350 units to the right at once, the same
                    // offset the close button slides it to.
                    await RightFlyout.TranslateTo(350, 0, 0, Easing.CubicIn); //without animation
                }
                else
                {
                    RightFlyout.IsVisible = true;
                    await RightFlyout.TranslateTo(0, 0, 0, Easing.CubicOut);
                }
            }
            
			// LoadAsync runs on a pool thread; the continuation checks for a fault and dispatches
			// the alert back to the UI thread.
			await Task.Run(async () => { await _viewModel.LoadAsync(); }).ContinueWith(async t =>
			{
				if (t.Exception != null)
				{
					await Dispatcher.DispatchAsync(() => DisplayAlert("Error", t.Exception.Message, "ok"));
				}
			}).Unwrap();

		}
		catch (Exception ex)
		{
			await DisplayAlert("Error", "Something went wrong. try restarting the app.", "OK");
		}
	}
	private int LastWidth;
    private Border[] RPTabs;
    private double assetsCollectionViewLastWidth;

    protected override void OnSizeAllocated(double width, double height)
	{

		try
		{
			// Returns early unless the collection view's width changed, so only width changes
			// restart the debounce.
			if (assetsCollectionViewLastWidth == AssetsCollectionView.Bounds.Width && assetsCollectionViewLastWidth != -1)
				return;

			assetsCollectionViewLastWidth = AssetsCollectionView.Bounds.Width;

			// Resetting delay extends the shared debounce window, and cancelling the old token
			// stops the earlier task, so only the latest resize sets the span.
			delay = 50;

			_resizeCts?.Cancel();
			_resizeCts = new CancellationTokenSource();
			var token = _resizeCts.Token;

			DebouncedResizeAsync(token);
		}
		catch(TaskCanceledException ex)
		{
		}
		finally
		{
            base.OnSizeAllocated(width, height);

			assetsCollectionViewLastWidth = AssetsCollectionView.Bounds.Width;
        }

    }

    private void MainPageRef_SizeChanged(object sender, EventArgs e)
    {
    }
    private async void AssetsCollectionView_SizeChanged(object sender, EventArgs e)
	{
		
	}
	private CancellationTokenSource _resizeCts = new();
    int delay = 50;
    private async Task DebouncedResizeAsync(CancellationToken token)
	{
		try
		{
			var stopWatch = System.Diagnostics.Stopwatch.StartNew();
			// Polls every 20 ms and subtracts real elapsed time, so 50 drops to about 30, then 10,
			// then below zero, about 60 ms after the last resize.
			while (delay >= 0)
			{
				await Task.Delay(20, token);
				delay = (int)(delay - stopWatch.ElapsedMilliseconds);
				stopWatch.Restart();
			}
			
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				await Task.Yield();
				// One column per 130 units, never fewer than one: width 400 gives 3, width 100
				// gives 1.
				int span = Math.Max(1, (int)(AssetsCollectionView.Bounds.Width / 130));
				try
				{
					_viewModel.AssetsGridSpan = span;
				}
				catch (Exception ex) { }
			});
		}
		catch (TaskCanceledException) { }
	}

	private async void OpenRightFlyoutBtn_Clicked(object sender, EventArgs e)
	{
		if (RightFlyout.IsVisible == false)
		{
			RightFlyout.IsVisible = true;
			// Opening shows the flyout before sliding it in; closing slides it out before hiding
			// it, so both animations stay visible.
			await RightFlyout.TranslateTo(0, 0, 150, Easing.CubicOut);
			Preferences.Set(RightPanelStatusKey, true);
		}
		else
		{
			await RightFlyout.TranslateTo(350, 0, 150, Easing.CubicIn);
			RightFlyout.IsVisible = false;
			Preferences.Set(RightPanelStatusKey, false);
		}

    }

    string RightPanelStatusKey = "ProjectAssetsRightPanelStatus";
}
