/*
 * Applies the sorting layer and order set in the inspector to the text mesh renderer on wake, so
 * text layers among sprites.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class TextSprite : MonoBehaviour
{
    public string sortingLayer;
    public int sortingOrder;

    void Awake()
    {
        renderer.sortingLayerName = sortingLayer;
        renderer.sortingOrder = sortingOrder;
    }
}
