using System.Threading.Tasks;

namespace ProjectStoryBinMaker.Interfaces;

/// <summary>
/// Background service that runs session housekeeping between StartAsync and StopAsync calls.
/// </summary>
public interface IUserSessionBackgroundService
{
    /// <summary>
    /// Start the session housekeeping process.
    /// </summary>
    Task StartAsync();

    /// <summary>
    /// Stop session housekeeping.
    /// </summary>
    Task StopAsync();
}
