// Stand-in for the maker's client/server library: the client side of the hub (every
// ISignalIRServer call is a hub invocation of the same name, every ISignalIRClient method is a hub
// handler) and the HTTP stream helpers for uploads and thumbnails.
using System.Net.Http.Headers;
using System.Reflection;
using F4P4SignalIRLib.DTOs;
using Microsoft.AspNetCore.SignalR.Client;

namespace F4P4SignalIRLib.Client;

public class F4P4Client
{
    public HubConnection _clientHubConnection;

    public ISignalIRServer ServerMethods { get; }

    public F4P4Client(ISignalIRClient handler, string hubUrl, Func<Task<string>> accessTokenProvider)
    {
        _clientHubConnection = new HubConnectionBuilder()
            .WithUrl(hubUrl, options => options.AccessTokenProvider = async () => await accessTokenProvider())
            .Build();

        foreach (var method in typeof(ISignalIRClient).GetMethods())
        {
            _clientHubConnection.On(method.Name, method.GetParameters().Select(p => p.ParameterType).ToArray(),
                (args, state) => (Task)method.Invoke(handler, args)!, handler);
        }

        var proxy = DispatchProxy.Create<ISignalIRServer, HubServerProxy>();
        ((HubServerProxy)(object)proxy).Connection = _clientHubConnection;
        ServerMethods = proxy;
    }

    public Task ConnectHubsAsync() => _clientHubConnection.StartAsync();

    public Task DisconnectHubsAsync() => _clientHubConnection.StopAsync();

    /// <summary>
    /// POSTs the stream from its current position to uploadPath, reporting the bytes sent and a
    /// terminal Completed, Failed or Cancelled status. A refused upload throws after reporting Failed.
    /// </summary>
    public static async Task UploadStreamAsync(string uploadPath, HttpClient HttpClient, Stream stream, string contentType,
        IDictionary<string, string>? extraHeaders, CancellationToken token, IProgress<FileTransferProgressInfo> progress)
    {
        long total = stream.CanSeek ? stream.Length - stream.Position : -1;
        long sent = 0;
        var status = FileTransferStatus.Failed;
        try
        {
            var content = new ProgressStreamContent(stream, read =>
            {
                sent += read;
                progress?.Report(new FileTransferProgressInfo { BytesTransferred = sent, TotalBytes = total, Status = FileTransferStatus.InProgress });
            });
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            using var request = new HttpRequestMessage(HttpMethod.Post, uploadPath) { Content = content };
            if (extraHeaders is not null)
                foreach (var header in extraHeaders)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            using var response = await HttpClient.SendAsync(request, token);
            response.EnsureSuccessStatusCode();
            status = FileTransferStatus.Completed;
        }
        catch (OperationCanceledException)
        {
            status = FileTransferStatus.Cancelled;
            throw;
        }
        finally
        {
            progress?.Report(new FileTransferProgressInfo { BytesTransferred = sent, TotalBytes = total, Status = status });
        }
    }

    public static async Task<Stream> DownloadThumbnailStreamAsync(HttpClient HttpClient, string url, CancellationToken token)
    {
        using var response = await HttpClient.GetAsync(url, token);
        response.EnsureSuccessStatusCode();
        var result = new MemoryStream();
        await response.Content.CopyToAsync(result, token);
        result.Position = 0;
        return result;
    }

    private sealed class ProgressStreamContent(Stream source, Action<int> onRead) : HttpContent
    {
        protected override async Task SerializeToStreamAsync(Stream target, System.Net.TransportContext? context, CancellationToken token)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = await source.ReadAsync(buffer, token)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), token);
                onRead(read);
            }
        }

        protected override Task SerializeToStreamAsync(Stream target, System.Net.TransportContext? context)
            => SerializeToStreamAsync(target, context, CancellationToken.None);

        protected override bool TryComputeLength(out long length)
        {
            length = source.CanSeek ? source.Length - source.Position : -1;
            return source.CanSeek;
        }
    }
}

/// <summary>Turns each ISignalIRServer call into a hub invocation of the same name.</summary>
public class HubServerProxy : DispatchProxy
{
    internal HubConnection Connection;

    private static readonly MethodInfo InvokeTyped =
        typeof(HubServerProxy).GetMethod(nameof(InvokeAsync), BindingFlags.NonPublic | BindingFlags.Static)!;

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        if (method!.ReturnType == typeof(Task))
            return Connection.InvokeCoreAsync(method.Name, args ?? []);
        return InvokeTyped.MakeGenericMethod(method.ReturnType.GetGenericArguments()[0])
            .Invoke(null, [Connection, method.Name, args ?? []]);
    }

    private static Task<T> InvokeAsync<T>(HubConnection connection, string name, object?[] args)
        => connection.InvokeCoreAsync<T>(name, args);
}
