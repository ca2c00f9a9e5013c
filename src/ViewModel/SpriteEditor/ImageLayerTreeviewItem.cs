using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;

namespace ProjectStoryBinMaker.ViewModel.SpriteEditor
{
	public partial class ImageLayerTreeviewItem : ObservableObject
	{
		CancellationTokenSource? _cts = null;
		/// <summary>
		/// Keeps the getter from starting overlapping loads.
		/// </summary>
		bool isImageLoading = false;

		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(IsGroup))]
		ImageLayerTreeviewItemType type;

		[ObservableProperty]
		int depth;

		[ObservableProperty]
		string displayName = string.Empty;

		[ObservableProperty]
		bool isExpanded;

		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(ThumbnailImageSource))]
		string imageKey = "image_placeholder.png";

		[ObservableProperty]
		bool layerVisible;

		[ObservableProperty]
		string path;

		[ObservableProperty]
		string parentPath;

		ImageSource thumb;

		// A new key drops the old thumbnail, so the next getter read loads the new one.
		partial void OnImageKeyChanged(string value) => thumb = null;

		/// <summary>
		/// Creates a tree item that loads its thumbnail with the given loader
		/// </summary>
		/// <param name="ThumbLoader">Loads the thumbnail for an image key</param>
		public ImageLayerTreeviewItem(Func<string, CancellationToken, Task<ImageSource>> ThumbLoader)
		{
			thumbLoader = ThumbLoader;
		}

		/// <summary>
		/// The thumbnail image to display
		/// </summary>
		public ImageSource ThumbnailImageSource
		{
			get
			{
				// If the thumbnail is null and not loading, use the folder icon for groups or load the image
				if (thumb == null && !isImageLoading)
				{
					// Groups never call the loader; the file name converts to an image source.
					if (Type == ImageLayerTreeviewItemType.Group)
						thumb = "foldericon.png";
					else
						_ = LoadedAsync();
					return thumb;
				}
				return thumb;
			}
			set
			{
				thumb = value;
				OnPropertyChanged(nameof(ThumbnailImageSource));
			}
		}

		/// <summary>
		/// Is this item a group
		/// </summary>
		public bool IsGroup => Type is ImageLayerTreeviewItemType.Group;

		/// <summary>
		/// Toggle the expanded state, used to collapse/expand groups
		/// </summary>
		[RelayCommand]
		void ToggleExpand() => IsExpanded = !IsExpanded;

		/// <summary>
		/// Load the image as a thumb
		/// </summary>
		[RelayCommand]
		async Task LoadedAsync()
		{
			// Set before the first await so a getter read during the load returns the current
			// thumb instead of starting a second load.
			isImageLoading = true;
			// Cancels the token of any earlier load, and each load gets a fresh token source.
			_cts?.Cancel();
			_cts = new();
			try
			{
				// Writes the field rather than the property, so the change event below is raised
				// once, after the image arrives.
				thumb = await thumbLoader(ImageKey, _cts.Token);
				OnPropertyChanged(nameof(ThumbnailImageSource));
			}
			finally
			{
				// Cleared on failure too, so the next getter read tries again.
				isImageLoading = false;
			}
		}

		/// <summary>
		/// Unload the thumbnail 
		/// </summary>
		[RelayCommand]
		async Task UnloadedAsync()
		{
			_cts?.Cancel();
			// Clearing the thumb means the next getter read starts a new load, or sets the folder
			// icon again for groups.
			ThumbnailImageSource = null;
		}

		/// <summary>
		/// The opposite of <see cref="IsGroup"/>
		/// </summary>
		public bool IsNotGroup
		{
			get
			{
				return !IsGroup;
			}
		}
		Func<string, CancellationToken, Task<ImageSource>> thumbLoader;
	}
}
