/*
 * Each time it is enabled, slides the sprite from one unit above its resting spot down into place
 * while fading it in.
 */
using UnityEngine;

public class Notes : MonoBehaviour {
	
	SpriteRenderer renderer;
	Vector3 startPos, endPos;

    void Awake()
    {
        renderer = GetComponent<SpriteRenderer>();    
        // The scene position captured in `Awake` is the resting spot; later enables animate toward
        // it again.
        endPos = transform.position;
        startPos = endPos;
        startPos.y++;
    }

    void OnEnable()
    {
    	Color clr = Color.white;
        StartCoroutine(Utilities.Animate(0.5f, 
        	delegate(float p) { 
        		transform.position = Vector3.Lerp(startPos, endPos, p);
        		// Progress `p` serves both as the lerp factor and as alpha.
        		clr.a = p;
        		renderer.color = clr;
        	}));
    }
}
