/*
 * Drives an operator setup menu. Update moves a wrapping cursor with up and down and changes the
 * selected setting with left and right, while OnGUI redraws every row's label and value from the
 * shared Global settings each frame. Input is read only while "setup" is active on the input
 * stack, which OnEnable pushes and OnDisable pops. Actions that need confirmation hand a listener
 * and callback name to a dialog, which answers through the handlers at the end.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Process = System.Diagnostics.Process;

public class SetupUI : MonoBehaviour
{
    public GUISkin skin;
    public AuditUI auditUi;
    public PasswordDialog passwordDlg;
    public ConfirmDialog confirmDlg;

    /// <summary>
    /// Index into items; Utilities.Repeat keeps it in range so it wraps at both ends.
    /// </summary>
    private int cursor = 0;
    /// <summary>
    /// These keys drive the localized labels and both switch statements, so renaming one means
    /// renaming every use.
    /// </summary>
    private string[] items = new string[]
    {
        "coinsPerPlay",
        "livesPerPlay",
        "rewardMode",
        "rewardValue",
        "trialMode",
        "audit",
        "dataReset",
        "onlineUpdate",
        "exit"
    };

    void OnEnable()
    {
        InputStack.Push("setup");
        cursor = 0;
    }

    void OnDisable()
    {
        // Gives input back, lets Global act on the finished options, then writes PlayerPrefs out
        // immediately.
        InputStack.Pop();

        Global.it.OnOptionsFinish();
        PlayerPrefs.Save();
    }

    static private Dictionary<string, int> ci;
    static private Dictionary<string, int> cj;

    /// <summary>
    /// Shows the reward amount that Global maps the stored index to, not the index itself.
    /// </summary>
    static string FormatRewardValue(int index)
    {
        return Global.RewardValueByIndex(index).ToString();
    }

    void OnGUI()
    {
        GUI.skin = skin;
        GUI.depth = 0;

        Rect rect = Layout.Pad(new Rect(0, 0, Screen.width, Screen.height), -0.2f, -0.1f);
        Rect[] rects = Layout.VSplit(rect, 80, -1);
        GUI.Box(rects[0], Global.it.strings["title"]["setup"].str);
        GUI.Box(rects[1], string.Empty);
        Rect[] itemRects = Layout.VSplitEq(Layout.Pad(rects[1], 40, 40), items.Length, 45);
        for (int i = 0; i < items.Length; ++i)
        {
            GUI.contentColor = (i == cursor ? Color.green : Color.white);
            Rect[] itemRect = Layout.HSplit(itemRects[i], -1, -1);

            skin.label.alignment = TextAnchor.MiddleLeft;
            string itemName = items[i];
            // The value row changes its caption with the reward mode: mode 0 labels it as a ticket
            // value, any other mode as a capsule value.
            if (itemName == "rewardValue") { itemName = Global.it.rewardMode.frontValue == 0 ? "ticketValue" : "capsuleValue"; }
            GUI.Label(itemRect[0], Global.it.strings["item"][itemName].str);

            string val = string.Empty;
            // Rows with no case here (audit, dataReset, onlineUpdate, exit) are actions and show
            // an empty value.
            switch (items[i])
            {
                case "coinsPerPlay":
                    val = Global.it.coinsPerPlay.frontValue.ToString();
                    break;
                case "livesPerPlay":
                    val = Global.it.livesPerPlay.frontValue.ToString();
                    break;
                case "rewardMode":
                    val = Global.it.strings["enum"]["rewardMode"][Global.it.rewardMode.frontValue].str;
                    break;
                case "rewardValue":
                    if (Global.it.rewardMode.frontValue == 0)
                    {
                        val = FormatRewardValue(Global.it.ticketValue.frontValue);
                    }
                    else
                    {
                        val = FormatRewardValue(Global.it.capsuleValue.frontValue);
                    }
                    break;
                case "trialMode":
                    val = Global.it.strings["enum"]["trialMode"][Global.it.trialMode.frontValue].str;
                    break;
            }

            skin.label.alignment = TextAnchor.MiddleRight;
            GUI.Label(itemRect[1], val);
        }
    }

    void Update()
    {
        // Reacts only while InputStack.Check accepts "setup", the context pushed in OnEnable.
        if (!InputStack.Check("setup")) return;

        if(Global.it.keyDown.Down(0)) { cursor++; }
        if (Global.it.keyUp.Down(0)) { cursor--; }
        // With 9 items, moving up from 0 gives -1, which wraps to 8; moving down from 8 gives 9,
        // which wraps to 0.
        cursor = Utilities.Repeat(cursor, items.Length);

        switch (items[cursor])
        {
            case "coinsPerPlay":
                if (Global.it.keyLeft.Down(0)) { Global.it.coinsPerPlay.ShiftDown(); }
                if (Global.it.keyRight.Down(0)) { Global.it.coinsPerPlay.ShiftUp(); }
                break;
            case "livesPerPlay":
                if (Global.it.keyLeft.Down(0)) { Global.it.livesPerPlay.ShiftDown(); }
                if (Global.it.keyRight.Down(0)) { Global.it.livesPerPlay.ShiftUp(); }
                break;
            case "rewardMode":
                // Either arrow steps this setting the same way with ShiftUp.
                if (Global.it.keyLeft.Down(0) || Global.it.keyRight.Down(0)) { Global.it.rewardMode.ShiftUp(); }
                break;
            case "rewardValue":
                // Edits whichever of the two value settings the current reward mode shows,
                // matching the row drawn in OnGUI.
                if (Global.it.rewardMode.frontValue == 0)
                {
                    if (Global.it.keyLeft.Down(0)) { Global.it.ticketValue.ShiftDown(); }
                    if (Global.it.keyRight.Down(0)) { Global.it.ticketValue.ShiftUp(); }
                }
                else
                {
                    if (Global.it.keyLeft.Down(0)) { Global.it.capsuleValue.ShiftDown(); }
                    if (Global.it.keyRight.Down(0)) { Global.it.capsuleValue.ShiftUp(); }
                }
                break;
            case "trialMode":
                if (Global.it.keyLeft.Down(0) || Global.it.keyRight.Down(0)) { Global.it.trialMode.ShiftUp(); }
                break;
            case "audit":
                if (Global.it.keyFire1.Down(0) || Global.it.keyFire2.Down(0)) { auditUi.gameObject.SetActive(true); }
                break;
            case "dataReset":
                if (Global.it.keyFire1.Down(0) || Global.it.keyFire2.Down(0))
                {
                    confirmDlg.listener = gameObject;
                    confirmDlg.callback = "OnDataReset";
                    confirmDlg.message = Global.it.strings["msg"]["reset"].str;
                    confirmDlg.gameObject.SetActive(true);
                }
                break;
            case "onlineUpdate":
                if (Global.it.keyFire1.Down(0) || Global.it.keyFire2.Down(0))
                {
                    passwordDlg.listener = gameObject;
                    // Prefills the stored password, or a fixed default when none has been saved,
                    // and sets an eight-digit length.
                    passwordDlg.value = PlayerPrefs.GetInt("Password", 20130110);
                    passwordDlg.length = 8;
                    passwordDlg.enabled = true;
                    passwordDlg.gameObject.SetActive(true);
                }
                break;
            case "exit":
                if (Global.it.keyFire1.Down(0) || Global.it.keyFire2.Down(0))
                {
                    // Leaving after changing coin, life or reward settings asks for a data reset
                    // first; trialMode is not checked here.
                    if (Global.it.coinsPerPlay.dirty ||
                        Global.it.livesPerPlay.dirty ||
                        Global.it.rewardMode.dirty ||
                        Global.it.ticketValue.dirty ||
                        Global.it.capsuleValue.dirty)
                    {
                        confirmDlg.listener = gameObject;
                        confirmDlg.callback = "OnExitDataReset";
                        confirmDlg.message = Global.it.strings["msg"]["exitReset"].str;
                        confirmDlg.gameObject.SetActive(true);
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Launches the updater program at its fixed path, then quits the game.
    /// </summary>
    void OnPasswordOk()
    {
        Process.Start("C:\\Game\\OnlineUpdate.exe");
        Application.Quit();
    }

    void OnDataReset(bool yes)
    {
        if (yes)
        {
            // Adds the current coin count to the historical total before zeroing it; for example
            // 120 historical and 30 current become 150 and 0.
            PlayerPrefs.SetInt("HistoricalInsertedCoins", PlayerPrefs.GetInt("HistoricalInsertedCoins",0) + PlayerPrefs.GetInt("InsertedCoins", 0));
            PlayerPrefs.SetInt("InsertedCoins", 0);
            PlayerPrefs.SetInt("EjectedRewards", 0);
            PlayerPrefs.SetInt("Lives", 0);
            PlayerPrefs.SetInt("PendingCoins", 0);
            Global.it.OnDataReset();
        }
    }

    /// <summary>
    /// Answer to the exit prompt: yes resets the counters and closes the menu, while no calls
    /// Revert on the five checked settings and keeps the menu open.
    /// </summary>
    void OnExitDataReset(bool yes)
    {
        if (yes)
        {
            OnDataReset(yes);
            gameObject.SetActive(false);
        }
        else
        {
            Global.it.coinsPerPlay.Revert();
            Global.it.livesPerPlay.Revert();
            Global.it.rewardMode.Revert();
            Global.it.ticketValue.Revert();
            Global.it.capsuleValue.Revert();
        }
    }
}
