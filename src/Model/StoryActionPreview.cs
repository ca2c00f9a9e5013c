/*
 * Builds display strings for a story action in a list view. The title shows the action id and
 * type. The first description line depends on the action type, and the second holds the speaker
 * and a shortened, single-line dialogue excerpt. Each property recomputes its text every time it
 * is read.
 */
using F4P4StoryLib.StoryLibExternal.Action;
using F4P4StoryLib.StoryLibExternal.Action.Interfaces;
using F4P4StoryLib.StoryLibExternal.Action.StoryActions;
using System;
using System.Linq;
using System.Text;


namespace ProjectStoryBinMaker.Model;

public class StoryActionPreview
{
    public StoryActionPreview(IStoryAction action)
    {
        Action = action;
    }

    public IStoryAction Action { get; set; }

    /// <summary>
    /// Computed on each read, so assigning a new Action changes the text but raises no change
    /// notification.
    /// </summary>
    public string PreviewTitle => gettitle();
    public string PreviewDescription1 => getdescription1();
    public string PreviewDescription2 => getdescription2();

    private string gettitle()
    {
        return $"ID: {Action.ActionID}, {Action.Type}";
    }

    private string getdescription1()
    {
        switch (Action.Type)
        {
            case StoryActionType.Error:
                // The cast relies on Type matching the concrete class; a mismatch throws
                // InvalidCastException.
                return ((ErrorAction)Action).Description;
            case StoryActionType.Dialogue:
                return ((DialogueAction)Action).IsAppend? "Append " : "New ";
            case StoryActionType.SetFlags:
                throw new NotImplementedException();
            case StoryActionType.Interact:
            default:
                throw new NotImplementedException();
        }
    }

    private string getdescription2()
    {
        switch (Action.Type)
        {
            case StoryActionType.Error:
                return string.Empty;
            case StoryActionType.Dialogue:
                var d = (DialogueAction)Action;
                var s = new StringBuilder();
                s.Append(d.speaker + Environment.NewLine);
                // Truncation happens before line breaks are changed. A 250-character dialogue
                // keeps its first 100 characters and gets "..." added; any carriage returns within
                // those 100 are then removed, so the excerpt can be shorter than 100.
                s.Append(d.dialogue.Substring(0, d.dialogue.Length > 100 ? 100 : d.dialogue.Length)
                    .Replace('\n', ' ').Replace("\r", ""));
                if (d.dialogue.Length > 100)
                    s.Append("...");
                return s.ToString();
            case StoryActionType.SetFlags:
                throw new NotImplementedException();
            case StoryActionType.Interact:
            default:
                throw new NotImplementedException();
        }
    }
}
