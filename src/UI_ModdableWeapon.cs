using UnityEngine;

/// <summary>
/// A weapon model in the mod screen with the parts that can be modded. Only the selected weapon is
/// shown; a model that starts active should start with selected ticked so the manager hides it.
/// </summary>
public class UI_ModdableWeapon : MonoBehaviour
{
    public ItemInfo item;
    public UI_WeaponModPart[] modParts;
    public bool selected;

    public void Select()
    {
        selected = true;
        gameObject.SetActive(true);
    }

    public void Deselect()
    {
        selected = false;
        gameObject.SetActive(false);
    }
}
