/*
 * Restores the player's saved options from PlayerPrefs and applies them to quality, fullscreen
 * mode and the audio mixer. It fills the resolution, quality and fullscreen dropdowns and then
 * adds listeners that apply and save each later change. Each generic Setting is mirrored into the
 * properties dictionary, which other scripts read by property name. In Start the widgets get their
 * values before SetupCallbacks runs, so filling them in does not fire the save handlers.
 */
using UnityEngine;
using UnityEngine.Audio;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class SettingsManager : MonoBehaviour
{
    public static SettingsManager Instance;

    [SerializeField] private TMP_Dropdown resolutionDropdown;
    [SerializeField] private TMP_Dropdown qualityDropdown;
    [SerializeField] private TMP_Dropdown fullScreenModeDropdown;
    [SerializeField] private Slider masterVolumeSlider;
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private GameObject keybindItemPrefab;
	[SerializeField] private Transform keybindsContainer;
	[SerializeField] private Setting[] settings;
	/// <summary>
	/// Keyed by propertyName. A value is a float, bool or int to match its widget type, and other
	/// code casts it back to that type.
	/// </summary>
	[field: HideInInspector] public Dictionary<string, object> properties { get; private set; }
	
	[SerializeField] private AudioMixer masterMixer;

	private GameObject[] keybindItems = new GameObject[0];

    private Resolution[] resolutions;

    void Awake()
    {
        Instance = this;
		properties = new Dictionary<string, object>();
    }

    void Start()
    {
		LoadSettings();
        SetupResolution();
        SetupQuality();
        SetupFullscreenMode();
        SetupVolume();
        SetupMusicVolume();
        SetupCallbacks();
        SetupKeybindList();
    }

	private void LoadSettings()
	{
		if (PlayerPrefs.HasKey("settings.quality"))
			QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("settings.quality"));
		if (PlayerPrefs.HasKey("settings.fullScreenMode"))
			Screen.fullScreenMode = (FullScreenMode)PlayerPrefs.GetInt("settings.fullScreenMode");
		if (PlayerPrefs.HasKey("settings.masterVolume"))
			masterMixer.SetFloat("masterVolume", PlayerPrefs.GetFloat("settings.masterVolume"));
		if (PlayerPrefs.HasKey("settings.musicVolume"))
		{
            masterMixer.SetFloat("musicVolume", PlayerPrefs.GetFloat("settings.musicVolume"));
        } else
        {
			// When no music volume is stored, -16 is saved as the default, so both the mixer and,
			// later, the music slider start at that value.
			PlayerPrefs.SetFloat("settings.musicVolume", -16f);
			masterMixer.SetFloat("musicVolume", PlayerPrefs.GetFloat("settings.musicVolume"));
        }

        // load each setting in settings
        foreach (Setting setting in settings)
		{

			// Keys take the form "settings.<propertyName>", for example "settings.fancyParticles".
			// Toggles are stored as ints through SetBoolSetting.
			if (PlayerPrefs.HasKey(string.Format("settings.{0}", setting.propertyName))) // setting is saved
			{
                switch (setting.GetSettingType())
                {
                    case SettingType.Slider:
                        properties[setting.propertyName] = PlayerPrefs.GetFloat(string.Format("settings.{0}", setting.propertyName));
                        setting.slider.value = (float)properties[setting.propertyName];
                        break;
                    case SettingType.Toggle:
                        properties[setting.propertyName] = LoadBoolSetting(string.Format("settings.{0}", setting.propertyName));
                        setting.toggle.isOn = (bool)properties[setting.propertyName];
                        break;
                    case SettingType.Dropdown:
                        properties[setting.propertyName] = PlayerPrefs.GetInt(string.Format("settings.{0}", setting.propertyName));
                        setting.dropdown.value = (int)properties[setting.propertyName];
                        break;
                }
            }
            else // setting is not saved so set it to default
            {
                // An unsaved setting takes the widget's current value as its default. That value
                // is written to PlayerPrefs only once the user changes it.
                switch (setting.GetSettingType())
                {
                    case SettingType.Slider:
                        properties[setting.propertyName] = setting.slider.value;
                        break;
                    case SettingType.Toggle:
                        properties[setting.propertyName] = setting.toggle.isOn;
                       break;
                    case SettingType.Dropdown:
                        properties[setting.propertyName] = setting.dropdown.value;
                        break;
                }
            }
        }
	}

    public void ResetKeybinds()
    {
        InputManager.Instance.SetupDefaults();
        SetupKeybindList();
    }

    // this needs to be done at the end of start because input manager needs to be loaded.
    private void SetupKeybindList()
    {
        // destroy list items if any
        for (int i = 0; i < keybindItems.Length; i++)
        {
            // Clears the rows from an earlier call, such as after ResetKeybinds, so the list is
            // not duplicated.
            Destroy(keybindItems[i]);
        }

        // initialize list
        keybindItems = new GameObject[InputManager.Instance.buttonKeys.Count];

        // generate all item fields
        int j = 0;
        foreach (string s in InputManager.Instance.buttonKeys.Keys)
        {
            keybindItems[j] = Instantiate(keybindItemPrefab, keybindsContainer);
            keybindItems[j].GetComponent<KeybindItem>().SetUp(s, InputManager.Instance.buttonKeys[s]);
            j++;
        }
    }

    private void SetupQuality()
    {
        List<string> qualityNames = QualitySettings.names.ToList();
        qualityDropdown.AddOptions(qualityNames);

        qualityDropdown.value = QualitySettings.GetQualityLevel();
        qualityDropdown.RefreshShownValue();
    }

    private void SetupFullscreenMode()
    {
        // Dropdown positions follow the enum's declaration order. The cast in
        // OnFullscreenModeValueChanged relies on each name's position equalling its FullScreenMode
        // value.
        List<string> fullscreenModeNames = System.Enum.GetNames(typeof(FullScreenMode)).ToList();
        fullScreenModeDropdown.AddOptions(fullscreenModeNames);

        fullScreenModeDropdown.value = (int)Screen.fullScreenMode;
        fullScreenModeDropdown.RefreshShownValue();
    }

    private void SetupResolution()
    {
        // Keeps only width and height, so Distinct merges modes that differ only in other fields
        // such as refresh rate. The list is then reversed from the order Screen.resolutions gives.
        resolutions = Screen.resolutions.Select(resolution => new Resolution { width = resolution.width, height = resolution.height }).Distinct().ToArray();
        Array.Reverse(resolutions);

        List<string> resolutionOptions = new List<string>();

        int index = 0;
        int selectedIndex = 0;

        foreach (Resolution resolution in resolutions)
        {
            resolutionOptions.Add(string.Format("{0}x{1}", resolution.width, resolution.height));

            // If the current screen size is not in the list, selectedIndex stays 0 and the first
            // entry is shown.
            if (resolution.width == Screen.width && resolution.height == Screen.height)
            {
                selectedIndex = index;
            }

            index++;
        }

        resolutionDropdown.AddOptions(resolutionOptions);
        resolutionDropdown.value = selectedIndex;
        resolutionDropdown.RefreshShownValue();
    }

    private void SetupVolume()
    {
		// Reads back the mixer value that LoadSettings set, so the slider shows the saved volume,
		// or the mixer's own value if none was saved.
		masterMixer.GetFloat("masterVolume", out float value);
        masterVolumeSlider.value = value;
    }

    private void SetupMusicVolume()
    {
		masterMixer.GetFloat("musicVolume", out float value);
        musicVolumeSlider.value = value;
    }

    private void SetupCallbacks()
    {
        resolutionDropdown.onValueChanged.AddListener(delegate { OnResolutionValueChanged(); });

        fullScreenModeDropdown.onValueChanged.AddListener(delegate { OnFullscreenModeValueChanged(); });

        qualityDropdown.onValueChanged.AddListener(delegate { OnQualityValueChanged(); });

        masterVolumeSlider.onValueChanged.AddListener(delegate { OnMasterVolumeChanged(); });

        musicVolumeSlider.onValueChanged.AddListener(delegate { OnMusicVolumeChanged(); });

        // all other settings
        foreach (Setting setting in settings)
        {
            switch (setting.GetSettingType())
            {
                case SettingType.Slider:
                    // In C# each foreach pass has its own loop variable, so each listener keeps
                    // the Setting from its own pass.
                    setting.slider.onValueChanged.AddListener(delegate { OnSettingChanged(setting); });
                    break;
                case SettingType.Toggle:
                    setting.toggle.onValueChanged.AddListener(delegate { OnSettingChanged(setting); });
                    break;
                case SettingType.Dropdown:
                    setting.dropdown.onValueChanged.AddListener(delegate { OnSettingChanged(setting); });
                    break;
            }
        }
    }

    private void OnResolutionValueChanged()
    {
        // The dropdown options were built from resolutions in the same order, so the dropdown
        // index picks the matching entry. The current fullscreen flag is kept.
        Screen.SetResolution(resolutions[resolutionDropdown.value].width, resolutions[resolutionDropdown.value].height, Screen.fullScreen);
    }

    private void OnFullscreenModeValueChanged()
    {
        Screen.fullScreenMode = (FullScreenMode)fullScreenModeDropdown.value;
        PlayerPrefs.SetInt("settings.fullScreenMode", fullScreenModeDropdown.value);
    }

    private void OnQualityValueChanged()
    {
        QualitySettings.SetQualityLevel(qualityDropdown.value);
        PlayerPrefs.SetInt("settings.quality", qualityDropdown.value);
    }

    private void OnMasterVolumeChanged()
    {
        masterMixer.SetFloat("masterVolume", masterVolumeSlider.value);
        PlayerPrefs.SetFloat("settings.masterVolume", masterVolumeSlider.value);
    }

    private void OnMusicVolumeChanged()
    {
        masterMixer.SetFloat("musicVolume", musicVolumeSlider.value);
        PlayerPrefs.SetFloat("settings.musicVolume", musicVolumeSlider.value);
    }

    private void OnSettingChanged(Setting setting)
    {
        // Writes the new value both to PlayerPrefs, for the next session, and to properties, for
        // readers in this session. The value keeps the same type that LoadSettings uses for that
        // kind of widget.
        switch (setting.GetSettingType())
        {
            case SettingType.Slider:
                PlayerPrefs.SetFloat(string.Format("settings.{0}", setting.propertyName), setting.slider.value);
                properties[setting.propertyName] = setting.slider.value;
                break;
            case SettingType.Toggle:
                SetBoolSetting(string.Format("settings.{0}", setting.propertyName), setting.toggle.isOn);
                properties[setting.propertyName] = setting.toggle.isOn;
                break;
            case SettingType.Dropdown:
                PlayerPrefs.SetInt(string.Format("settings.{0}", setting.propertyName), setting.dropdown.value);
                properties[setting.propertyName] = setting.dropdown.value;
                break;
        }
    }

    private bool LoadBoolSetting(string settingName)
    {
        // Only a stored 1 counts as true. A missing key reads as 0 and gives false.
        return PlayerPrefs.GetInt(settingName) == 1;
    }

    private void SetBoolSetting(string settingName, bool value)
    {
        PlayerPrefs.SetInt(settingName, value ? 1 : 0);
    }
}
