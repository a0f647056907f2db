/*
 * A serializable record tying a property name to one UI control. Both methods check the slider,
 * then the toggle, then the dropdown, and use the first one assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public struct Setting
{
    public string propertyName;
    public Slider slider;
    public Toggle toggle;
    public TMP_Dropdown dropdown;

    public object GetSettingValue()
    {
        // With no control assigned, the value is the boxed int 0 and the type is Unknown.
        if (slider)
            return slider.value;
        else if (toggle)
            return toggle.isOn;
        else if (dropdown)
            return dropdown.value;
        else
            return 0;
    }

    public object GetSettingType()
    {
        if (slider)
            return SettingType.Slider;
        else if (toggle)
            return SettingType.Toggle;
        else if (dropdown)
            return SettingType.Dropdown;
        else
            return SettingType.Unknown;
    }
}
