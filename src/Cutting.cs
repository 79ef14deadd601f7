/*
 * Plays the Cut animation once on enable, waits for it to finish, then detaches from its parent
 * and returns to ObjectPool.
 */
using UnityEngine;
using System.Collections;

public class Cutting : MonoBehaviour {
	Animator animator;
	
	void Awake() {
		animator = GetComponent<Animator>();
	}
	
	void OnEnable() {
		StartCoroutine(PlayProc());
	}
	
	IEnumerator PlayProc() {
		animator.Play("Cut");
		
		// normalizedTime reaches 1 when one pass of the state completes.
		while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) {
			yield return null;
		}
		
		transform.parent = null;
		ObjectPool.Recycle(this);
	}
}
