/*
 * Feather burst used when the bird dies: Drop scatters every piece within 0.7 units of the centre
 * and switches each to a new random frame every 0.2 s for about 4 s, then Reset hides them all.
 */
using UnityEngine;
using System.Collections;

public class Feathers : MonoBehaviour {
	public Sprite[] frames;
	public SpriteRenderer[] pieces;
	public float amplitude;
	
	public void Reset() {
		foreach (var piece in pieces) {
			piece.gameObject.SetActive(false);
		}
		StopCoroutine("DropProc");
	}
	
	public void Drop() {
		StartCoroutine("DropProc");
	}
	
	IEnumerator DropProc() {
		foreach (var piece in pieces) {
			piece.transform.localPosition = Random.insideUnitCircle * 0.7f;
			piece.gameObject.SetActive(true);
		}
		
		int[] indexes = new int[pieces.Length];
		for (int i = 0; i < pieces.Length; i++) {
			indexes[i] = Random.Range(0, frames.Length);
		}
		
		float startTime = Time.time;
		do {
			yield return new WaitForSeconds(0.2f);
			for (int i = 0; i < pieces.Length; i++) {
				// Picks from frames.Length-1 values and steps past the current one, so each piece
				// always changes frame; with 3 frames and current 1, a pick of 0 stays 0 and a
				// pick of 1 becomes 2.
				int newIdx = Random.Range(0, frames.Length - 1);
				if (newIdx == indexes[i]) ++newIdx;
				indexes[i] = newIdx;
				pieces[i].sprite = frames[newIdx];
			}
		} while (Time.time - startTime < 4);
		
		// Reset also stops DropProc, which ends this coroutine.
		Reset();
	}
}
