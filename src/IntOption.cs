using UnityEngine;

/// <summary>
/// An operator option kept in PlayerPrefs. backValue is the applied value; frontValue is the value
/// being edited in the setup menu, until Apply stores it or Revert drops it.
/// </summary>
public class IntOption
{
    private string prefName;
    private int min;
    private int max;

    public int backValue;
    public int frontValue;

    public IntOption(string prefName, int min, int max, int dflt)
    {
        this.prefName = prefName;
        this.min = min;
        this.max = max;
        backValue = Mathf.Clamp(PlayerPrefs.GetInt(prefName, dflt), min, max);
        frontValue = backValue;
    }

    public bool dirty
    {
        get { return frontValue != backValue; }
    }

    public void Apply()
    {
        backValue = frontValue;
        PlayerPrefs.SetInt(prefName, backValue);
    }

    public void Revert()
    {
        frontValue = backValue;
    }

    /// <summary>
    /// Both shifts wrap within [min, max], so a two-value option toggles with ShiftUp alone.
    /// </summary>
    public void ShiftUp()
    {
        frontValue = frontValue >= max ? min : frontValue + 1;
    }

    public void ShiftDown()
    {
        frontValue = frontValue <= min ? max : frontValue - 1;
    }
}
