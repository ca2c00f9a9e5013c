/*
 * Lists two items, Username (0) and RefreshToken (1), with numbers taken from declaration order.
 */
namespace ProjectStoryBinMaker.Model;


#region Types
public enum SecureStorageItem
{
    Username,
    RefreshToken
}
#endregion
