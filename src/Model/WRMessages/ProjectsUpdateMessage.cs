/*
 * Message payload describing a change to a project or to the user's role or membership in it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using F4P4SignalIRLib;
using F4P4SignalIRLib.Entities;
using F4P4SignalIRLib.Models.DTO;

namespace ProjectStoryBinMaker.Model.WRMessages;

public class ProjectsUpdateMessage
{
    public ProjectsUpdateMessageType MessageType { get; set; }
    /// <summary>
    /// Both roles are nullable, so a message that does not change a role can leave them unset.
    /// </summary>
    public ProjectRole? oldRole { get; set; }
    public ProjectRole? updatedRole { get; set; }
    public ProjectDto Project { get; set; }
    public string? removedBy { get; set; }
    public string? Reason { get; set; }
    public bool? isProjectDeleted { get; set; }
}
