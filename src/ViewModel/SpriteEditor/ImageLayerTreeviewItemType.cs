/*
 * Two tree item kinds, Image (0) and Group (1); an unset value is Image.
 */
namespace ProjectStoryBinMaker.ViewModel.SpriteEditor;

public enum ImageLayerTreeviewItemType
{
    Image,
    Group
}
