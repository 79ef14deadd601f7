/*
 * Shows an audit screen listing coin and reward counters read from PlayerPrefs, with an operations
 * list below whose one entry closes the screen. Enabling it pushes the "audit" input context and
 * resets the cursor, and disabling pops it, so Update reacts to keys only while this screen is on
 * top of InputStack. OnGUI redraws the counters from PlayerPrefs every frame, while Update moves
 * the cursor and handles the exit key.
 */
using UnityEngine;

public class AuditUI : MonoBehaviour {
	public GUISkin skin;
	public ConfirmDialog confirmDlg;
	
	string[] showItems = { // should correspond with Global.it.strings in resources
		"historicalInsertedCoins",
		"insertedCoins",
		"ejectedRewards"
	};
	
	string[] opItems = {
		"exit"
	};
	
	int cursor;
	
	void OnEnable() {
		InputStack.Push("audit");
		
		cursor = 0;
	}
	
	void OnDisable() {
		InputStack.Pop();
	}
	
	void OnGUI () {
		GUI.skin = skin;
		// Depth -1 draws this screen above default-depth GUI; the confirm dialog uses -2 so that
		// it sits above this one.
		GUI.depth = -1;
		
		Rect rect = Layout.Pad(new Rect(0, 0, Screen.width, Screen.height), -0.25f, -0.2f);
		var rects = Layout.VSplit(rect, 100, -1);
		GUI.Box(rects[0], Global.it.strings["title"]["audit"].str);
		GUI.Box(rects[1], string.Empty);
		
		var actualRect = Layout.Pad(rects[1], 40, 40);
		var listRects = Layout.VSplit(actualRect, -1, -1);
		
		var labelRects = Layout.VSplitEq(listRects[0], showItems.Length, 45);
		for (int i = 0; i < showItems.Length; i++) {
			var itemRects = Layout.HSplit(labelRects[i], -1, -1);
			
			skin.label.alignment = TextAnchor.MiddleLeft;
			string item = showItems[i];
			// The third counter's label reads tickets or capsules depending on the reward mode,
			// but its value still comes from the single EjectedRewards key.
			if (item == "ejectedRewards") {
				item = (Global.it.rewardMode.backValue == 0 ? "ejectedTickets" : "ejectedCapsules");
			}
			GUI.Label(itemRects[0], Global.it.strings["item"][item].str);
			
			string val = string.Empty;
			// The switch uses the original key, not the relabelled one, so the ejected-rewards
			// case still matches.
			switch (showItems[i]) {
			case "historicalInsertedCoins":
				val = PlayerPrefs.GetInt("HistoricalInsertedCoins", 0).ToString();
				break;
			case "insertedCoins":
				val = PlayerPrefs.GetInt("InsertedCoins", 0).ToString();
				break;
			case "ejectedRewards":
				val = PlayerPrefs.GetInt("EjectedRewards", 0).ToString();
				break;
			}
			
			skin.label.alignment = TextAnchor.MiddleRight;
			GUI.Label(itemRects[1], val);
		}
		
		// The operations list uses taller rows than the counters, and the entry under the cursor
		// is tinted green.
		labelRects = Layout.VSplitEq(listRects[1], opItems.Length, 50);
		for (int i = 0; i < opItems.Length; i++) {
			GUI.contentColor = (i == cursor ? Color.green : Color.white);
			
			skin.label.alignment = TextAnchor.MiddleLeft;
			GUI.Label(labelRects[i], Global.it.strings["item"][opItems[i]].str);
		}
	}
	
	void Update() {
		if (!InputStack.Check("audit")) { return; }
		
		if (Global.it.keyDown.Down(0)) { cursor++; }
		if (Global.it.keyUp.Down(0)) { cursor--; }
		cursor = Utilities.Repeat(cursor, opItems.Length);
		
		switch (opItems[cursor]) {
		case "exit":
			// Either fire key triggers exit, and deactivating the screen pops its input context
			// through OnDisable.
			if (Global.it.keyFire1.Down(0) || Global.it.keyFire2.Down(0)) {
				gameObject.SetActive(false);
			}
			break;
		}
	}
}
