/*
 * Reports each 2D trigger contact to the global handler as a cloud hit.
 */
using UnityEngine;

public class Lightning : MonoBehaviour {
	void OnTriggerEnter2D(Collider2D other)
    {
        // `GetComponent` yields null when the other collider has no `EnemyCloud`, and that null is
        // passed on.
        Global.it.OnLightningHitCloud(other.GetComponent<EnemyCloud>());
    }
}
