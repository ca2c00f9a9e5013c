/*
 * Message payload describing a change to a story action, carrying the user and the action
 * involved.
 */
using F4P4SignalIRLib.Entities;
using F4P4StoryLib.StoryLibExternal.Action.Interfaces;

namespace ProjectStoryBinMaker.Model.WRMessages;

public class StoryActionUpdateMessage
{
    public ActionUpdateMessageType MessageType { get; set; }
    public ProjectUserEntity User { get; set; }
    public IStoryAction StoryAction { get; set; }
}
