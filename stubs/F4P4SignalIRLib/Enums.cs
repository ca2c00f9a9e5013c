// Stand-in for the maker's client/server library: the enums the app and the story server share.
namespace F4P4SignalIRLib;

public enum ProjectRole
{
    Unknown,
    Creator,
    Admin,
    Writer,
    Artist,
    Viewer
}

public enum ProjectMembershipRequestStatus
{
    Pending,
    Approved,
    Rejected
}

public enum LoginResult
{
    Success,
    AlreadyLoggedIn,
    UsernameNotFound,
    RefreshNotFound,
    HttpFail,
    Failed_AlreadyLoggedIn,
    Failed_Unknown,
    Failed_TokenProblem,
    Failed_Password,
    Failed_Username,
    Failed_ExpiredToken,
    Failed_PCCFailed,
    Failed_NoSuchClient
}

public enum RegistrationResult
{
    Success,
    HttpFail,
    UknownError
}

public enum LoginCredentials
{
    Username,
    RefreshToken,
    Password
}

public enum FileTransferStatus
{
    InProgress,
    Completed,
    Failed,
    Cancelled
}
