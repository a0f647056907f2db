/*
 * Holds public methods that UI buttons can call to quit the application, disconnect the Photon
 * room, or open a URL.
 */
using UnityEngine;

public class ButtonLinks : MonoBehaviour
{
    public void Quit()
    {
        Application.Quit();
    }

    public void Disconnect()
    {
        PhotonRoom.Instance.Disconnect();
    }

    public void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }
}
