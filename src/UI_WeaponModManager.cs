/*
 * Runs the weapon mod screen. Start makes one UI_WeaponButton per moddable weapon and opens weapon
 * 0; SetCurrentWeapon selects the chosen weapon, deselects the others, and WeaponRefresh replaces
 * the markers with one per mod part. At most one marker is selected at a time: RequestSelect moves
 * the selection, points weaponModCam at the part and plays the menu sound. NextIndicator and
 * PreviousIndicator cycle with wraparound, from the marker buttons or from arrow and A/D keys in
 * Update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_WeaponModManager : MonoBehaviour
{
    [SerializeField] private Transform indicatorContainer;
    [SerializeField] private GameObject indicatorPrefab;
    [SerializeField] private UI_ModdableWeapon[] moddableWeapons;
    [SerializeField] private Camera modCam;
    [SerializeField] private WeaponModCamera weaponModCam;

    [Header("UI")]
    [SerializeField] private Transform weaponButtonContainer;
    [SerializeField] private Transform weaponButtonPrefab;

    private List<UI_WeaponModIndicator> modIndicators = new List<UI_WeaponModIndicator>();
    /// <summary>
    /// Null means nothing is selected, and Update then ignores the arrow keys.
    /// </summary>
    private UI_WeaponModIndicator selectedIndicator;

    private int weaponIndex = 0;

    private void Start()
    {
        for (int i = 0; i < moddableWeapons.Length; i++)
        {
            Transform weaponButton = Instantiate(weaponButtonPrefab, weaponButtonContainer);
            weaponButton.GetComponent<UI_WeaponButton>().SetUp(this, moddableWeapons[i].item, i);
        }
        SetCurrentWeapon(0);
    }

    private void WeaponRefresh()
    {
        // Old markers shrink and destroy themselves, while the list is cleared at once so new
        // markers never mix with dying ones.
        for (int i = 0; i < modIndicators.Count; i++)
        {
            modIndicators[i].OnDie();
        }
        modIndicators.Clear();

        for (int i = 0; i < moddableWeapons[weaponIndex].modParts.Length; i++)
        {
            UI_WeaponModIndicator indicator = Instantiate(indicatorPrefab, indicatorContainer).GetComponent<UI_WeaponModIndicator>();
            modIndicators.Add(indicator);
            
            indicator.SetUp(this, moddableWeapons[weaponIndex].modParts[i], modCam);  
        }

        // After a weapon change the camera target is reset to the origin and nothing is selected.
        weaponModCam.SetTarget(Vector3.zero);
        selectedIndicator = null;
    }

    private void Update() 
    {
        if (selectedIndicator != null)
        {
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
            {
                NextIndicator();
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
            {
                PreviousIndicator();
            }
        }
    }

    public void NextIndicator()
    {
        // Finds the selected marker by scanning; with three markers, the one at index 2 wraps to
        // 0. If none is selected, nothing happens.
        for (int i = 0; i < modIndicators.Count; i++)
        {
            if (modIndicators[i] == selectedIndicator)
            {
                int index = i + 1;
                if (index >= modIndicators.Count)
                    index = 0;

                RequestSelect(modIndicators[index]);
                break;
            }
        }
    }

    public void PreviousIndicator()
    {
        for (int i = 0; i < modIndicators.Count; i++)
        {
            if (modIndicators[i] == selectedIndicator)
            {
                // Index 0 wraps to the last marker.
                int index = i - 1;
                if (index <= -1)
                    index = modIndicators.Count - 1;

                RequestSelect(modIndicators[index]);
                break;
            }
        }
    }

    public void SetCurrentWeapon(int _weaponIndex)
    {
        weaponIndex = _weaponIndex;

        for (int i = 0; i < moddableWeapons.Length; i++)
        {
            if (i == weaponIndex)
            {
                moddableWeapons[i].Select();
                continue;
            }

            // Only weapons flagged selected are deselected; the chosen one gets Select even if it
            // is already selected.
            if (moddableWeapons[i].selected)
                moddableWeapons[i].Deselect();
        }

        WeaponRefresh();
    }

    public void RequestSelect(UI_WeaponModIndicator modIndicator)
    {
        // Choosing the current marker again returns before the sound or camera move.
        if (modIndicator == selectedIndicator) return;

        // The previous marker closes first, so only one option list is open.
        selectedIndicator?.Deselect();
        
        selectedIndicator = modIndicator;
        weaponModCam.SetTarget(modIndicator.uiModPart.transform.position);
        UIAudioManager.Instance.Play("menu");

        modIndicator.Select();
    }

    /// <summary>
    /// Clears the selection without moving the camera.
    /// </summary>
    public void Deselect()
    {
        selectedIndicator?.Deselect();
        selectedIndicator = null;
    }
}
