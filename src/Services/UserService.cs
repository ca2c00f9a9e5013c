/*
 * Keeps a user's session against the server: the username, the access and refresh tokens and the
 * access token's expiry. One shared HttpClient carries a bearer header that follows each new
 * access token. Password, stored-refresh-token and callback logins all end in PasswordLogin or
 * RefreshTokenLogin, which fill that state only on a Success result. FetchAccessToken reuses or
 * renews the token and is handed to the hub client as its token source. The service also runs hash
 * and upload jobs in the background, each shown as a PendingJobViewModel, and LogOutAsync refuses
 * while any job is unfinished.
 */
using F4P4SignalIRLib;
using F4P4SignalIRLib.Client;
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib.Exceptions;
using Newtonsoft.Json;
using ProjectStoryBinMaker.Model;
using ProjectStoryBinMaker.ViewModel.ProjectCenter;
using System.Collections.ObjectModel;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace ProjectStoryBinMaker.Services;

public class UserService
{
    private F4P4Client Client;
    private HttpClientHandler httpClientHandler;
    private HttpClient httpClient;
    public HttpClient HttpClient => httpClient;
    private AppDataService appDataService;

    public event EventHandler<string> AccessTokenUpdated;
    public event EventHandler<string> RefreshTokenUpdated;

    public string RefreshToken => CurrentRefreshToken;

    private string baseUrl = "http://localhost:5150";

    public ProjectCenter ProjectCenter { get; } = new();
    private string CurrentAccessToken = string.Empty;
    private string CurrentRefreshToken = string.Empty;
    private DateTime CurrentAccessTokenExpiration = DateTime.UtcNow;
    private string Username = string.Empty;

    /// <summary>
    /// Caps uploads at 8 at a time; further upload jobs wait inside their task while their view
    /// models already show in PendingJobs.
    /// </summary>
    private SemaphoreSlim ConcurrentUploadSemaphore = new SemaphoreSlim(8);
    private SemaphoreSlim ConcurrentHashSemaphore = new SemaphoreSlim(8);

    public ObservableCollection<PendingJobViewModel> PendingJobs { get; set; } = new();
    /// <summary>
    /// Guards the additions to PendingJobs made from dispatcher callbacks.
    /// </summary>
    private object _Lock = new object();

    public UserService(AppDataService dataService)
    {
        baseUrl = dataService.ServerBaseUrl;
        httpClientHandler = new HttpClientHandler();
        httpClient = new HttpClient(httpClientHandler);
        HttpClient.BaseAddress = new Uri(baseUrl);

        // The hub client gets FetchAccessToken as its token provider, so hub connections reuse or
        // renew the same access token this service holds.
        Client = new(ProjectCenter, dataService.ClientHubUrl, FetchAccessToken);
        appDataService = dataService;
        ProjectCenter.SetServerMethods(Client.ServerMethods);
    }

    public async Task<bool> LogOutAsync()
    {
        // Checks a copy of the job list; a single unfinished job blocks logout with an exception
        // rather than a false result.
        if (PendingJobs.ToList().Any(m => m.IsFinished == false)) throw new Exception("Can't log out when there are still active jobs.");
        // Emptying the username and refresh token makes later FetchAccessToken calls throw
        // InvalidOperationException, so CheckLoggedInAsync then reports false.
        CurrentAccessToken = string.Empty;
        CurrentRefreshToken = string.Empty;
        Username = string.Empty;
        await Client.DisconnectHubsAsync();
        ProjectCenter.Recycle();
        // Stored credentials are removed too, so a later RefreshTokenLogin() returns
        // UsernameNotFound.
        appDataService.ClearSecureString(Model.SecureStorageItem.Username);
        appDataService.ClearSecureString(Model.SecureStorageItem.RefreshToken);
        return true;        
    }
    public async Task<bool> StartSession()
    {
        // The token is validated or renewed before connecting, because the hub connection asks
        // FetchAccessToken for it.
        if (!await CheckLoggedInAsync()) return false;          
        if (!await StartSignalHubsAsync()) return false;
        return true;
    }
    public async Task StopSession()
    {
        if (Client._clientHubConnection.State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected)
        {
            await Client.DisconnectHubsAsync();
        }
    }

    public async Task<bool> StartSignalHubsAsync()
    {
        // Already connected counts as started.
        if (Client._clientHubConnection.State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected) return true;
        // Returns true once ConnectHubsAsync completes; a failure surfaces as an exception from
        // that call, not as false.
        await Client.ConnectHubsAsync();
        return true;
    }

    public async Task<LoginResult> RefreshTokenLogin()
    {
        // CheckLoggedInAsync can itself renew with the in-memory refresh token, so an existing
        // session short-circuits before storage is read.
        if (await CheckLoggedInAsync()) return LoginResult.AlreadyLoggedIn;

        var username = await appDataService.GetSecureString(Model.SecureStorageItem.Username);
        var refreshToken = await appDataService.GetSecureString(Model.SecureStorageItem.RefreshToken);
        // The username is checked first, so when both values are missing the result is
        // UsernameNotFound.
        if (string.IsNullOrWhiteSpace(username)) return LoginResult.UsernameNotFound;
        if (string.IsNullOrWhiteSpace(refreshToken)) return LoginResult.RefreshNotFound;
        return await RefreshTokenLogin(new TokenRequestDto { Username = username, RefreshToken = refreshToken });
    }
    public async Task<LoginResult> UserPassLogin(string user, string password)
    {
        var res = await PasswordLogin(new UserLoginDto(user, password));
        // AlreadyLoggedIn is persisted just like Success; RefreshToken is whatever token the
        // service holds after the attempt.
        if (res == LoginResult.Success || res == LoginResult.AlreadyLoggedIn)
        {
            await appDataService.SaveSecureString(Model.SecureStorageItem.Username, user);
            await appDataService.SaveSecureString(Model.SecureStorageItem.RefreshToken, RefreshToken);
        }
        return res;
    }
    public async Task<LoginResult> UserPassLogin(string password)
    {
        var savedUsername = await appDataService.GetSecureString(Model.SecureStorageItem.Username);
        if (string.IsNullOrWhiteSpace(savedUsername)) return LoginResult.UsernameNotFound;
        return await UserPassLogin(savedUsername, password);
    }

    private bool UpdateAccessToken(string AToken)
    {
        // A null token throws; inside the login methods that exception is caught and becomes
        // HttpFail.
        if (AToken == null) throw new ArgumentNullException(nameof(AToken));
        // Returning false for an unchanged token skips both the event and the header rewrite.
        if (CurrentAccessToken == AToken) return false;
        CurrentAccessToken = AToken;
        AccessTokenUpdated?.Invoke(this, AToken);
        HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AToken);

        return true;
    }
    private bool UpdateRefreshToken(string RToken)
    {
        if (RToken == null) throw new ArgumentNullException(nameof(RToken));
        if (CurrentRefreshToken == RToken) return false;
        CurrentRefreshToken = RToken;
        RefreshTokenUpdated?.Invoke(this, RToken);
        return true;
    }

    /// <summary>
    /// FetchAccessToken signals "no session" with InvalidOperationException, which becomes false;
    /// any other exception is rethrown to the caller.
    /// </summary>
    public async Task<bool> CheckLoggedInAsync()
    {
        try
        {
            await FetchAccessToken();
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
        catch (Exception)
        {
            throw;
        }
    }
    public async Task<RegistrationResult> RegisterAsync(UserRegistrationDto RegData)
    {
        try
        {
            // Only 200 OK counts as success; any other status gives HttpFail, and any exception,
            // including network errors, gives UknownError.
            var jsonContent = JsonConvert.SerializeObject(RegData);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            using var response = await HttpClient.PostAsync("/auth/register", content);
            if (response.StatusCode == System.Net.HttpStatusCode.OK) return RegistrationResult.Success;
            return RegistrationResult.HttpFail;
        }
        catch (Exception)
        {
            return RegistrationResult.UknownError;
        }
    }
    public async Task<Func<Task<string>>> LoginAsync(Func<LoginCredentials, Task<string>> FetchCredential)
    {
        // A null username throws before any request is made; the callback is asked for each
        // credential in turn.
        var Username = await FetchCredential(LoginCredentials.Username);
        this.Username = Username ?? throw new ArgumentNullException(nameof(Username));
        var RToken = await FetchCredential(LoginCredentials.RefreshToken);
        // A supplied refresh token is tried first; if that login fails, the method falls through
        // and asks for a password.
        if (RToken != null)
        {
            CurrentRefreshToken = RToken;
            var res = await RefreshTokenLogin(new TokenRequestDto
            {
                RefreshToken = CurrentRefreshToken,
                Username = this.Username
            });
            if (res == LoginResult.Success)
            {
                // Returns the token provider itself, so callers fetch a current token on each use
                // instead of holding a string.
                return FetchAccessToken;
            }
        }
        var password = await FetchCredential(LoginCredentials.Password);
        if (password != null)
        {
            var res = await PasswordLogin(new UserLoginDto
            {
                Username = this.Username,
                Password = password
            });
            if (res == LoginResult.Success)
            {
                return FetchAccessToken;
            }
        }

        // Reached when neither credential is supplied or both logins fail.
        throw new UnauthorizedAccessException();
    }
    public async Task<string> FetchAccessToken()
    {
        // Example: a token expiring at 12:30 that is read at 12:15 has 15 minutes left and is
        // returned as is; read at 12:25 only 5 minutes remain, so it is renewed.
        if (!string.IsNullOrWhiteSpace(CurrentAccessToken))
        {
            if (CurrentAccessTokenExpiration - DateTime.UtcNow >= TimeSpan.FromMinutes(10))
                return CurrentAccessToken;
        }

        // Without a username and refresh token there is nothing to renew with; this is the
        // exception CheckLoggedInAsync maps to false.
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(CurrentRefreshToken))
            throw new InvalidOperationException("Make a successfull call to LoginAsync First.");

        if (string.IsNullOrWhiteSpace(CurrentAccessToken) || CurrentAccessTokenExpiration - DateTime.UtcNow < TimeSpan.FromMinutes(10))
        {
            var res = await RefreshTokenLogin(new TokenRequestDto
            {
                RefreshToken = CurrentRefreshToken,
                Username = Username
            });
            if (res == LoginResult.Success)
                return CurrentAccessToken;
            // Any non-Success result, including HttpFail from a network error, is reported as an
            // expired login.
            throw new LoginExpiredException("Refresh Token is expired.");
        }
        throw new UnauthorizedAccessException();
    }
    public async Task<LoginResult> RefreshTokenLogin(TokenRequestDto Dto)
    {
        try
        {
            // Every failure ends as HttpFail: a non-OK status returns it directly, while an empty
            // or unparsable body throws FormatException into the catch below.
            var jsonContent = JsonConvert.SerializeObject(Dto);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            using var response = await HttpClient.PostAsync("/auth/refresh-token", content);
            if (response.StatusCode != System.Net.HttpStatusCode.OK) return LoginResult.HttpFail;
            var readResult = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(readResult)) throw new FormatException("Empty response from server.");
            var finalResult = JsonConvert.DeserializeObject<LoginResultDto>(readResult) ??
                                throw new FormatException("Couldn't convert the response from the server.");
            // State changes only on Success; any other result leaves the current username and
            // tokens untouched.
            if (finalResult.Result == LoginResult.Success)
            {
                Username = Dto.Username;
                UpdateAccessToken(finalResult.AccessToken);
                UpdateRefreshToken(finalResult.RefreshToken);
                CurrentAccessTokenExpiration = finalResult.AccessTokenExpiration;
            }
            return finalResult.Result;
        }
        catch (Exception)
        {
            return LoginResult.HttpFail;
        }
    }
    public async Task<LoginResult> PasswordLogin(UserLoginDto LoginDto)
    {
        try
        {
            // Uses the same request, parse and update steps as RefreshTokenLogin, but posts the
            // username and password to the login endpoint.
            var jsonContent = JsonConvert.SerializeObject(LoginDto);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            using var response = await HttpClient.PostAsync("/auth/login", content);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return LoginResult.HttpFail;
            }
            var readResult = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(readResult)) throw new FormatException("Empty response from server.");
            var finalResult = JsonConvert.DeserializeObject<LoginResultDto>(readResult) ??
                                throw new FormatException("Couldn't convert the response from the server.");
            if (finalResult.Result == LoginResult.Success)
            {
                Username = LoginDto.Username;
                UpdateAccessToken(finalResult.AccessToken);
                UpdateRefreshToken(finalResult.RefreshToken);
                CurrentAccessTokenExpiration = finalResult.AccessTokenExpiration;
            }
            return finalResult.Result;
        }
        catch (Exception)
        {
            return LoginResult.HttpFail;
        }
    }

    public async Task<bool> TestConnectionAsync()
    {
        try
        {
            // True only for a success status with a non-blank body; any exception, such as no
            // connection, yields false.
            using var response = await HttpClient.GetAsync("/publicapi/ping");
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStringAsync();
                return !string.IsNullOrWhiteSpace(result);
            }
        }
        catch
        {
        }
        return false;
    }

    public void StartHashCalculationJob(string jobTitle, string jobDescription, Stream Content, Action<string> OnCompleted, bool preservePosition = true)
    {
        var CTS = new CancellationTokenSource();
        // A length of -1 marks an unseekable stream of unknown size; each job gets a fresh GUID as
        // its id.
        var JobToAdd = new PendingJobViewModel(jobTitle, jobDescription, DateTime.Now, "Initializing...", 0, Content.CanSeek ? Content.Length : -1, 0, Guid.NewGuid().ToString())
        {
            AssignedCancellationTokenSource = CTS
        };

        // The job is added on the UI dispatcher, so it may appear in PendingJobs after hashing has
        // already begun.
        Shell.Current.Dispatcher.Dispatch(() =>
        {
            lock (_Lock)
            {
                PendingJobs.Add(JobToAdd);
            }
        });

        var WorkTask = Task.Run(async () =>
        {
            try
            {
                // Waiting happens inside the task, so at most 8 hashes read at once while the
                // others stay queued with progress 0.
                await ConcurrentHashSemaphore.WaitAsync();
                long prevStreamPosition = 0;
                // With preservePosition on a seekable stream, the whole stream is hashed from byte
                // 0 and the caller's position is restored afterwards; otherwise hashing starts at
                // the current position.
                if (preservePosition && Content.CanSeek)
                {
                    prevStreamPosition = Content.Position;
                    Content.Position = 0;
                }
                JobToAdd.JobProgressMax = Content.CanSeek ? Content.Length : -1;
                using IncrementalHash inc = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
                var AppendSize = 131072;
                // The pooled buffer may be larger than requested, and each read fills up to the
                // buffer's full length. Example: after 262,144 of 1,048,576 bytes,
                // JobProgressPercent01 is 0.25.
                var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(AppendSize);
                try
                {
                    int readAmount;
                    while ((readAmount = await Content.ReadAsync(buffer, CTS.Token)) > 0)
                    {
                        JobToAdd.JobProgress += readAmount;
                        // The percentage is updated only when the size is known; unseekable
                        // streams report bytes read alone.
                        if (JobToAdd.JobProgressMax > 0) JobToAdd.JobProgressPercent01 = (float)JobToAdd.JobProgress / JobToAdd.JobProgressMax;
                        inc.AppendData(buffer, 0, readAmount);

                    }
                    // The digest is an uppercase hex string; OnCompleted runs on the worker thread
                    // before JobResult is set.
                    var finalHash = Convert.ToHexString(inc.GetHashAndReset());
                    OnCompleted(finalHash);
                    JobToAdd.JobResult = finalHash;
                    JobToAdd.JobResultType = typeof(string);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation skips OnCompleted; the job still ends as finished through the
                    // outer finally.
                    JobToAdd.JobDescription = "Canceled";
                }
                finally
                {
                    System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
                    // The buffer goes back to the pool, and the position is restored, even when
                    // reading throws or is cancelled.
                    if (preservePosition && Content.CanSeek) Content.Position = prevStreamPosition;
                }
            }
            finally
            {
                // Marking the job finished, disposing its token source and releasing the hash slot
                // happen on each exit from the work body.
                JobToAdd.IsFinished = true;
                CTS.Dispose();
                ConcurrentHashSemaphore.Release();
            }
        }, CTS.Token);
        // The owner is set only after Task.Run returns, so the work may already be running or
        // done.
        JobToAdd.JobOwnerType = WorkTask.GetType();
        JobToAdd.JobOwner = WorkTask;
    }

    /// <summary>
    /// Starts an upload job without awaiting. Adds a PendingJobViewModel to PendingJobs
    /// and updates its progress/status until completion. Returns the file transfer id via callback.
    /// </summary>
    public void StartUploadJob(
        string jobTitle,
        string jobDescription,
        string uriPath,
        Stream Content,
        string contentType = "application/octet-stream",
        Action<string>? OnStarted = null)
    {
        string file_transfer_id = Guid.NewGuid().ToString();
        // Counts only the bytes left from the current position. Example: a seekable stream of
        // length 1000 at position 200 gives 800; an unseekable stream gives -1.
        var total = Content.CanSeek ? (Content.Length - Content.Position) : -1;
        var JobViewModel = new PendingJobViewModel(
            jobTitle,
            jobDescription,
            DateTime.Now,
            "Created",
            0,
            total,
            0,
            file_transfer_id);


        Shell.Current.Dispatcher.Dispatch(() =>
        {
            lock (_Lock)
            {
                PendingJobs.Add(JobViewModel);
            }
        });

        var CTS = new CancellationTokenSource();
        JobViewModel.AssignedCancellationTokenSource = CTS;
        // Progress<T> raises ProgressChanged on the synchronization context captured here, if
        // there is one, otherwise on the thread pool; each report overwrites the job's counts and
        // status.
        var UploadProgressTracker = new Progress<FileTransferProgressInfo>();
        UploadProgressTracker.ProgressChanged += (sender, Progress) =>
        {
            JobViewModel.JobProgress = Progress.BytesTransferred;
            JobViewModel.JobProgressMax = Progress.TotalBytes;
            // Example: 300 of 1200 bytes gives 0.25; a total of 0 or less gives 0.
            JobViewModel.JobProgressPercent01 = Progress.TotalBytes > 0 ? (float)Progress.BytesTransferred / Progress.TotalBytes : 0;
            JobViewModel.JobStatus = Progress.Status.ToString();

            // Completed, Failed and Cancelled are the final statuses, so only these mark the job
            // finished and dispose its token source.
            if (Progress.Status == FileTransferStatus.Completed ||
                Progress.Status == FileTransferStatus.Failed ||
                Progress.Status == FileTransferStatus.Cancelled)
            {
                JobViewModel.IsFinished = true;
                CTS.Dispose();
            }
        };

        var WorkTask = Task.Run(async () =>
        {
            try
            {
                // Slot waiting happens inside the task, so a queued upload keeps the status
                // Created until the uploader reports.
                await ConcurrentUploadSemaphore.WaitAsync();
                await F4P4Client.UploadStreamAsync(
                uploadPath: uriPath,
                HttpClient: HttpClient,
                stream: Content,
                contentType: contentType,
                extraHeaders: null,
                token: CTS.Token,
                progress: UploadProgressTracker);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The upload slot is released whether the upload succeeds or throws.
                ConcurrentUploadSemaphore.Release();
            }
        });
        // A fault from the upload call marks the job Failed and keeps the exception text as its
        // result, whatever progress was last reported.
        WorkTask.ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                JobViewModel.JobStatus = "Failed";
                JobViewModel.IsFinished = true;
                JobViewModel.JobResult = t.Exception?.ToString();
            }
        }, TaskContinuationOptions.OnlyOnFaulted);
        JobViewModel.JobOwner = WorkTask;
        JobViewModel.JobOwnerType = WorkTask.GetType();
        // The callback runs synchronously, right after the work is queued and before the upload
        // has finished.
        OnStarted?.Invoke(file_transfer_id);
    }
}
