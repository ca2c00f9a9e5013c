// Stand-in for the maker's story library: the asset types the app names.
namespace F4P4StoryLib.StoryLibExternal.Asset
{
    [Flags]
    public enum StoryAssetType
    {
        Asset = 1,
        AssetCollection = 2
    }
}

namespace F4P4StoryLib.StoryLibExternal.Asset.Interfaces
{
    public interface IStoryAsset
    {
    }
}
