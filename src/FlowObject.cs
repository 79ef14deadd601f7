/*
 * Base for objects in the flow: trigger contacts are routed by the other collider's name, "Bird"
 * or "Lightning", to virtual hooks that subclasses override; other names are ignored.
 */
using UnityEngine;

public class FlowObject : MonoBehaviour {
	public int index;
	
	internal bool paused;
	internal int serial;
	
	void OnTriggerEnter2D(Collider2D other) {
		switch (other.name) {
		case "Bird":
			OnHitBird();
			break;
		case "Lightning":
			OnHitLightning();
			break;
		}
	}
	
	protected virtual void OnHitBird() {
	}
	
	protected virtual void OnHitLightning() {
	}
}
