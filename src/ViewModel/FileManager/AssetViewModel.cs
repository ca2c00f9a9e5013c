/*
 * Observable model of one project asset. The toolkit generates change-notifying properties from
 * the annotated fields, and CreateFromDto copies an asset information DTO into a new instance,
 * filling defaults for missing values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.IO;
using F4P4SignalIRLib.DTOs;
using F4P4StoryLib.StoryLibExternal.Asset;

namespace ProjectStoryBinMaker.ViewModel.FileManager
{
	public partial class AssetViewModel : ObservableObject
	{
		[ObservableProperty]
		int assetId;
		[ObservableProperty]
		int projectId;

        [ObservableProperty]
        string assetPath;
		[ObservableProperty]
        StoryAssetType assetType;
		
		/// <summary>
		/// Computed on each read and not generated, so no change notification is raised for it; a
		/// path of "art/cover.png" gives "cover.png".
		/// </summary>
		public string AssetName => Path.GetFileName(AssetPath);
        [ObservableProperty]
        string? uri;

        [ObservableProperty]
        string? contentType;

        [ObservableProperty]
        string thumbnailUri = "image_placeholder.png";

		public static AssetViewModel CreateFromDto(AssetInformationDto dto)
		{
			// A null DTO thumbnail falls back to the field's placeholder image, and a null content
			// type becomes "Unknown".
			return new AssetViewModel
			{
				Uri = dto.Uri,
				AssetId = dto.AssetId,
				AssetType = dto.Type,
				AssetPath = dto.LogicalPath,
				ThumbnailUri = dto.ThumbnailUri ?? "image_placeholder.png",
				ContentType = dto.ContentType ?? "Unknown",
				ProjectId = dto.ProjectId,
			};
		}

    }
}
