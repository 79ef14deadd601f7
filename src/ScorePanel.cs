/*
 * Shows a result panel: SetContents lights one banner by score and writes the score and time, and
 * each time the panel is enabled it fades in over half a second while sliding from y=1 down to
 * y=0.
 */
using UnityEngine;

public class ScorePanel : MonoBehaviour
{
    public SpriteRenderer[] banners;
    public SpriteRenderer score;
    public SpriteRenderer time;
    public TextMesh scoreNum;
    public TextMesh timeNum;
    public int[] thresholds;

    private SpriteRenderer renderer;

    void Awake()
    {
        renderer = (SpriteRenderer)base.renderer;
    }

    public void SetContents(int score, int time)
    {
        bool first = true;
        // Scans from the highest index so only the top threshold reached lights its banner; with
        // thresholds {100,500} a score of 300 shows banner 0, and a score under 100 shows none.
        for (int i = thresholds.Length - 1; i >= 0; --i)
        {
            if (first && score >= thresholds[i])
            {
                banners[i].gameObject.SetActive(true);
                first = false;
            }
            else
            {
                banners[i].gameObject.SetActive(false);
            }
        }

        scoreNum.text = score.ToString();
        // Time is in seconds and is shown as mm:ss, so 125 becomes 02:05.
        timeNum.text = string.Format("{0:00}:{1:00}", time / 60, time % 60);
    }

    void OnEnable()
    {
        StartCoroutine(EnterProc());
    }

    System.Collections.IEnumerator EnterProc()
    {
        Color clr = Color.white;
        Color textClr = scoreNum.color;
        var it = Utilities.Animate(0.5f, (p) =>
        {
            transform.position = new Vector3(0, 1 - p, 0);
            clr.a = p;
            textClr.a = p;
            renderer.color = clr;
            score.color = clr;
            time.color = clr;
            scoreNum.color = textClr;
            timeNum.color = textClr;
            foreach (SpriteRenderer a in banners) { a.color = clr; }
        });

        while (it.MoveNext())
        {
            yield return null;
        }
    }
}
