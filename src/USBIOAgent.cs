/*
 * Hidden object that survives scene loads and calls USBIO.Tick in each LateUpdate; it stays
 * disabled until USBIO.Open enables it.
 */
using UnityEngine;

public class USBIOAgent : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave;
        enabled = false;
    }

    void LateUpdate()
    {
        USBIO.Tick();
    }
}
