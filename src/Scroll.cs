/*
 * Scrolls a tiled sprite strip sideways without end. Awake measures one tile, Start adds one copy
 * to its left and `repeats` copies to its right, and Update moves the parent by an offset that
 * wraps every tile width, so the jump back lands on an identical picture.
 */
using System.Collections.Generic;
using UnityEngine;

public class Scroll : MonoBehaviour
{
    public float speedFactor;
    public int repeats;
    public float overlap;
    private float size;
 
    private Vector3 origin;
    private Vector3 offset;

    private List<SpriteRenderer> renderers = new List<SpriteRenderer>();

    void Awake()
    {
        renderers.Add((SpriteRenderer)base.renderer);
        // Tiles are placed this far apart, so neighbours overlap by `overlap` units.
        size = renderers[0].bounds.size.x - overlap;
        origin = transform.position;
    }

    void Duplicate(int position)
    {
        var dup = (SpriteRenderer)(new GameObject("dup", typeof(SpriteRenderer))).renderer;
        dup.sprite = renderers[0].sprite;
        dup.sortingLayerName = renderers[0].sortingLayerName;
        dup.transform.parent = transform;
        dup.transform.localPosition = new Vector3(position * size, 0, 0);
        renderers.Add(dup);
    }
 
    void Start()
    {
        Duplicate(-1);
        for (int i = 0; i < repeats; ++i) { Duplicate(i + 1); }
    }
    
    void Update()
    {
        offset.x -= Time.deltaTime * Global.it.flowSpeed * speedFactor;
        // Keeps the offset in [0, size); an offset of -0.1 wraps to size-0.1, a one-tile jump that
        // the identical neighbouring tile hides.
        offset.x = Mathf.Repeat(offset.x, size);
        transform.position = origin + offset;
    }

    public void Reset()
    {
        offset.x = 0;
        SetColor(Color.white);
    }

    public void SetSprite(Sprite sprite)
    {
        foreach (SpriteRenderer a in renderers) { a.sprite = sprite; }
    }

    public void SetColor(Color color)
    {
        foreach (SpriteRenderer a in renderers) { a.color = color; }
    }
}
