/*
 * Scrolls a cloud left at speed units per second from a random start x, and wraps it to the right
 * once it passes the left limit.
 */
using UnityEngine;

public class CoverCloud : MonoBehaviour {
	public float speed;
	
	float amplitude;
	
	void Awake() {
		// Half the camera's visible width plus half the cloud's width, so a cloud wraps only after
		// it is fully past the edge.
		amplitude = Camera.main.orthographicSize * Camera.main.aspect
			+ renderer.bounds.extents.x;
	}
	
	void OnEnable() {
		Vector3 pos = transform.localPosition;
		pos.x = Random.Range(-amplitude, amplitude);
		transform.localPosition = pos;
	}
	
	void Update() {
		transform.Translate(-speed * Time.deltaTime, 0, 0);
		
		if (transform.localPosition.x < -amplitude) {
			transform.Translate(amplitude * 2, 0, 0);
		}
	}
}
