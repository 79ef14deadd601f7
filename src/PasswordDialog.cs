/*
 * Modal dialog for entering a numeric code one digit at a time. Before enabling it, the caller
 * sets `length`, `value` and `listener`. `OnEnable` claims the "password" input context, and
 * `Update` acts only while that context is current. A correct code sends `OnPasswordOk` to
 * `listener` and closes the dialog. A wrong one shows an error message for a second and then
 * closes without notifying.
 */
using UnityEngine;

public class PasswordDialog : MonoBehaviour
{
    public GUISkin skin;
    internal int length;
    internal int value;
    internal GameObject listener;

    int cursor;
    int[] digits;
    bool error;

    void OnEnable()
    {
        InputStack.Push("password");
        // Digits start at zero and the cursor at the first slot on every opening.
        digits = new int[length];
        error = false;
        cursor = 0;
    }

    void OnDisable()
    {
        InputStack.Pop();
    }

    void OnGUI()
    {
        GUI.skin = skin;
        // The lower depth draws this GUI above GUI with higher depth.
        GUI.depth = -2;

        // On 800x600 the padding is 200 by 210, leaving a 400x180 central area: a 100-pixel title
        // box and a body taking the rest.
        Rect center = new Rect(0, 0, Screen.width, Screen.height).Pad(-0.25f, -0.35f);
        Rect[] groups = center.VSplit(100, -1);

        GUI.Box(groups[0], Global.it.strings["title"]["password"].str);
        GUI.Box(groups[1], string.Empty);

        // Changes the shared skin's label style, so other labels using this skin are centred too.
        skin.label.alignment = TextAnchor.MiddleCenter;
        if (error)
        {
            GUI.contentColor = Color.red;
            GUI.Label(groups[1], Global.it.strings["msg"]["password"].str);
        }
        else
        {
            Rect[] slots = Layout.Pad(groups[1], -0.1f, 0).HSplitEq(digits.Length);
            for (int i = 0; i < digits.Length; ++i)
            {
                GUI.contentColor = (i == cursor) ? Color.green : Color.white;
                GUI.Label(slots[i], digits[i].ToString());
            }
        }
    }

    void Update()
    {
        if (!InputStack.Check("password")) return;

        if (Global.it.keyRight.Down(0)) ++cursor;
        if (Global.it.keyLeft.Down(0)) --cursor;
        // The cursor is passed through `Utilities.Repeat` against the slot count before it indexes
        // `digits`.
        cursor = Utilities.Repeat(cursor, digits.Length);

        if (Global.it.keyUp.Down(0)) digits[cursor]++;
        if (Global.it.keyDown.Down(0)) digits[cursor]--;
        digits[cursor] = Utilities.Repeat(digits[cursor], 10);

        if (Global.it.keyFire1.Down(0) || Global.it.keyFire2.Down(0))
        {
            int input = 0;
            for (int i = 0; i < digits.Length; ++i)
            {
                // Reads the digits left to right as a decimal number: {0,4,2} becomes 42.
                input = input * 10 + digits[i];
            }
            error = (input != value);
            if (error)
            {
                Invoke("Cancel", 1.0f);
            }
            else
            {
                listener.SendMessage("OnPasswordOk");
                gameObject.SetActive(false);
            }
        }
    }

    void Cancel()
    {
        gameObject.SetActive(false);
    }
}
