/*
 * Cloud obstacle in the flow of pooled objects. Hits on the bird or lightning are forwarded to
 * Global.it, which then calls Jerk, Burn or Repel. Burn and Repel take the cloud out of
 * Global.it.flow, detach the body so it moves under physics, and recycle the cloud later.
 * OnPoolAllocate and OnPoolRecycle undo that detaching and physics so a reused cloud starts whole.
 */
using UnityEngine;
using System.Collections;

public class EnemyCloud : FlowObject {
	public Sprite lightningStruck;
	public SpriteRenderer body;
	
	/// <summary>
	/// Captured in Awake and used to restore the body after flashing and on reuse.
	/// </summary>
	Sprite normalSprite;
	
	void Awake() {
		normalSprite = body.sprite;
	}
	
	void OnPoolAllocate() {
		collider2D.enabled = true;
		paused = false;
		body.sprite = normalSprite;
		body.rigidbody2D.isKinematic = true;
		body.transform.localPosition = Vector3.zero;
		body.transform.localRotation = Quaternion.identity;
		body.gameObject.SetActive(true);
		body.renderer.sortingOrder = 0;
	}
	
	void Raise() {
		// Sorting order rises from 0 to 2 so the body draws in front; OnPoolAllocate resets it to
		// 0.
		body.renderer.sortingOrder = 2;
	}
	
	void OnPoolRecycle() {
		// Reattaches the body that Burn or Repel detached, so it goes back to the pool with the
		// cloud.
		body.transform.parent = transform;
	}
	
	public void Jerk() {
		StartCoroutine("JerkProc");
	}
	
	IEnumerator JerkProc() {
		// The collider stays off after the 0.2 s pause, so a jerked cloud cannot hit again until
		// it is reallocated.
		paused = true;
		collider2D.enabled = false;
		yield return new WaitForSeconds(0.2f);
		paused = false;
	}
	
	public void Burn() {
		StartCoroutine("BurnProc");
	}
	
	IEnumerator BurnProc() {
		collider2D.enabled = false;
		Global.it.flow.Remove(this);
		body.transform.parent = null;
		body.rigidbody2D.isKinematic = false;
		body.rigidbody2D.gravityScale = 1;
		body.rigidbody2D.velocity = new Vector2(2, 3);
		
		// Flashes between the struck and normal sprites every 0.05 s for about 2 s while the body
		// falls under gravity.
		float startTime = Time.time;
		do {
			body.sprite = lightningStruck;
			yield return new WaitForSeconds(0.05f);
			body.sprite = normalSprite;
			yield return new WaitForSeconds(0.05f);
		} while (Time.time - startTime < 2);
		
		ObjectPool.Recycle(this);
	}
	
	public void Repel() {
		// Spawns a pooled hint with the first bonus-hint sprite at the cloud's position.
		var hint = ObjectPool.Allocate<SpriteRenderer>(Global.it.bonusHint);
		hint.sprite = Global.it.bonusHints[0];
		hint.transform.position = transform.position;
		
		StartCoroutine("RepelProc");
	}
	
	IEnumerator RepelProc() {
		collider2D.enabled = false;
		Global.it.flow.Remove(this);
		body.transform.parent = null;
		body.rigidbody2D.isKinematic = false;
		body.rigidbody2D.gravityScale = 0;
		// Flies straight away from the bird at 9 units per second with no gravity, spinning.
		body.rigidbody2D.velocity = ((Vector2)(transform.position - Global.it.bird.transform.position)).normalized * 9;
		body.rigidbody2D.angularVelocity = -360;
		
		yield return new WaitForSeconds(3);
		
		ObjectPool.Recycle(this);
	}
	
	protected override void OnHitBird() {
		Global.it.OnBirdHitCloud(this);
	}
	
	protected override void OnHitLightning() {
		Global.it.OnLightningHitCloud(this);
	}
}
