/*
 * On-screen console that lists Unity error and exception logs, with their stack traces, as
 * timestamped lines. It only does this while the "developerMode" setting is on. It is a single
 * persistent object. It hooks Application.logMessageReceived while enabled, and each printed line
 * removes itself after 30 seconds.
 */
using UnityEngine;
using TMPro;

public class DebugConsole : MonoBehaviour
{
    [SerializeField] GameObject outputPrefab = default;
    [SerializeField] Transform outputCoutainer = default;

    public static DebugConsole Instance;

    /// <summary>
    /// Colors are indexed by the integer value of DebugType, so the enum's values must stay within
    /// these four entries.
    /// </summary>
    Color[] typeColors = { Color.green, Color.blue, Color.red, Color.yellow };

    bool[] typeActivated;

    void Awake()
    {
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            typeActivated = new bool[System.Enum.GetNames(typeof(DebugType)).Length];
        }
    }

    void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    void HandleLog(string logString, string stackTrace, LogType type) 
    {
        // Logs that arrive before SettingsManager exists are dropped, since the developer-mode
        // flag cannot be read yet.
        if (SettingsManager.Instance == null)
        {
             return;
        }

        if (!(bool)SettingsManager.Instance.properties["developerMode"])
        {
            return;
        }

        // Warnings and normal logs are ignored; only errors and exceptions are printed, always as
        // DebugType.Error.
        if(type == LogType.Error || type == LogType.Exception)
        {
            Print(logString + "\n<size=20>" + stackTrace + "</size>", DebugType.Error);
        }
    }

    public void Print(string outputText, DebugType type)
    {
        TMP_Text output = Instantiate(outputPrefab, outputCoutainer).GetComponent<TMP_Text>();
        output.text = string.Format("[{0}:{1}] {2}", System.DateTime.Now.Hour, System.DateTime.Now.Minute.ToString("00"), outputText);
        output.color = typeColors[(int)type];
        Destroy(output.gameObject, 30f);
    }
}
