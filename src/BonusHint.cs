/*
 * Floating bonus popup: on enable it rises, grows from 1 to 2 times its size and fades to
 * transparent over one second, then returns itself to ObjectPool.
 */
using UnityEngine;
using System.Collections;

public class BonusHint : MonoBehaviour {
	SpriteRenderer renderer;
	
	void Awake() {
		renderer = (SpriteRenderer)base.renderer;
	}
	
	void OnEnable() {
		StartCoroutine("ShowProc");
	}
	
	IEnumerator ShowProc() {
		var beginPos = transform.position;
		var endPos = beginPos; endPos.y += 1;
		var endColor = new Color(1, 1, 1, 0);
		var it = Utilities.Animate(1, delegate(float p) {
			renderer.color = Color.Lerp(Color.white, endColor, p);
			// Rises 1 unit per second of frame time.
			transform.Translate(0, 1.0f * Time.deltaTime, 0);
			transform.localScale = Vector3.one * Mathf.Lerp(1, 2, p);
		});
		while (it.MoveNext()) {
			yield return null;
		}
		
		ObjectPool.Recycle(this);
	}
}
