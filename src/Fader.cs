/*
 * Fades a black sprite in or out over a given duration; both methods are coroutines that the
 * caller must run or iterate.
 */
using UnityEngine;
using System.Collections;

public class Fader : MonoBehaviour {
	SpriteRenderer renderer;
	
	void Awake() {
		renderer = (SpriteRenderer)base.renderer;
	}
	
	public IEnumerator FadeOut(float duration) {
		var clr = Color.black;
		var it = Utilities.Animate(duration, delegate(float p) {
			// Alpha equals progress, so the sprite ends fully black.
			clr.a = p;
			renderer.color = clr;
		});
		while (it.MoveNext()) { yield return null; }
	}
	
	public IEnumerator FadeIn(float duration) {
		var clr = Color.black;
		var it = Utilities.Animate(duration, delegate(float p) {
			// Alpha falls as progress rises, ending fully clear.
			clr.a = 1 - p;
			renderer.color = clr;
		});
		while (it.MoveNext()) { yield return null; }
	}
}
