/*
 * Sorts manifest items into three kinds; Collection is 0, so the default value is Collection.
 */
namespace MauiPlayground.LayeredImage;

public enum ImageManifestItemType
{
    Collection,
    Image,
    Other
}
