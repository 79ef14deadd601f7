/*
 * Modal yes/no dialog: the caller sets listener, message and callback, then activates it. While it
 * is active it owns the "confirm" input context. Left or right toggles the choice, and a fire key
 * sends it as a bool to callback on listener before the dialog hides itself.
 */
using UnityEngine;

public class ConfirmDialog : MonoBehaviour {
	public GUISkin skin;
	
	internal GameObject listener;
	internal string message;
	internal string callback;
	
	int cursor;
	
	void OnEnable() {
		InputStack.Push("confirm");
		
		cursor = 0;
	}
	
	void OnDisable() {
		InputStack.Pop();
	}
	
	void OnGUI() {
		GUI.skin = skin;
		// Depth -2 puts the dialog above screens drawn at -1, such as the audit screen.
		GUI.depth = -2;
		
		Rect rect = Layout.Pad(new Rect(0, 0, Screen.width, Screen.height), -0.25f, -0.35f);
		var rects = Layout.VSplit(rect, 100, -1, -1);
		GUI.Box(rects[0], Global.it.strings["title"]["confirm"].str);
		GUI.contentColor = Color.yellow;
		GUI.Box(rects[1], message);
		GUI.Box(rects[2], string.Empty);
		
		// The buttons only show the choice; their results are ignored, and selection is done with
		// keys in Update.
		var btnRects = Layout.HSplitEq(Layout.Pad(rects[2], -0.2f, -0.2f), 2, -1);
		GUI.contentColor = (cursor == 0 ? Color.green : Color.white);
		GUI.Button(Layout.Pad(btnRects[0], -0.2f, 0),
			Global.it.strings["enum"]["yes"].str);
		GUI.contentColor = (cursor == 1 ? Color.green : Color.white);
		GUI.Button(Layout.Pad(btnRects[1], -0.2f, 0),
			Global.it.strings["enum"]["no"].str);
	}
	
	void Update() {
		if (!InputStack.Check("confirm")) { return; }
		
		if (Global.it.keyLeft.Down(0) || Global.it.keyRight.Down(0)) {
			// Toggles between 0 (yes) and 1 (no).
			cursor = 1 - cursor;
		}
		
		if (Global.it.keyFire1.Down(0) || Global.it.keyFire2.Down(0)) {
			switch (cursor) {
			case 0:
				// DontRequireReceiver makes SendMessage ignore a listener that has no method with
				// that name.
				listener.SendMessage(callback, true, SendMessageOptions.DontRequireReceiver);
				break;
				
			case 1:
				listener.SendMessage(callback, false, SendMessageOptions.DontRequireReceiver);
				break;
			}
			gameObject.SetActive(false);
		}
	}
}
