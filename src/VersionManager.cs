/*
 * Shows the local version and checks a remote text file for another version. The file holds a
 * version and a download link separated by '|'. When its version string differs from the local
 * one, a notice appears, and the button opens the link.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VersionManager : MonoBehaviour
{
    [SerializeField] string version;
    [SerializeField] TMP_Text versionText;

    [SerializeField] TMP_Text newVersionText;
    [SerializeField] Button newVersionButton;

    string url = "https://updates.example/Redmatch2/Version/version.txt";

    void Start()
    {
        versionText.text = "Version: <b>" + version + "</b>";

        StartCoroutine(GetVersion());
    }

    IEnumerator GetVersion()
    {
        WWW www = new WWW(url);
        yield return www;

        // When the request fails, nothing is shown and the button gets no listener.
        if (www.error == null)
        {
            string[] elements = www.text.Split('|');

            // Any difference counts as a new version, whether the remote string is higher or
            // lower.
            if (elements[0] != version)
            {
                newVersionText.text = "New version available! <b>" + elements[0] + "</b>";
                newVersionText.gameObject.SetActive(true);

                newVersionButton.onClick.AddListener(() =>
                {
                    Application.OpenURL(elements[1]);
                });
            }
        }
    }
}
