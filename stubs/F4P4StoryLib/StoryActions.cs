// Stand-in for the maker's story library: the story action types the app names, serialized with
// MessagePack as a union over IStoryAction.
using F4P4StoryLib.StoryLibExternal.Action.StoryActions;
using MessagePack;

namespace F4P4StoryLib.StoryLibExternal.Action
{
    public enum StoryActionType
    {
        None,
        Unknown,
        Invalid,
        Error,
        System,
        Route,
        Dialogue,
        Selector,
        Condition,
        SetFlags,
        Interact,
        CharacterEvent
    }
}

namespace F4P4StoryLib.StoryLibExternal.Action.Interfaces
{
    [Union(0, typeof(DialogueAction))]
    [Union(1, typeof(ErrorAction))]
    [Union(2, typeof(EmptyStoryAction))]
    public interface IStoryAction
    {
        int ActionID { get; set; }
        StoryActionType Type { get; }
    }
}

namespace F4P4StoryLib.StoryLibExternal.Action.StoryActions
{
    using F4P4StoryLib.StoryLibExternal.Action.Interfaces;

    [MessagePackObject]
    public class DialogueAction : IStoryAction
    {
        [Key(0)] public int ActionID { get; set; }
        [IgnoreMember] public StoryActionType Type => StoryActionType.Dialogue;
        [Key(1)] public string speaker { get; set; } = string.Empty;
        [Key(2)] public string dialogue { get; set; } = string.Empty;
        [Key(3)] public bool IsAppend { get; set; }
    }

    [MessagePackObject]
    public class ErrorAction : IStoryAction
    {
        [Key(0)] public int ActionID { get; set; }
        [IgnoreMember] public StoryActionType Type => StoryActionType.Error;
        [Key(1)] public string Description { get; set; } = string.Empty;
    }

    /// <summary>Carries only an id, for events that send no action body.</summary>
    [MessagePackObject]
    public class EmptyStoryAction : IStoryAction
    {
        [Key(0)] public int ActionID { get; set; }
        [IgnoreMember] public StoryActionType Type => StoryActionType.None;
    }
}
