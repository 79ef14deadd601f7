using UnityEngine;

public class ShowKeyCode : MonoBehaviour
{
    /// <summary>
    /// Shows the code of the key pressed this GUI event and clears it on any other event.
    /// </summary>
    void OnGUI()
    {
        if(Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None)
        {
            guiText.text = Event.current.keyCode.ToString();
        }
        else
        {
            guiText.text = string.Empty;
        }
    }
}
