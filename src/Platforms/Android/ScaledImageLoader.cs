/*
 * Decodes an image file into a downsampled bitmap sized by ImageHelpers.FitBox for a given box,
 * returned either as a PNG stream or as a MAUI IImage. Both public methods run the same steps on a
 * thread-pool task: read only the header dimensions, pick a power-of-two sample size, decode,
 * scale to the exact target, then turn the bitmap upright through ApplyExifOrientationIfNeeded.
 * Cancellation is polled between steps and yields null rather than an exception, as does a Java
 * out-of-memory error; any other exception reaches the awaiting caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using AndroidX.ExifInterface.Media;
using File = System.IO.File;
using Path = System.IO.Path;

using ProjectStoryBinMaker.Helpers;
using ProjectStoryBinMaker.Helpers.Interfaces;
using System.IO;
using Matrix = Android.Graphics.Matrix;


namespace ProjectStoryBinMaker.Platforms.Android
{
    public class ScaledImageLoader : IScaledImageLoader
    {
        public async Task<Stream> LoadThumbnailAsStreamAsync(string path, int boxW, int boxH, CancellationToken ct)
        {
            // Null comes back only if the path is blank or both box sides are zero or negative; a
            // single non-positive side still goes on to FitBox.
            if (string.IsNullOrWhiteSpace(path) || (boxW <= 0 && boxH <= 0)) return null;

            return await Task.Run(() =>
            {
                if (ct.IsCancellationRequested) return null;

                // 1) Probe path dims (no decode)
                var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };
                try
                {
                    // With InJustDecodeBounds set, the decoder returns no bitmap and only fills
                    // OutWidth and OutHeight, so a large file costs no pixel memory here.
                    BitmapFactory.DecodeFile(path, bounds);

                    // Non-positive dimensions mean the file could not be read as an image.
                    if (bounds.OutWidth <= 0 || bounds.OutHeight <= 0) return (Stream?)null;

                    // 2) Fit-inside target
                    var (tw, th) = ImageHelpers.FitBox(bounds.OutWidth, bounds.OutHeight, boxW, boxH);

                    // 3) Pick power-of-two inSampleSize while ≥ target
                    int sample = 1;
                    // Doubles the sample while the halved size still covers the target, so the
                    // decoded bitmap is never smaller than it. Example: 4000x3000 to 400x300 goes
                    // 2, 4, 8, then stops because 4000/16 = 250 < 400; the decode gives 500x375.
                    while ((bounds.OutWidth / (sample * 2) >= tw) && (bounds.OutHeight / (sample * 2) >= th))
                        sample *= 2;

                    // 4) Proper config + flags
                    var opts = new BitmapFactory.Options
                    {
                        InSampleSize = sample,
                        InPreferredConfig = Bitmap.Config.Argb8888,
                        InScaled = false,
                        InDither = false
                    };

                    Bitmap src = null;

                    try
                    {
                        if (ct.IsCancellationRequested) return null;

                        // InScaled false keeps density scaling from changing the decoded size, so
                        // only the sample size shrinks it.
                        src = BitmapFactory.DecodeFile(path, opts);
                        if (src == null) return null;

                        // 5) Final fit-center scale
                        if ((src.Width != tw || src.Height != th) && tw > 0 && th > 0)
                        {
                            // Brings the example's 500x375 to exactly 400x300; if the target
                            // exceeds the source, the sample stays 1 and this step enlarges. The
                            // sampled bitmap is disposed once replaced.
                            var scaled = Bitmap.CreateScaledBitmap(src, Math.Max(1, tw), Math.Max(1, th), /*filter:*/ true);
                            src.Dispose();
                            src = scaled;
                        }

                        if (ct.IsCancellationRequested)
                        {
                            src.Dispose();
                            return null;
                        }

                        // 6) Honor EXIF (optional but recommended for thumbs)
                        src = ApplyExifOrientationIfNeeded(path, src);

                        // 7) Return as Stream (PNG encode, lossless)
                        var ms = new MemoryStream();
                        // Android ignores the quality argument for PNG, which is lossless;
                        // rewinding lets the caller read from the start.
                        src.Compress(Bitmap.CompressFormat.Png!, 80 /*0..100*/, ms);
                        ms.Seek(0, SeekOrigin.Begin);
                        return ms;
                    }
                    catch (Java.Lang.OutOfMemoryError)
                    {
                        // Bitmap allocation failures surface as Java OutOfMemoryError and become a
                        // null result.
                        src?.Dispose();
                        return null;
                    }
                    catch
                    {
                        src?.Dispose();
                        throw;
                    }
                    finally
                    {
                        // The bitmap can be released after encoding, because the stream holds its
                        // own PNG bytes.
                        src?.Dispose();
                    }
                }
                finally
                {
                    // The bounds options object is a Java peer, disposed here whichever way the
                    // task ends.
                    bounds.Dispose();
                }
            });
        }

        /// <summary>
        /// Not async: bad arguments return a completed task without queuing any work.
        /// </summary>
        public Task<IImage?> LoadAsync(string path, int boxW, int boxH, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(path) || (boxW <= 0 && boxH <= 0))
                return Task.FromResult<IImage?>(null);

            return Task.Run(() =>
            {
                if (ct.IsCancellationRequested) return (IImage?)null;

                // 1) Probe path dims (no decode)
                var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };
                try
                {
                    BitmapFactory.DecodeFile(path, bounds);

                    if (bounds.OutWidth <= 0 || bounds.OutHeight <= 0) return (IImage?)null;
                    // 2) Fit-inside target
                    var (tw, th) = ImageHelpers.FitBox(bounds.OutWidth, bounds.OutHeight, boxW, boxH);

                    // 3) Pick power-of-two inSampleSize while ≥ target
                    int sample = 1;
                    while ((bounds.OutWidth / (sample * 2) >= tw) && (bounds.OutHeight / (sample * 2) >= th))
                        sample *= 2;

                    // 4) Proper config + flags
                    var opts = new BitmapFactory.Options
                    {
                        InSampleSize = sample,
                        InPreferredConfig = Bitmap.Config.Argb8888,
                        InScaled = false,
                        InDither = false
                    };

                    Bitmap? src = null;

                    // Unlike the stream variant, no finally disposes the bitmap, since on success
                    // it is handed to the returned PlatformImage.
                    try
                    {
                        if (ct.IsCancellationRequested) return (IImage?)null;

                        src = BitmapFactory.DecodeFile(path, opts);
                        if (src == null) return (IImage?)null;

                        // 5) Final fit-center scale
                        if ((src.Width != tw || src.Height != th) && tw > 0 && th > 0)
                        {
                            var scaled = Bitmap.CreateScaledBitmap(src, Math.Max(1, tw), Math.Max(1, th), /*filter:*/ true);
                            src.Dispose();
                            src = scaled;
                        }

                        if (ct.IsCancellationRequested)
                        {
                            src.Dispose();
                            return null;
                        }

                        // 6) Honor EXIF (optional but recommended for thumbs)
                        src = ApplyExifOrientationIfNeeded(path, src);

                        // 7) Wrap as MAUI IImage (no extra copies)
                        return new PlatformImage(src);

                    }
                    catch (Java.Lang.OutOfMemoryError)
                    {
                        src?.Dispose();
                        return (IImage?)null;
                    }
                    catch { src?.Dispose(); throw; }
                }
                finally
                {
                    bounds.Dispose();
                }
            });

        }

        /// <summary>
        /// Reads the EXIF orientation tag and returns a new bitmap transformed to upright,
        /// disposing the input. Normal or unlisted orientations give the input back unchanged, as
        /// does any exception while reading or transforming.
        /// </summary>
        private static Bitmap ApplyExifOrientationIfNeeded(string path, Bitmap bmp)
        {
            try
            {
                using var exif = new ExifInterface(path);
                // A missing tag reads as Normal through the default argument, so it returns early.
                var orientation = (global::Android.Media.Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)global::Android.Media.Orientation.Normal);
                if (orientation == global::Android.Media.Orientation.Normal) return bmp;

                var m = new Matrix();
                switch (orientation)
                {
                    // Rotations by 90 or 270 swap width and height, so a 400x300 thumbnail comes
                    // out 300x400.
                    case global::Android.Media.Orientation.Rotate90: m.PostRotate(90); break;
                    case global::Android.Media.Orientation.Rotate180: m.PostRotate(180); break;
                    case global::Android.Media.Orientation.Rotate270: m.PostRotate(270); break;
                    case global::Android.Media.Orientation.FlipHorizontal: m.PreScale(-1, 1); break;
                    case global::Android.Media.Orientation.FlipVertical: m.PreScale(1, -1); break;
                    // Rotate then mirror, so the flip applies to the rotated pixels.
                    case global::Android.Media.Orientation.Transpose: m.PostRotate(90); m.PostScale(-1, 1); break;
                    case global::Android.Media.Orientation.Transverse: m.PostRotate(270); m.PostScale(-1, 1); break;
                    // Undefined and any other unlisted value leave the bitmap as is.
                    default: return bmp;
                }

                // CreateBitmap applies the matrix over the whole bitmap and sizes the result to
                // the transformed bounds; filtering smooths the resampling.
                var rotated = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, m, /*filter:*/ true);
                bmp.Dispose();
                return rotated ?? bmp;
            }
            catch { return bmp; }
        }
    }
}
