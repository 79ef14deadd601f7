/*
 * Drives the player bird's visuals and life cycle: costume sprites, flapping and crying animation,
 * heart icons, power-up effects, singing and death. Flutter and cry each run a looping coroutine
 * that toggles a "now" flag, and LateUpdate reads those flags to pick the body and wing sprites,
 * so callers only switch the modes on and off. Reset restores the bird for reuse by stopping
 * coroutines and clearing effects. Die stops everything, shakes the bird, hands it to physics and
 * deactivates it after two seconds. Singing reports its outcome to Global.it.OnBirdFinishSong.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bird : MonoBehaviour {
	public Sprite bodyUp;
	public Sprite bodyDown;
	public Sprite bodyUpCry;
	public Sprite bodyDownCry;
	public Sprite wingUp;
	public Sprite wingDown;
	public Sprite[] clothes;
	public Sprite[] hats;
	public Sprite[] tails;
	public Sprite[] glasses;
	public Sprite[] bonusTips;
	
	public SpriteRenderer body;
	public SpriteRenderer wing;
	public SpriteRenderer cloth;
	public SpriteRenderer hat;
	public SpriteRenderer tail;
	public SpriteRenderer glass;
	public SpriteRenderer bonusTip;
	public SpriteRenderer heart;
	public Transform stealthEffect;
	public Transform flowerEffect;
	public Transform lightningEffect;
	public Feathers feathers;
	
	/// <summary>
	/// One heart sprite per possible revival, created in Awake; SetHearts shows the first count of
	/// them.
	/// </summary>
	internal SpriteRenderer[] hearts;
	internal OneShotSound voice;
	
	/// <summary>
	/// flutterEnabled is the requested mode, fluttering marks a running FlutterProc, and
	/// flutteringNow is the frame currently shown; the cry fields follow the same pattern.
	/// </summary>
	bool flutterEnabled;
	bool fluttering;
	bool flutteringNow;
	
	bool cryEnabled;
	bool crying;
	bool cryingNow;
	
	/// <summary>
	/// Set while a song is in progress; if Sing restarts before the song ends, the earlier song is
	/// reported as unfinished.
	/// </summary>
	bool pendingSong;
	
	void Awake() {
		hearts = new SpriteRenderer[Global.it.maxRevivals];
		for (int i = 0; i < hearts.Length; i++) {
			hearts[i] = (SpriteRenderer)Instantiate(heart);
		}
	}
	
	public void Reset() {
		StopAllCoroutines();
	
		gameObject.SetActive(true);
		// Kinematic, so physics leaves the bird alone until DieProc releases it.
		rigidbody2D.isKinematic = true;
		collider2D.enabled = true;
		transform.rotation = Quaternion.identity;
		flutterEnabled = fluttering = flutteringNow = false;
		cryEnabled = crying = cryingNow = false;
		pendingSong = false;
		ClearEffects();
		feathers.Reset();
	}
	
	public void SetRandomCostume() {
		// Each costume slot stays empty with 30% probability and otherwise gets a random sprite
		// from its array.
		cloth.sprite = Random.value < 0.3f ? null : clothes[Random.Range(0, clothes.Length)];
		hat.sprite = Random.value < 0.3f ? null : hats[Random.Range(0, hats.Length)];
		tail.sprite = Random.value < 0.3f ? null : tails[Random.Range(0, tails.Length)];
		glass.sprite = Random.value < 0.3f ? null : glasses[Random.Range(0, glasses.Length)];
	}
	
	public void SetFlutter(bool on) {
		flutterEnabled = on;
		
		// A loop starts only when none is running; turning the mode off lets the running loop
		// finish its current cycle and then exit.
		if (on && !fluttering) {
			StartCoroutine("FlutterProc");
		}
	}
	
	/// <summary>
	/// One flap takes 0.2 s (0.1 down, 0.1 up), and the do-while makes at least one full flap
	/// happen even if the mode is switched off at once.
	/// </summary>
	IEnumerator FlutterProc() {
		fluttering = true;
		do {
			flutteringNow = true;
			yield return new WaitForSeconds(0.1f);
			flutteringNow = false;
			yield return new WaitForSeconds(0.1f);
		} while (flutterEnabled);
		fluttering = false;
	}
	
	public void SetCry(bool on) {
		cryEnabled = on;
		
		if (on && !crying) {
			StartCoroutine("CryProc");
		}
	}
	
	/// <summary>
	/// Same pattern as FlutterProc, with a 0.8 s cycle.
	/// </summary>
	IEnumerator CryProc() {
		crying = true;
		do {
			cryingNow = true;
			yield return new WaitForSeconds(0.4f);
			cryingNow = false;
			yield return new WaitForSeconds(0.4f);
		} while (cryEnabled);
		crying = false;
	}
	
	public void SetHearts(int count) {
		for (int i = 0; i < hearts.Length; i++) {
			hearts[i].renderer.enabled = (i < count);
		}
	}
	
	public void SetStealthEffect() {
		stealthEffect.gameObject.SetActive(true);
		// While the bird is on the StealthBird layer its collisions follow that layer's settings,
		// until ClearEffects restores the Bird layer.
		gameObject.layer = LayerMask.NameToLayer("StealthBird");
		
		// Restarting the coroutine replays the shrink animation from the beginning when stealth is
		// picked up again.
		StopCoroutine("StealthProc");
		StartCoroutine("StealthProc");
	}
	
	IEnumerator StealthProc() {
		var it = Utilities.Animate(1, delegate(float p) {
			// For p of 0, 0.5 and 1 the scale is 4, 2.5 and 1.
			stealthEffect.localScale = (4 - p * 3) * Vector3.one;
		});
		while (it.MoveNext()) { yield return it.Current;	}
	}
	
	public void SetFlowerEffect() {
		flowerEffect.gameObject.SetActive(true);
	}
	
	public void SetLightningEffect() {
		lightningEffect.gameObject.SetActive(true);
	}
	
	public void ClearEffects() {
		StopCoroutine("StealthProc");
		gameObject.layer = LayerMask.NameToLayer("Bird");
		stealthEffect.gameObject.SetActive(false);
		flowerEffect.gameObject.SetActive(false);
		lightningEffect.gameObject.SetActive(false);
	}
	
	public void ArrangeHearts() {
		// Hearts line up to the left of the bird, the first 1 unit away and each next one 0.6
		// further; with the bird at x=0 they sit at -1, -1.6 and -2.2.
		float x = transform.position.x - 1;
		
		foreach (var heart in hearts) {
			Vector3 pos = heart.transform.position;
			pos.x = x;
			heart.transform.position = pos;
			
			x -= 0.6f;
		}
	}
	
	public void Sing() {
		// Any current song and its sound are stopped before a new song starts.
		CancelVoice();
		StopCoroutine("SingProc");
		StartCoroutine("SingProc");
	}
	
	IEnumerator SingProc() {
		// A previous song was cut off, so it shows tip 3 and reports that song as unfinished.
		if (pendingSong) {
			ShowTip(3);
			Global.it.OnBirdFinishSong(false);
		}
		pendingSong = true;
		
		SetCry(true);
		// voice holds the sound that is playing so that CancelVoice can stop it; each wait lasts
		// exactly the clip's length.
		voice = OneShotSound.Play(Global.it.birdCough, 1);
		yield return new WaitForSeconds(Global.it.birdCough.length);
		
		var song = Global.it.songs[Random.Range(0, Global.it.songs.Length)];
		voice = OneShotSound.Play(song, 1);
		yield return new WaitForSeconds(song.length);
		voice = null;
		
		SetCry(false);
		ShowTip(3);
		Global.it.OnBirdFinishSong(true);
		
		pendingSong = false;
		
		OneShotSound.Play(Global.it.birdGotHeart, 1);
	}
	
	public void CryOnce() {
		StartCoroutine(CryOnceProc());
	}
	
	IEnumerator CryOnceProc() {
		SetCry(true);
		// Waiting one frame means CryOnce lets CryProc run a single 0.8 s cycle.
		yield return null;
		SetCry(false);
	}
	
	public void ShowTip(int index) {
		bonusTip.sprite = bonusTips[index];
		bonusTip.gameObject.SetActive(true);
		
		// Restarts the one-second hide timer so that a newly shown tip stays up for a full second.
		if (IsInvoking("HideTip")) {
			CancelInvoke("HideTip");
		}
		Invoke("HideTip", 1);
	}
	
	void HideTip() {
		bonusTip.gameObject.SetActive(false);
	}
	
	public void CancelVoice() {
		// Stopping SingProc here leaves pendingSong set, so the next Sing reports the interrupted
		// song.
		StopCoroutine("SingProc");
		if (voice != null) {
			voice.Cancel();
			voice = null;
		}
	}
	
	public void Die() {
		SetFlutter(false);
		SetCry(false);
		// Every coroutine stops, SingProc included, before DieProc starts.
		StopAllCoroutines();
		CancelVoice();
		StartCoroutine("DieProc");
	}
	
	IEnumerator DieProc() {
		// The collider goes off first so the dying bird triggers no further hits.
		collider2D.enabled = false;
		
		var pos = transform.position;
		float x = pos.x;
		var it = Utilities.Animate(0.5f, delegate(float p) {
			// Shakes the bird sideways by up to 0.1 around its start x, 8 oscillations over 0.5 s,
			// and keeps the hearts in line at each step.
			pos.x = x + Mathf.Sin(p * 2 * Mathf.PI * 8) * 0.1f;
			transform.position = pos;
			
			ArrangeHearts();
		});
		while (it.MoveNext()) { yield return null; }
		
		bonusTip.gameObject.SetActive(false);
		
		// Hands the bird to physics, spinning at 480 degrees per second, and scatters feathers
		// from its position.
		rigidbody2D.isKinematic = false;
		rigidbody2D.angularVelocity = 360 + 120;
		feathers.transform.position = transform.position;
		feathers.Drop();
		
		yield return new WaitForSeconds(2);
		
		gameObject.SetActive(false);
	}
	
	void Update() {
		// Every frame starts a coroutine that moves heart i to this frame's bird height after
		// (i+1)×0.1 s, so the hearts trail the bird's vertical motion with growing delay.
		StartCoroutine(SetHeartAltitudes(transform.position.y));
		
		if (bonusTip.gameObject.activeSelf) {
			bonusTip.transform.position = transform.position + new Vector3(0.8f, 0.8f);
		}
	}
	
	IEnumerator SetHeartAltitudes(float val) {
		for (int i = 0; i < hearts.Length; i++) {
			yield return new WaitForSeconds(0.1f);
			
			Vector3 pos = hearts[i].transform.position;
			pos.y = val;
			hearts[i].transform.position = pos;
		}
	}
	
	void LateUpdate() {
		// The lowered wing frame also shifts the body down slightly.
		Vector3 ofst = new Vector3(0, -0.0986f, 0);
		if (flutteringNow) {
			body.sprite = cryingNow ? bodyDownCry : bodyDown;
			wing.sprite = wingDown;
			body.transform.localPosition = ofst;
		} else {
			body.sprite = cryingNow ? bodyUpCry : bodyUp;
			wing.sprite = wingUp;			
			body.transform.localPosition = Vector3.zero;
		}
	}
}
