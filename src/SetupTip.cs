/*
 * Shows a centred yellow tip box at full opacity for 1.5 seconds, fades it out over one second,
 * then deactivates its object; calling Show again restarts the sequence.
 */
using System.Collections;
using UnityEngine;

public class SetupTip : MonoBehaviour
{
    public GUISkin skin;
    private float alpha;

    public void Show()
    {
        gameObject.SetActive(true);
        // Stopping by name first keeps two overlapping runs from fighting over alpha.
        StopCoroutine("ShowProc");
        StartCoroutine("ShowProc");
    }

    private IEnumerator ShowProc()
    {
        alpha = 1;
        yield return new WaitForSeconds(1.5f);
        var it = Utilities.Animate(1f, (p) =>
        {
            alpha = 1.0f - p;
        });

        while (it.MoveNext())
        {
            yield return null;
        }

        gameObject.SetActive(false);
    }

    void OnGUI()
    {
        GUI.skin = skin;
        GUI.depth = 0;
        GUI.contentColor = Color.yellow;
        Color clr = Color.white;
        clr.a = alpha;
        GUI.color = clr;

        GUI.Box(Layout.Center(Camera.main.pixelRect, 600, 100), Global.it.strings["msg"]["setupTip"].str);
    }
}
