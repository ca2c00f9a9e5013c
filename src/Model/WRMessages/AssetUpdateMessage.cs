/*
 * Message payload describing a change to a project asset, with who made it and what kind of change
 * it was.
 */
using F4P4SignalIRLib.DTOs;
using F4P4SignalIRLib.Models.DTO;
using ProjectStoryBinMaker.Model;

namespace ProjectStoryBinMaker.Model.WRMessages;

public class AssetUpdateMessage
{
    public int ProjectId { get; set; }
    public ProjectUserDto ModifiedBy { get; set; }
    /// <summary>
    /// Nullable, so some message types can arrive without asset details.
    /// </summary>
    public AssetInformationDto? AssetInfo { get; set; }
    public AssetUpdateMessageType MessageType { get; set; }
}
