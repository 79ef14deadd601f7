/*
 * Holds an inspector-assigned array of cloud transforms.
 */
using UnityEngine;

public class Cover : MonoBehaviour {
	public Transform[] clouds;
	
	void OnEnable() {
	}
}
