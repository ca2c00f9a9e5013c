// Stand-in for the MAUI platform's services on a machine with no platform: the dispatcher,
// Essentials and the image loader that Android and Windows provide in src/Platforms.
using ProjectStoryBinMaker.Helpers.Interfaces;

namespace HeadlessHost;

/// <summary>Runs dispatched work at once on the calling thread; no thread owns the views here.</summary>
public class InlineDispatcherProvider : IDispatcherProvider
{
    private static readonly InlineDispatcher Dispatcher = new();
    public IDispatcher GetForCurrentThread() => Dispatcher;
}

public class InlineDispatcher : IDispatcher
{
    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => new Timer();

    private sealed class Timer : IDispatcherTimer
    {
        private System.Threading.Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            _timer ??= new System.Threading.Timer(_ =>
            {
                Tick?.Invoke(this, EventArgs.Empty);
                if (!IsRepeating) Stop();
            }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}

/// <summary>The platform's named font sizes (FontSize="Large" in XAML), in device-independent units.</summary>
public class FontNamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small or NamedSize.Caption => 12,
        NamedSize.Medium or NamedSize.Body => 16,
        NamedSize.Large or NamedSize.Subtitle => 20,
        NamedSize.Title => 24,
        NamedSize.Header => 28,
        _ => 14,
    };
}

/// <summary>Secure storage kept in one file, so a stored session survives a restart.</summary>
public class FileSecureStorage(string path) : ISecureStorage
{
    private Dictionary<string, string> Load() => File.Exists(path)
        ? File.ReadAllLines(path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
        : new();

    private void Save(Dictionary<string, string> values)
        => File.WriteAllLines(path, values.Select(p => $"{p.Key}\t{p.Value}"));

    public Task<string?> GetAsync(string key)
    {
        lock (this) return Task.FromResult(Load().GetValueOrDefault(key));
    }

    public Task SetAsync(string key, string value)
    {
        lock (this)
        {
            var values = Load();
            values[key] = value;
            Save(values);
        }
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        lock (this)
        {
            var values = Load();
            var removed = values.Remove(key);
            Save(values);
            return removed;
        }
    }

    public void RemoveAll()
    {
        lock (this) Save(new());
    }
}

public class MemoryPreferences : IPreferences
{
    private readonly Dictionary<string, object?> _values = new();
    private static string Key(string key, string? sharedName) => $"{sharedName}/{key}";

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_values) return _values.ContainsKey(Key(key, sharedName));
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_values) _values.Remove(Key(key, sharedName));
    }

    public void Clear(string? sharedName = null)
    {
        lock (_values)
            foreach (var key in _values.Keys.Where(k => k.StartsWith($"{sharedName}/")).ToList())
                _values.Remove(key);
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (_values) _values[Key(key, sharedName)] = value;
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_values) return _values.TryGetValue(Key(key, sharedName), out var value) && value is T typed ? typed : defaultValue;
    }
}

/// <summary>The app's data and cache folders under the host's data folder; the app package is the host's folder.</summary>
public class FolderFileSystem(string dataDirectory) : IFileSystem
{
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDirectory, "cache")).FullName;
    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataDirectory, "appdata")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename)
        => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename)
        => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>Returns the files that whoever drives the host has put in FilesToPick.</summary>
public class HostFilePicker(HeadlessPlatform platform) : IFilePicker
{
    public Task<FileResult?> PickAsync(PickOptions? options = null)
        => Task.FromResult(platform.FilesToPick.FirstOrDefault());

    public Task<IEnumerable<FileResult?>> PickMultipleAsync(PickOptions? options = null)
        => Task.FromResult<IEnumerable<FileResult?>>(platform.FilesToPick.ToList());
}

/// <summary>
/// MAUI has no image decoder on plain net10.0, so this loader scales nothing: it hands the file's
/// bytes on.
/// </summary>
public class BytesImageLoader : IScaledImageLoader
{
    public async Task<Microsoft.Maui.Graphics.IImage> LoadAsync(string pathOrUrl, int boxW, int boxH, CancellationToken ct)
        => new BytesImage(await File.ReadAllBytesAsync(pathOrUrl, ct));

    public async Task<Stream> LoadThumbnailAsStreamAsync(string path, int boxW, int boxH, CancellationToken ct)
        => new MemoryStream(await File.ReadAllBytesAsync(path, ct));
}

/// <summary>
/// An image that holds its file's bytes undecoded; its size is read from a PNG header (0 for other
/// formats). Drawing hands it to the canvas as it is.
/// </summary>
public sealed class BytesImage(byte[] bytes) : Microsoft.Maui.Graphics.IImage
{
    private int HeaderInt(int offset) => bytes.Length >= 24 && bytes[1] == (byte)'P' ? System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(offset)) : 0;
    public float Width => HeaderInt(16);
    public float Height => HeaderInt(20);
    public void Draw(ICanvas canvas, RectF dirtyRect) => canvas.DrawImage(this, dirtyRect.X, dirtyRect.Y, dirtyRect.Width, dirtyRect.Height);
    public Microsoft.Maui.Graphics.IImage Downsize(float maxWidthOrHeight, bool disposeOriginal = false) => this;
    public Microsoft.Maui.Graphics.IImage Downsize(float maxWidth, float maxHeight, bool disposeOriginal = false) => this;
    public Microsoft.Maui.Graphics.IImage Resize(float width, float height, ResizeMode resizeMode = ResizeMode.Fit, bool disposeOriginal = false) => this;
    public void Save(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1) => stream.Write(bytes);
    public Task SaveAsync(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1) => stream.WriteAsync(bytes).AsTask();
    public Microsoft.Maui.Graphics.IImage ToPlatformImage() => this;
    public void Dispose() { }
}
