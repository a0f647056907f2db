/*
 * Keeps a persistent mapping from action names to KeyCodes and answers key queries by name. Awake
 * keeps the first instance across scene loads and destroys later duplicates. It then loads
 * bindings from keybinds.dat in the persistent data path, falling back to defaults when the file
 * is missing or has no valid line. SetupDefaults and AssignKey each rewrite the whole file as
 * name=integer-code lines, which Load parses back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class InputManager : MonoBehaviour
{
    public static InputManager Instance;

    public Dictionary<string, KeyCode> buttonKeys = new Dictionary<string, KeyCode>();

    private void Awake()
    {
        if (Instance)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);

            Load();
        }
    }

    public void SetupDefaults()
    {
        buttonKeys["jump"] = KeyCode.Space;
        buttonKeys["interact"] = KeyCode.E;

        buttonKeys["upgradeUp"] = KeyCode.W;
        buttonKeys["upgradeDown"] = KeyCode.S;
        buttonKeys["buyUpgrade"] = KeyCode.Space;

        buttonKeys["shoot"] = KeyCode.Mouse0;
        buttonKeys["aim"] = KeyCode.Mouse1;
        buttonKeys["reload"] = KeyCode.R;
        buttonKeys["flashlight"] = KeyCode.F;
        buttonKeys["sprint"] = KeyCode.LeftShift;

        buttonKeys["scoreboard"] = KeyCode.Tab;

        buttonKeys["altEscapeMenu"] = KeyCode.Alpha0;

        buttonKeys["item1"] = KeyCode.Alpha1;
        buttonKeys["item2"] = KeyCode.Alpha2;
        buttonKeys["item3"] = KeyCode.Alpha3;

        Save();
    }

    /// <summary>
    /// All three query methods work the same way: an unknown name logs an error and returns false,
    /// so a mistyped name acts like a key that is never pressed instead of throwing.
    /// </summary>
    public bool GetButtonDown(string buttonName)
    {
        if (!buttonKeys.ContainsKey(buttonName))
        {
            Debug.LogError("No Button Named " + buttonName);

            return false;
        }

        return (Input.GetKeyDown(buttonKeys[buttonName]));
    }

    public bool GetButtonUp(string buttonName)
    {
        if (!buttonKeys.ContainsKey(buttonName))
        {
            Debug.LogError("No Button Named " + buttonName);

            return false;
        }

        return (Input.GetKeyUp(buttonKeys[buttonName]));
    }

    public bool GetButton(string buttonName)
    {
        if (!buttonKeys.ContainsKey(buttonName))
        {
            Debug.LogError("No Button Named " + buttonName);

            return false;
        }

        return (Input.GetKey(buttonKeys[buttonName]));
    }

    /// <summary>
    /// Adds a new name or replaces an existing one, then saves at once. Two actions may share a
    /// key, as the defaults already do with Space for jump and buyUpgrade.
    /// </summary>
    public void AssignKey(string keyName, KeyCode kc)
    {
        buttonKeys[keyName] = kc;

        Save();
    }

    /// <summary>
    /// Writes each binding as the enum's integer value, for example jump=32 for Space.
    /// </summary>
    private void Save()
    {
        SaveGlob data = new SaveGlob(buttonKeys);

        List<string> lines = new List<string>();

        foreach (KeyValuePair<string, KeyCode> pair in data.buttonKeys)
        {
            lines.Add(pair.Key + "=" + (int)pair.Value);
        }

        File.WriteAllLines(Application.persistentDataPath + "/keybinds.dat", lines.ToArray());
    }

    private void Load()
    {
        if (File.Exists(Application.persistentDataPath + "/keybinds.dat"))
        {
            string[] lines = File.ReadAllLines(Application.persistentDataPath + "/keybinds.dat");

            Dictionary<string, KeyCode> loadedKeys = new Dictionary<string, KeyCode>();

            foreach (string line in lines)
            {
                // The last '=' is the split point. A result of 0 or less means there is no '=' or
                // the name is empty, and that line is skipped.
                int separator = line.LastIndexOf('=');

                if (separator <= 0)
                {
                    continue;
                }

                int code;

                // Lines whose value is not an integer or not a defined KeyCode are dropped
                // silently. If a name appears twice, the later line wins.
                if (int.TryParse(line.Substring(separator + 1), out code) && Enum.IsDefined(typeof(KeyCode), code))
                {
                    loadedKeys[line.Substring(0, separator)] = (KeyCode)code;
                }
            }

            // If no line was usable, the defaults replace everything and the file is rewritten.
            if (loadedKeys.Count == 0)
            {
                SetupDefaults();

                return;
            }

            SaveGlob data = new SaveGlob(loadedKeys);

            // The loaded set replaces the dictionary completely, so names missing from the file
            // stay missing. The one exception is altEscapeMenu, which is added below but only
            // written to disk on the next Save.
            buttonKeys = data.buttonKeys;

            // Don't nuke their keybinds in if they already have a file, just add missing keys

            if (!buttonKeys.ContainsKey("altEscapeMenu"))
            {
                buttonKeys.Add("altEscapeMenu", KeyCode.Alpha0);
            }
        }
        else
        {
            SetupDefaults();
        }
    }
}

/// <summary>
/// Holds a reference to the dictionary it is given, not a copy.
/// </summary>
[System.Serializable]
public class SaveGlob
{
    public Dictionary<string, KeyCode> buttonKeys = new Dictionary<string, KeyCode>();

    public SaveGlob(Dictionary<string, KeyCode> _buttonKeys)
    {
        buttonKeys = _buttonKeys;
    }
}
