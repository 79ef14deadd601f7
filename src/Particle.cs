using UnityEngine;

public class Particle : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Puts the particle on the "Bird" sorting layer for draw order.
        renderer.sortingLayerName = "Bird";
	}
}
