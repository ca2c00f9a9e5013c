/*
 * Reads an image file through the Windows imaging APIs and scales it to the size that
 * ImageHelpers.FitBox computes from the image's pixel size and the given box. It re-encodes the
 * scaled pixels as PNG in memory. Each method opens the file, decodes it with Fant interpolation,
 * applies EXIF orientation and encodes the result. Two methods hand back a readable stream
 * positioned at its start, and the third wraps that PNG in a MAUI IImage. The class keeps no state
 * between calls.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;      // PlatformImage
using ProjectStoryBinMaker.Helpers;
using ProjectStoryBinMaker.Helpers.Interfaces;
// Windows.* APIs:
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace ProjectStoryBinMaker.Platforms.Windows;

public class ScaledImageLoader : IScaledImageLoader
{
    public async Task<Stream?> LoadThumbnailAsStreamAsync(string path, int boxW, int boxH, CancellationToken ct)
    {
        // Null comes back for a blank path or when both box sides are zero or negative; if only
        // one side is non-positive, the call still goes ahead and FitBox gets that value.
        if (string.IsNullOrWhiteSpace(path) || (boxW <= 0 && boxH <= 0)) return null;

        var file = await StorageFile.GetFileFromPathAsync(path);
        // The source stream is disposed when the method returns, which happens only after the
        // pixels have been detached into a managed array.
        using var src = await file.OpenReadAsync();

        var decoder = await BitmapDecoder.CreateAsync(src);
        var (width, height) = ImageHelpers.FitBox((int)decoder.PixelWidth, (int)decoder.PixelHeight, boxW, boxH);

        // Math.Max keeps the decoder's target at least one pixel on each side, even when FitBox
        // yields zero.
        var scaling = new BitmapTransform
        {
            ScaledWidth  = (uint)Math.Max(1, width),
            ScaledHeight = (uint)Math.Max(1, height),
            InterpolationMode = BitmapInterpolationMode.Fant
        };

        // Pixels are requested as premultiplied Bgra8, the same format and alpha mode that
        // SetPixelData declares below, so the bytes go to the encoder unchanged. EXIF rotation is
        // applied here, so the encoded PNG carries upright pixels.
        var provider = await decoder.GetPixelDataAsync(
            BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            scaling, ExifOrientationMode.RespectExifOrientation,
            ColorManagementMode.DoNotColorManage);

        // For Bgra8, this array holds four bytes per pixel of the scaled image.
        var pixels = provider.DetachPixelData();

        // The returned stream owns the in-memory buffer, so it is not disposed here
        var output = new InMemoryRandomAccessStream();
        // The encoder writes into output, and nothing is committed until FlushAsync.
        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, output);

        encoder.SetPixelData(
            BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            (uint)width, (uint)height,
            decoder.DpiX, decoder.DpiY, pixels);

        await encoder.FlushAsync();
        // Rewinding is needed because encoding leaves the position at the end, and a caller would
        // otherwise read zero bytes.
        output.Seek(0);
        return output.AsStreamForRead();
    }

    /// <summary>
    /// Runs the same decode, scale and PNG-encode pipeline as LoadThumbnailAsStreamAsync and
    /// returns the same kind of stream.
    /// </summary>
    public async Task<Stream?> LoadAsStreamAsync(string path, int boxW, int boxH, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(path) || (boxW <= 0 && boxH <= 0)) return null;

        var file = await StorageFile.GetFileFromPathAsync(path);
        using var src = await file.OpenReadAsync();

        var dec = await BitmapDecoder.CreateAsync(src);

        // same MAX-only policy
        var (dw, dh) = ImageHelpers.FitBox((int)dec.PixelWidth, (int)dec.PixelHeight, boxW, boxH);

        var transform = new BitmapTransform
        {
            ScaledWidth  = (uint)Math.Max(1, dw),
            ScaledHeight = (uint)Math.Max(1, dh),
            InterpolationMode = BitmapInterpolationMode.Fant // sharper downscale than Linear
        };

        var pix = await dec.GetPixelDataAsync(
            BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            transform, ExifOrientationMode.RespectExifOrientation,
            ColorManagementMode.DoNotColorManage);

        var bytes = pix.DetachPixelData();

        // Encode PNG from the SCALED pixels (no @2x or other OS post-scale)
        var mem = new InMemoryRandomAccessStream();
        var enc = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, mem);

        enc.SetPixelData(
            BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            (uint)dw, (uint)dh,
            dec.DpiX, dec.DpiY, bytes);

        await enc.FlushAsync();
        mem.Seek(0);
        return mem.AsStreamForRead();
    }

    /// <summary>
    /// Builds the scaled PNG the same way, then returns it as an IImage instead of a stream.
    /// </summary>
    public async Task<IImage?> LoadAsync(string path, int boxW, int boxH, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(path) || (boxW <= 0 && boxH <= 0)) return null;

        var file = await StorageFile.GetFileFromPathAsync(path);
        using var src = await file.OpenReadAsync();

        var dec = await BitmapDecoder.CreateAsync(src);

        // MAX-only policy
        var (dw, dh) = ImageHelpers.FitBox((int)dec.PixelWidth, (int)dec.PixelHeight, boxW, boxH);

        var transform = new BitmapTransform
        {
            ScaledWidth  = (uint)Math.Max(1, dw),
            ScaledHeight = (uint)Math.Max(1, dh),
            InterpolationMode = BitmapInterpolationMode.Fant
        };

        var pix = await dec.GetPixelDataAsync(
            BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            transform, ExifOrientationMode.RespectExifOrientation,
            ColorManagementMode.DoNotColorManage);

        var bytes = pix.DetachPixelData();

        // Unlike the stream-returning methods, this one disposes the memory stream on return. The
        // image therefore has to be built from it inside this call.
        using var mem = new InMemoryRandomAccessStream();
        var enc = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, mem);

        enc.SetPixelData(
            BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            (uint)dw, (uint)dh,
            dec.DpiX, dec.DpiY, bytes);

        await enc.FlushAsync();
        mem.Seek(0);
        var stream = mem.AsStreamForRead();
        return PlatformImage.FromStream(stream);
    }
}
