using UnityEngine;

public class ShowKeyCode : MonoBehaviour
{
    /// <summary>
    /// Shows the code of the key pressed and clears it when a key is released; the layout and
    /// repaint events in between leave it, so that it stays on screen while the key is held.
    /// </summary>
    void OnGUI()
    {
        if(Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None)
        {
            guiText.text = Event.current.keyCode.ToString();
        }
        else if(Event.current.type == EventType.KeyUp)
        {
            guiText.text = string.Empty;
        }
    }
}
