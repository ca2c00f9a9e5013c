/*
 * Declares cancellable asynchronous image loading from a path or URL within a given box width and
 * height, returning either a MAUI graphics image or a stream.
 */
using ProjectStoryBinMaker.Helpers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ProjectStoryBinMaker.Helpers.Interfaces
{
    public interface IScaledImageLoader
    {
        Task<Microsoft.Maui.Graphics.IImage> LoadAsync(string pathOrUrl, int boxW, int boxH, CancellationToken ct);
        Task<Stream> LoadThumbnailAsStreamAsync(string path, int boxW, int boxH, CancellationToken ct);
    }


}
