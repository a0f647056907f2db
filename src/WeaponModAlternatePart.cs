/*
 * Shows or hides one alternate weapon part. It also points to the asset that describes the part.
 */
using UnityEngine;

public class WeaponModAlternatePart : MonoBehaviour
{
    public WeaponPartObject part;

    public void Select()
    {
        gameObject.SetActive(true);
    }

    public void Deselect()
    {
        gameObject.SetActive(false);
    }
}
