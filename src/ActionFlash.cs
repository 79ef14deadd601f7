/*
 * Blinks the renderer on and off while enabled; one full on-then-off period lasts cycle seconds.
 */
using UnityEngine;
using System.Collections;

public class ActionFlash : MonoBehaviour {
	public float cycle;
	
	void OnEnable() {
		StartCoroutine(FlashProc());
	}
	
	IEnumerator FlashProc() {
		while(true) {
			renderer.enabled = true;
			yield return new WaitForSeconds(cycle * 0.5f);
			renderer.enabled = false;
			yield return new WaitForSeconds(cycle * 0.5f);
		}
	}
}
