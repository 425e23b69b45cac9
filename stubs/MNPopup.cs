// Stand-in for the native popup dialog (MNPopup) of a mobile plugin, which no registry serves: the
// dialog is written to the console, and the host clicks one of its actions by label.
using System;
using System.Collections.Generic;

public class MNPopup
{
    /// <summary>
    /// The popup that is showing, until one of its actions is clicked.
    /// </summary>
    public static MNPopup showing;

    readonly string title;
    readonly string message;
    readonly List<(string label, Action action)> actions = new List<(string, Action)>();

    public MNPopup(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    public MNPopup AddAction(string label, Action action)
    {
        actions.Add((label, action));
        return this;
    }

    public void Show()
    {
        Console.WriteLine("Popup: " + title + "\n" + message + "\n[" + string.Join("] [", actions.ConvertAll(a => a.label)) + "]");
        showing = this;
    }

    /// <summary>
    /// Closes the popup and runs the action with this label; false when it has none.
    /// </summary>
    public bool Click(string label)
    {
        (string label, Action action) chosen = actions.Find(a => a.label == label);
        if (chosen.action == null)
        {
            return false;
        }
        showing = null;
        chosen.action();
        return true;
    }
}
