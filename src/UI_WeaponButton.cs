/*
 * A button for one moddable weapon: SetUp stores the manager, item and index and shows the item's
 * icon, and a click asks the manager to switch to that index.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_WeaponButton : MonoBehaviour
{
    [SerializeField] private Image graphic;
    private ItemInfo itemInfo;
    private UI_WeaponModManager modManager;
    private int weaponIndex;

    public void SetUp(UI_WeaponModManager _modManager, ItemInfo _itemInfo, int _weaponIndex)
    {
        itemInfo = _itemInfo;
        modManager = _modManager;
        weaponIndex = _weaponIndex;

        graphic.sprite = itemInfo.icon;
    }

    public void OnClick()
    {
        modManager.SetCurrentWeapon(weaponIndex);
    }
}
