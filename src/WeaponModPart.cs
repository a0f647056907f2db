/*
 * Saves which alternate part is chosen under saveString in PlayerPrefs and shows only that part.
 * Start restores the saved choice.
 */
using UnityEngine;

public class WeaponModPart : MonoBehaviour
{
    public string saveString;
    public WeaponModAlternatePart[] alternateParts;

    private void Start()
    {
        // GetInt returns 0 for a key that was never saved, so the first part shows by default.
        EnableIndex(PlayerPrefs.GetInt(saveString));
    }

    public void EnableIndex(int index)
    {
        PlayerPrefs.SetInt(saveString, index);

        for (int i = 0; i < alternateParts.Length; i++)
        {
            // An index outside the array hides every part.
            alternateParts[i].gameObject.SetActive(i == index);
        }
    }
}
