/*
 * Wraps a single story action type value in a settable, parameterless-constructible class.
 */
using F4P4StoryLib.StoryLibExternal;

namespace ProjectStoryBinMaker.Model;

public class ActionType
{
    public F4P4StoryLib.StoryLibExternal.Action.StoryActionType Type { get; set; }

    public ActionType() { }
}
