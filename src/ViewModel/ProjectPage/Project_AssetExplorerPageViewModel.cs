/*
 * Lists the assets of one folder of the project open in the user's ProjectCenter, navigates into
 * collections and filters the folder by search text. The folder is CurrentDirectory, and its
 * assets are shown in CurrentAssetsPage. The create, upload, move, download, edit and delete
 * commands only raise OnRightPanelStatusChangeRequested so the view can switch its side panel. The
 * work is done by the create button and the upload of picked files. Newly created assets reach the
 * page through AssetUpdateMessage, not from the calls that create them. New paths are
 * CurrentDirectory joined with a name, with backslashes turned into forward slashes.
 */
using ProjectStoryBinMaker.Model.WRMessages;
using ProjectStoryBinMaker.Services;
using ProjectStoryBinMaker.ViewModel.FileManager;
using F4P4StoryLib.StoryLibExternal.Asset;
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Maui.Storage;
using ProjectStoryBinMaker.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;

namespace ProjectStoryBinMaker.ViewModel.ProjectPage
{
    public partial class Project_AssetExplorerPageViewModel : BaseViewModel
    {
        #region FILELD_AND_PROPS&SERVICES

        //FIELDS
        UserService _UserSvc;
        /// <summary>
        /// Set by a single click so the details panel knows which asset to show.
        /// </summary>
        [ObservableProperty] private AssetViewModel selectedAsset;
        string PreviousDirectory = "";
        /// <summary>
        /// Starts at the root "/". The message handler compares it as an exact string with an
        /// asset's parent folder, so a trailing slash or a backslash here would stop new assets
        /// from appearing.
        /// </summary>
        string CurrentDirectory = "/";
        //UI PROPS
        [ObservableProperty] private string rightPanelHeaderText;
        /// <summary>
        /// Used as the last path segment of the collection created by the create button.
        /// </summary>
        [ObservableProperty] private string nameOfAssetToCreateText;
        /// <summary>
        /// The generated notification fires only when the collection itself is replaced, not when
        /// items are added to it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(UploadMenuUploadButtonTextColor))]
        private ObservableCollection<PickedFileViewModel> pickedFiles = new();
        [ObservableProperty] private string searchText;

        /// <summary>
        /// Starts at five columns.
        /// </summary>
        [ObservableProperty] private int assetsGridSpan = 5;
        /// <summary>
        /// Read through the UserService on every access, so it follows whatever ProjectCenter that
        /// service holds at the time.
        /// </summary>
        Services.ProjectCenter _ProjectCenter => _UserSvc.ProjectCenter;
        private AppDataService _AppDataSvc;

        public Microsoft.Maui.Graphics.Color UploadMenuUploadButtonTextColor
        {
            get
            {
                if (PickedFiles.Count > 0)
                    return Colors.Lime;
                else
                    return Colors.Red;
            }
        }
        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public List<string> SelectableAssetTypes => new() { "AssetCollection" };

        #endregion

        #region EVENTS

        /// <summary>
        /// Raised by the click and command handlers. The subscriber decides what each mode shows.
        /// </summary>
        public event EventHandler<AssetExplorerRightSidePanelMode> OnRightPanelStatusChangeRequested;

        #endregion

        #region PROPS

        //PERFORMANCE RELATED
        private SemaphoreSlim ThumbnailSemaph = new SemaphoreSlim(32);

        /// <summary>
        /// Additions go through AddAssetToCurrentAssetPage on the UI dispatcher, while LoadAsync
        /// and the search clear it directly.
        /// </summary>
        public ObservableCollection<AssetViewModel> CurrentAssetsPage { get; set; } = new();
        #endregion

        #region CONSTRUCTOR
        public Project_AssetExplorerPageViewModel(UserService usersvc,AppDataService DataSvc)
        {
            _UserSvc = usersvc;
            _AppDataSvc = DataSvc;

            // Only StoryAssetAdded messages for the open project whose parent folder equals
            // CurrentDirectory are shown; other types and other folders are ignored, so renames or
            // deletes do not update the page here.
            WeakReferenceMessenger.Default.Register<AssetUpdateMessage>(this, (r, m) =>
            {
                //Add the asset when it was created in the current directory.
                string modificationDir = System.IO.Path.GetDirectoryName(m.AssetInfo.LogicalPath)==null ? "/" : System.IO.Path.GetDirectoryName(m.AssetInfo.LogicalPath).Replace("\\", "/");
                // A LogicalPath of "/a/b.png" gives "\a" from GetDirectoryName on Windows, which
                // the Replace turns into "/a". A root-level path whose directory name is null maps
                // to "/".
                if (m.ProjectId == _ProjectCenter.OpenProject?.ProjectID && modificationDir.Equals(CurrentDirectory))
                {
                    if(m.MessageType== AssetUpdateMessageType.StoryAssetAdded)
                        AddAssetToCurrentAssetPage(m.AssetInfo);
                    return;
                }
            });
        }
        #endregion

        #region METHODS

        /// <summary>
        /// The view model is built on the calling thread. Only the collection change is posted to
        /// the UI dispatcher. Collections go to the front, so collections A then B end up as B, A
        /// ahead of every plain asset.
        /// </summary>
        public void AddAssetToCurrentAssetPage(AssetInformationDto item)
        {
            AssetViewModel itemToAdd= AssetViewModel.CreateFromDto(item);

            Shell.Current.Dispatcher.Dispatch(() =>
            {
                if(item.Type == StoryAssetType.AssetCollection)
                    CurrentAssetsPage.Insert(0, itemToAdd);
                else
                    CurrentAssetsPage.Add(itemToAdd);
            });
        }

        /// <summary>
        /// Sets IsBusy, empties the page and refills it from the server listing of
        /// CurrentDirectory. Only a HubException is shown as an alert; any other exception reaches
        /// the caller after IsBusy is reset.
        /// </summary>
        public async Task LoadAsync()
        {
            try
            {
                IsBusy = true;
                CurrentAssetsPage.Clear();

                foreach (var item in  await _ProjectCenter.GetAssetsInPath(_ProjectCenter.OpenProject.ProjectID, CurrentDirectory))
                {
                    AddAssetToCurrentAssetPage(item);
                }
            }
            catch (HubException hubEx)
            {
                await Shell.Current.DisplayAlert("Hub Error", hubEx.Message, "OK");
            }
            finally { IsBusy = false; }
        }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Blank paths and a missing open project are ignored, leaving both directory fields
        /// untouched.
        /// </summary>
        public async Task NavigateToDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || _ProjectCenter.OpenProject == null) return;

            PreviousDirectory = CurrentDirectory;
            CurrentDirectory = path;

            await LoadAsync();
        }

        /// <summary>
        /// The toolkit drops the "On" prefix when naming the generated command, so this one is
        /// bound as AssetClickCommand.
        /// </summary>
        [RelayCommand]
        async Task OnAssetClick(AssetViewModel asset)
        {
            if (asset == null || _ProjectCenter.OpenProject == null)
                return;
            SelectedAsset = asset;
            OnRightPanelStatusChangeRequested?.Invoke(this,AssetExplorerRightSidePanelMode.AssetDetails);
        }

        [RelayCommand]
        async Task OnAssetDoubleClick(AssetViewModel asset)
        {
            if (asset == null || _ProjectCenter.OpenProject == null)
                return;

            // Only collections can be entered; double clicking a plain asset does nothing.
            if (asset.AssetType.HasFlag(StoryAssetType.AssetCollection))
            {
                // The collection's AssetPath becomes CurrentDirectory, so it must match the parent
                // folders that incoming messages carry.
                await NavigateToDirectory(asset.AssetPath);
            }
        }

        /// <summary>
        /// Opens the create panel only. The collection is made by OnCreateDesiredAssetBtn.
        /// </summary>
        [RelayCommand]
        private async Task OnCreateAsset()
        {
            if (_ProjectCenter.OpenProject == null)
                return;
            OnRightPanelStatusChangeRequested?.Invoke(this, AssetExplorerRightSidePanelMode.Create);

        }
        [RelayCommand]
        private async Task OnUploadAsset()
        {
            if (_ProjectCenter.OpenProject == null)
                return;
            OnRightPanelStatusChangeRequested?.Invoke(this, AssetExplorerRightSidePanelMode.Upload);
        }

        [RelayCommand]
        private async Task OnMoveAsset()
        {
            if (_ProjectCenter.OpenProject == null)
                return;
            OnRightPanelStatusChangeRequested?.Invoke(this, AssetExplorerRightSidePanelMode.Move);
        }

        [RelayCommand]
        private async Task OnDownloadAsset()
        {
            if (_ProjectCenter.OpenProject == null)
                return;
            OnRightPanelStatusChangeRequested?.Invoke(this, AssetExplorerRightSidePanelMode.Download);
        }

        [RelayCommand]
        private async Task OnEditAsset()
        {
            if (_ProjectCenter.OpenProject == null)
                return;
            OnRightPanelStatusChangeRequested?.Invoke(this, AssetExplorerRightSidePanelMode.Edit);
        }

        [RelayCommand]
        private async Task OnDeleteAsset()
        {
            if (_ProjectCenter.OpenProject == null)
                return;

            OnRightPanelStatusChangeRequested?.Invoke(this, AssetExplorerRightSidePanelMode.Delete);

        }
        [RelayCommand]
        private async Task OnPickFile()
        {
            // Cleared before the picker opens, so cancelling the picker leaves no files selected.
            PickedFiles.Clear();
            var pickedFiles = await FilePicker.Default.PickMultipleAsync();
            foreach (var pickedFile in pickedFiles.Select(x => new PickedFileViewModel(x)))
                this.PickedFiles.Add(pickedFile);

            // Raised by hand because adding items does not trigger the generated notification.
            OnPropertyChanged(nameof(UploadMenuUploadButtonTextColor));
        }

        [RelayCommand]
        private async Task OnUploadPickedFiles()
        {
            if (PickedFiles.Count == 0)
            {
                await Shell.Current.DisplayAlert("INFO", "Pick some files first.", "OK");
                return;
            }

            // The folder and the files are taken now, so navigating or picking again while the
            // files hash changes neither.
            var uploadDirectory = CurrentDirectory;
            var filesToUpload = PickedFiles.ToList();
            // Not awaited: the command returns at once while hashing and uploading go on in the
            // background.
            Task.Run(async () =>
            {
                // Each file is opened twice: once here for hashing and again in the callback for
                // the upload.
                foreach (var pf in filesToUpload)
                    _UserSvc.StartHashCalculationJob(pf.FileName, "Hashing", await pf.File.OpenReadAsync(),
                        async (ResultHash) =>
                        {
                            // The upload path is the folder open when the upload started plus the
                            // file name.
                            var StartUrl = "/project/files/upload/stream";

                            // With uploadDirectory "/img" and FileName "cat.png", the path sent is
                            // "/img/cat.png"; at the root it is "/cat.png".
                            var parameters = new (string, string)[]
                            {
                                ("ProjectId", $"{_ProjectCenter.OpenProject.ProjectID}"),
                                ("AssetId", "-1"),
                                ("FileInformation.Path", System.IO.Path.Join(uploadDirectory, System.IO.Path.GetFileName(pf.FileName)).Replace("\\", "/") ?? ""),
                                ("FileInformation.Hash", ResultHash ?? ""),
                                ("FileInformation.AssetType", $"{StoryAssetType.Asset}"),
                                ("FileInformation.ContentType", pf.File.ContentType ?? "")
                            };

                            var dataNextRequest = Utils.Helpers.BuildUrl(StartUrl, parameters);

                            // Runs only after the hash of this file is known, since the hash
                            // travels in the query string built above.
                            _UserSvc.StartUploadJob(pf.FileName, pf.File.ContentType, dataNextRequest, await pf.File.OpenReadAsync(),"application/octet-stream");
                        }, false);
            });
        }

        [RelayCommand]
        private async Task OnCreateDesiredAssetBtn()
        {
            try
            {
                // The new collection is created in CurrentDirectory; it appears on the page
                // through the AssetUpdateMessage StoryAssetAdded handler, not from this call.
                await _ProjectCenter.AddStoryAsset(_ProjectCenter.OpenProject.ProjectID, new AssetCreationRequestDto()
                {
                    AssetType = StoryAssetType.AssetCollection,
                    LogicalAssetPath = $"{System.IO.Path.Join(CurrentDirectory, NameOfAssetToCreateText).Replace('\\', '/')}",
                });
            }
            catch (Exception ex)
            {
                // Any failure of the create call, including a missing open project, is shown here
                // instead of being thrown.
                await Shell.Current.DisplayAlert("Error", ex.Message, "OK");
            }
        }


        private CancellationTokenSource _searchCts;

        [RelayCommand]
        private async Task OnPerformSearch()
        {
            // Stays the default token if the method fails before a new source exists, so the
            // finally block still clears IsBusy.
            CancellationToken token = default;
            try
            {
                // Cancelling the token of a search still running makes that search stop without
                // adding its results.
                _searchCts?.Cancel();
                _searchCts = new CancellationTokenSource();
                token = _searchCts.Token;
                IsBusy = true;

                // Emptied before the request, so the page stays blank while the server filters.
                CurrentAssetsPage.Clear();
                var matches =
                    await _ProjectCenter.GetAssetsInPathFilterBy(_ProjectCenter.OpenProject.ProjectID,
                        CurrentDirectory, SearchText);
                // The server call takes no token, so cancellation is checked only once it returns
                // and again before each item is added.
                token.ThrowIfCancellationRequested();

                foreach (var item in matches)
                {
                    token.ThrowIfCancellationRequested();

                    AddAssetToCurrentAssetPage(item);
                }
            }
            catch (OperationCanceledException)
            {
                // The newer search that cancelled this one fills the page.
                return;
            }
            catch (HubException hubEx)
            {
                await Shell.Current.DisplayAlert("Hub Error", hubEx.Message, "OK");
                return;
            }
            finally
            {
                // A cancelled search leaves the busy flag to the newer one.
                if (!token.IsCancellationRequested) IsBusy = false;
            }
        }

        #endregion
    }
}
