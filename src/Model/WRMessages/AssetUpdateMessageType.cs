/*
 * Three kinds of story asset update; StoryAssetAdded is 0, so an unset value reads as Added.
 */
namespace ProjectStoryBinMaker.Model.WRMessages;

public enum AssetUpdateMessageType
{
    StoryAssetAdded,
    StoryAssetRemoved,
    StoryAssetUpdated
}
