/*
 * Five kinds of story action update, numbered 0 to 4 in declared order.
 */
namespace ProjectStoryBinMaker.Model.WRMessages;

public enum ActionUpdateMessageType
{
    StoryActionAdded,
    StoryActionRemoved,
    StoryActionUpdated,
    StoryActionEditBegan,
    StoryActionEditEnded
}
