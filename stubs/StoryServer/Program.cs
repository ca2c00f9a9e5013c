// Story server stand-in: the HTTP endpoints (auth, ping, upload, thumbnails) and the client hub,
// listening on the loopback address it is given (default http://127.0.0.1:5150).
using System.Security.Claims;
using System.Security.Cryptography;
using F4P4SignalIRLib;
using F4P4SignalIRLib.DTOs;
using F4P4StoryLib.StoryLibExternal.Asset;
using Microsoft.AspNetCore.SignalR;
using StoryServer;

var app = StoryServerHost.Create(args.FirstOrDefault() ?? "http://127.0.0.1:5150");
await app.RunAsync();

public static class StoryServerHost
{
    /// <summary>Starts a server on a free loopback port; its address is app.Urls.First().</summary>
    public static async Task<WebApplication> StartAsync()
    {
        var app = Create("http://127.0.0.1:0");
        await app.StartAsync();
        return app;
    }

    public static WebApplication Create(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton<StoryState>();
        builder.Services.AddSignalR();
        var app = builder.Build();
        var state = app.Services.GetRequiredService<StoryState>();

        // Bearer tokens (or access_token for the hub's websocket) name the user; the hub and the
        // project endpoints refuse a request without a live one.
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/hub") || context.Request.Path.StartsWithSegments("/project"))
            {
                var header = context.Request.Headers.Authorization.ToString();
                var token = header.StartsWith("Bearer ") ? header["Bearer ".Length..] : context.Request.Query["access_token"].ToString();
                int userId;
                lock (state.Lock)
                {
                    if (!state.AccessTokens.TryGetValue(token, out var entry) || entry.Expiration < DateTime.UtcNow)
                    {
                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return;
                    }
                    userId = entry.UserId;
                }
                context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, userId.ToString())], "Bearer"));
            }
            await next();
        });

        app.MapGet("/publicapi/ping", () => "pong");

        app.MapPost("/auth/register", (UserRegistrationDto dto) =>
        {
            lock (state.Lock)
            {
                if (string.IsNullOrWhiteSpace(dto.Username) || string.IsNullOrWhiteSpace(dto.Password))
                    return Results.BadRequest();
                if (state.FindUser(dto.Username) is not null)
                    return Results.Conflict();
                state.Users.Add(new User { Id = state.NextId(), Name = dto.Username, Password = dto.Password });
                return Results.Ok();
            }
        });

        app.MapPost("/auth/login", (UserLoginDto dto) =>
        {
            lock (state.Lock)
            {
                var user = state.FindUser(dto.Username);
                if (user is null) return new LoginResultDto { Result = LoginResult.Failed_Username };
                if (user.Password != dto.Password) return new LoginResultDto { Result = LoginResult.Failed_Password };
                return IssueTokens(state, user);
            }
        });

        app.MapPost("/auth/refresh-token", (TokenRequestDto dto) =>
        {
            lock (state.Lock)
            {
                var user = state.FindUser(dto.Username);
                if (user is null) return new LoginResultDto { Result = LoginResult.Failed_Username };
                if (string.IsNullOrEmpty(dto.RefreshToken) || dto.RefreshToken != user.RefreshToken)
                    return new LoginResultDto { Result = LoginResult.Failed_TokenProblem };
                if (user.RefreshTokenExpiration < DateTime.UtcNow)
                    return new LoginResultDto { Result = LoginResult.Failed_ExpiredToken };
                return IssueTokens(state, user);
            }
        });

        app.MapPost("/project/files/upload/stream", async (HttpContext context, IHubContext<ClientHub> hub) =>
        {
            var query = context.Request.Query;
            var memory = new MemoryStream();
            await context.Request.Body.CopyToAsync(memory);
            var content = memory.ToArray();
            var userId = int.Parse(context.User.FindFirstValue(ClaimTypes.NameIdentifier)!);
            if (!int.TryParse(query["ProjectId"], out var projectId)
                || !Enum.TryParse<StoryAssetType>(query["FileInformation.AssetType"], out var type))
                return Results.BadRequest();
            if (!string.Equals(Convert.ToHexString(SHA256.HashData(content)), query["FileInformation.Hash"], StringComparison.OrdinalIgnoreCase))
                return Results.BadRequest("The content does not match its hash.");
            AssetInformationDto asset;
            F4P4SignalIRLib.Models.DTO.ProjectUserDto uploader;
            List<string> members;
            lock (state.Lock)
            {
                var project = state.Projects.FirstOrDefault(p => p.Id == projectId);
                if (project is null) return Results.NotFound();
                var member = project.MemberOf(userId);
                if (member is null) return Results.StatusCode(StatusCodes.Status403Forbidden);
                try
                {
                    asset = state.AddAsset(projectId, query["FileInformation.Path"].ToString(), type, query["FileInformation.ContentType"], content);
                }
                catch (InvalidOperationException ex)
                {
                    return Results.Conflict(ex.Message);
                }
                uploader = state.MemberDto(project, member);
                members = project.Members.Select(m => m.UserId.ToString()).ToList();
            }
            await hub.Clients.Users(members).SendAsync(nameof(ISignalIRClient.StoryAssetAdded), uploader, projectId, asset);
            return Results.Ok(asset.AssetId);
        });

        app.MapGet("/project/files/thumbnail/stream/{uri}", (string uri) =>
        {
            lock (state.Lock)
            {
                var asset = state.Assets.FirstOrDefault(a => a.Info.Uri == uri);
                return asset is null ? Results.NotFound() : Results.Bytes(asset.Content, asset.Info.ContentType ?? "application/octet-stream");
            }
        });

        app.MapHub<ClientHub>("/hub/client");
        return app;
    }

    private static LoginResultDto IssueTokens(StoryState state, User user)
    {
        var access = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        var expiration = DateTime.UtcNow + state.AccessTokenLifetime;
        state.AccessTokens[access] = (user.Id, expiration);
        user.RefreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        user.RefreshTokenExpiration = DateTime.UtcNow + state.RefreshTokenLifetime;
        return new LoginResultDto { Result = LoginResult.Success, AccessToken = access, RefreshToken = user.RefreshToken, AccessTokenExpiration = expiration };
    }
}
