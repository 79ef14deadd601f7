/*
 * Rocks the object back and forth about its Z axis as a sine wave.
 */
using UnityEngine;

public class ActionSway : MonoBehaviour {
	public float amplitude;
	public float cycle;
	
	void Update() {
		// The angle peaks at plus or minus amplitude degrees, and one full swing takes cycle
		// seconds.
		transform.localRotation = Quaternion.Euler(0, 0,
			Mathf.Sin(Time.time * 2 * Mathf.PI / cycle) * amplitude
		);
	}
}
