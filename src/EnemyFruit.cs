/*
 * Fruit obstacle made of two rigidbody halves. A hit on the bird goes to Global.it.OnBirdHitFruit.
 * Cut spawns a bonus hint, removes the fruit from the flow and sends the halves flying apart
 * before recycling it after 2 seconds. OnPoolAllocate stacks the kinematic halves back at the
 * origin so a reused fruit appears whole.
 */
using UnityEngine;
using System.Collections;

public class EnemyFruit : FlowObject {
	public Rigidbody2D frontPart;
	public Rigidbody2D backPart;
	
	void OnPoolAllocate() {
		collider2D.enabled = true;
		
		frontPart.isKinematic = true;
		frontPart.transform.localPosition = Vector3.zero;
		frontPart.transform.localRotation = Quaternion.identity;
		frontPart.gameObject.SetActive(true);

		backPart.isKinematic = true;
		backPart.transform.localPosition = Vector3.zero;
		backPart.transform.localRotation = Quaternion.identity;
		backPart.gameObject.SetActive(true);
		
		// The back half draws over the front half; Raise keeps that order but lifts both above it.
		frontPart.renderer.sortingOrder = 0;
		backPart.renderer.sortingOrder = 1;
	}
	
	void Raise() {
		frontPart.renderer.sortingOrder = 2;
		backPart.renderer.sortingOrder = 3;
	}
	
	public void Cut() {
		var hint = ObjectPool.Allocate<SpriteRenderer>(Global.it.bonusHint);
		hint.sprite = Global.it.bonusHints[0];
		hint.transform.position = transform.position;
		
		StartCoroutine("CutProc");
	}
	
	IEnumerator CutProc() {
		collider2D.enabled = false;
		Global.it.flow.Remove(this);

		frontPart.isKinematic = false;
		// The front half flies left fast and spins one way, the back half slower and the other
		// way.
		frontPart.velocity = new Vector2(-8, 2);
		frontPart.angularVelocity = 120;

		backPart.isKinematic = false;
		backPart.velocity = new Vector2(-2, 2);
		backPart.angularVelocity = -120;
		
		yield return new WaitForSeconds(2);
		
		ObjectPool.Recycle(this);
	}
	
	protected override void OnHitBird() {
		Global.it.OnBirdHitFruit(this);
	}
}
