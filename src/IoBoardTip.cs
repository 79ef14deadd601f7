using UnityEngine;

/// <summary>
/// Banner shown while the I/O board is not open.
/// </summary>
public class IoBoardTip : MonoBehaviour
{
    public GUISkin skin;

    void OnGUI()
    {
        GUI.skin = skin;
        GUI.depth = 0;
        GUI.contentColor = Color.red;

        GUI.Box(Layout.Center(Camera.main.pixelRect, 600, 60), Global.it.strings["msg"]["ioBoard"].str);
    }
}
