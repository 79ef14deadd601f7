using UnityEngine;

/// <summary>
/// A pickup; kind is one of the cases of Global.SetItem, such as "ItemHeart".
/// </summary>
public class Item : FlowObject {
	public string kind;
	
	protected override void OnHitBird() {
		Global.it.SetItem(kind);
		Global.it.flow.Remove(this);
		ObjectPool.Recycle(this);
	}
}
