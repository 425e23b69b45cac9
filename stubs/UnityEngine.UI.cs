// Stand-in for Unity's UI components (UnityEngine.UI), which cannot run here: only the values the
// game's scripts read and set; the host clicks and selects for the player.
namespace UnityEngine.UI
{
    public class Dropdown : Component
    {
        public int value;
    }

    public class Button : Component
    {
        public bool interactable = true;
    }

    public class Text : Component
    {
        public string text;
    }
}
