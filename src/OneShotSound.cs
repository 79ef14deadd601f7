/*
 * Plays an audio clip on a pooled copy of the template set by `Init`, which must be called before
 * `Play`. Each play schedules `Finish` for when the clip ends, which recycles the instance. `all`
 * tracks the sounds still playing so `ClearAll` can cut them short.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class OneShotSound : MonoBehaviour
{

    static OneShotSound template;
    static HashSet<OneShotSound> all = new HashSet<OneShotSound>();

    void Finish()
    {
        all.Remove(this);
        ObjectPool.Recycle(this);
    }
    public void Cancel()
    {
        audio.Stop();
        // Drops the pending `Finish` so the instance is not recycled a second time after `Cancel`
        // has already reused it.
        CancelInvoke("Finish");
        Finish();
    }

    public static void Init(OneShotSound tpl)
    {
        template = tpl;
    }

    public static OneShotSound Play(AudioClip clip, float volume = 1f)
    {
        OneShotSound inst = ObjectPool.Allocate(template);
        inst.audio.clip = clip;
        inst.audio.volume = volume;
        inst.audio.Play();
        inst.Invoke("Finish", clip.length);
        all.Add(inst);
        return inst;
    }

    public static void ClearAll()
    {
        // Iterates a copy because each `Cancel` removes the sound from `all`.
        foreach (OneShotSound i in all.ToArray())
        {
            i.Cancel();
        }
    }
}
