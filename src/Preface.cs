/*
 * Shows `warningZh` for four seconds, then `warningEn` for four seconds, then loads the scene
 * named `nextLevel`.
 */
using UnityEngine;
using System.Collections;

public class Preface : MonoBehaviour
{

    public SpriteRenderer warningZh;
    public SpriteRenderer warningEn;
    public string nextLevel;
    
    IEnumerator Start()
    {
        warningZh.gameObject.SetActive(true);
        yield return new WaitForSeconds(4);
        warningZh.gameObject.SetActive(false);
        warningEn.gameObject.SetActive(true);
        yield return new WaitForSeconds(4);
        warningEn.gameObject.SetActive(false);
        Application.LoadLevel(nextLevel);
    }
}
