/*
 * Loads a square thumbnail for the bound AssetViewModel, sized from the control's current bounds.
 * Each binding-context change or size allocation restarts the load and cancels the previous one
 * through the shared CancellationTokenSource. Removing the handler also cancels that token. A
 * cached thumbnail is used directly; otherwise one is downloaded and cached, and ThumbnailUri is
 * pointed at the cached file.
 */
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.ViewModel.FileManager;
using F4P4SignalIRLib.Client;
using F4P4SignalIRLib;
using Microsoft.Extensions.DependencyInjection;
using System.Numerics;
using System.Security.Cryptography;


namespace ProjectStoryBinMaker.View;

public class SmartAssetImage : Image
{
    UserService _UserSvc;
    AppDataService _AppDataSvc;
    CancellationTokenSource ThumbFetchCTS;

    public SmartAssetImage()
    {
        this.BindingContextChanged += SmartAssetImage_BindingContextChanged;
        this.HandlerChanged += SmartAssetImage_HandlerChanged;

        _UserSvc = App.Current.Services.GetRequiredService<UserService>();
        _AppDataSvc = App.Current.Services.GetRequiredService<AppDataService>();
    }

    private void SmartAssetImage_HandlerChanged(object? sender, EventArgs e)
    {
        // A null handler means the control has been detached, so any pending fetch is abandoned.
        if (this.Handler == null)
        {
            ThumbFetchCTS?.Cancel();
        }
    }

    private void SmartAssetImage_BindingContextChanged(object? sender, EventArgs e)
    {
        if (this.BindingContext is AssetViewModel vm)
            OnItemBound(vm);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (this.BindingContext is AssetViewModel vm)
            OnItemBound(vm);
    }

    protected virtual async void OnItemBound(AssetViewModel vm)
    {
        try
        {
            // Zero-size bounds before layout skip the load; OnSizeAllocated calls again once a
            // size is known.
            int MaxWidthOrHeight = (int)Math.Max(this.Bounds.Width, this.Bounds.Height);
            if (MaxWidthOrHeight <= 0)
                return;
            MaxWidthOrHeight = Math.Min(MaxWidthOrHeight, 1024);

            // The side is rounded up to a power of two, at least 16: 300 gives 512, 10 gives 16,
            // and 1500 is first clamped to 1024.
            int cachePower = (int)Math.Max(16, BitOperations.RoundUpToPowerOf2((uint)MaxWidthOrHeight));

            ThumbFetchCTS?.Cancel();
            ThumbFetchCTS = new CancellationTokenSource();

            // The short delay collapses bursts of size and binding events. A newer call cancels
            // this one, and the outer catch swallows the exception.
            await Task.Delay(30, ThumbFetchCTS.Token);
            var token = ThumbFetchCTS.Token;

            int width = cachePower;
            int height = cachePower;

            // The key combines asset URI, user id and size, so each user and size gets its own
            // cached file.
            string cacheFileName = $"{vm.Uri}{_UserSvc.ProjectCenter.CurrentUser.UserId}{cachePower}x{cachePower}_Thumb.webp";

            if(vm.ThumbnailUri.Equals(cacheFileName))//if we are showing the correct size thumb we dont need to update
                return;

            if (_AppDataSvc.CacheExists(cacheFileName))
            {
                vm.ThumbnailUri = _AppDataSvc.GetCachedFilePath(cacheFileName);
                return;
            }

            try
            {
                string url = Utils.Helpers.BuildUrl($"/project/files/thumbnail/stream/{vm.Uri}",
                                                                    new[] { ("Width", $"{width}"), ("Height", $"{height}") });
                // After caching, ThumbnailUri is set only if caching did not fault, the file
                // exists and this request was not superseded.
                await _AppDataSvc.CacheStreamAsync(cacheFileName, await F4P4Client.DownloadThumbnailStreamAsync(_UserSvc.HttpClient, url, token)).ContinueWith((Task, State) =>
                {
                    try
                    {
                        if (!Task.IsFaulted && _AppDataSvc.CacheExists(cacheFileName))
                        {
                            token.ThrowIfCancellationRequested();
                            vm.ThumbnailUri = _AppDataSvc.GetCachedFilePath(cacheFileName);
                        }
                    }
                    catch (OperationCanceledException) { }
                }, null);
            }
            catch (OperationCanceledException)
            {
                // cancelled, ignore
            }
            catch (Exception)
            {
                // network error, ignore
            }
        }
        catch (OperationCanceledException) { }
    }
}
