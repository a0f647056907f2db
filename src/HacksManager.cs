/*
 * Keeps two parallel lists: hackable objects and a UI marker for each. Entries are added and
 * removed together, so index i means the same entry in both lists. Each frame Update moves every
 * marker to its object's screen position and colours it green. It then colours red the marker of
 * the object nearest the local avatar, when there is an avatar and at least one hackable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HacksManager : MonoBehaviour
{
    public static HacksManager Instance;

    [SerializeField] private GameObject hackUIDisplayPrefab;

    [SerializeField] private Transform hackUIDisplayContainer;

    private List<GameObject> hackableObjects = new List<GameObject>();

    private List<Image> uiDisplayObjects = new List<Image>();

    private Camera cam;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        cam = Camera.main;
    }

    private void Update()
    {
        // Camera.main is read again when the cached camera is gone or inactive.
        if (cam == null || !cam.gameObject.activeInHierarchy)
            cam = Camera.main;

        PhotonPlayer localPhotonPlayer = Links.Instance.localPhotonPlayer;

        // Finds the closest hackable from the player
        float currentBestDist = Mathf.Infinity;
        int currentBestIndex = -1;

        for (int i = 0; i < hackableObjects.Count; i++)
        {
            // Set screen pos for the uidisplay
            Vector3 pos = cam.WorldToScreenPoint(hackableObjects[i].transform.position);
            uiDisplayObjects[i].color = Color.green;
            // Keeps the marker's own z so only its screen x and y change.
            pos.z = uiDisplayObjects[i].transform.position.z;
            uiDisplayObjects[i].transform.position = pos;

            if (localPhotonPlayer != null && localPhotonPlayer.avatar != null)
            {
                float dist = Vector3.Distance(localPhotonPlayer.avatar.transform.position, hackableObjects[i].transform.position);

                if (dist < currentBestDist)
                {
                    currentBestDist = dist;
                    currentBestIndex = i;
                }
            }
        }

        // With no avatar or no hackables, every marker stays green.
        if (currentBestIndex == -1)
        {
            return;
        }

        uiDisplayObjects[currentBestIndex].color = Color.red;
    }

    /// <summary>
    /// Adds the hackable and a display for it; returns its index.
    /// </summary>
    public int RegisterHackable(GameObject hackable)
    {
        hackableObjects.Add(hackable);
        uiDisplayObjects.Add(Instantiate(hackUIDisplayPrefab, hackUIDisplayContainer).GetComponent<Image>());
        // The returned index only holds until an earlier entry is deregistered, since RemoveAt
        // shifts later entries down.
        return hackableObjects.Count - 1;
    }

    public void DeregisterHackable(GameObject hackable)
    {
        // Looks the object up by reference rather than by a stored index, so removal still works
        // after earlier entries have shifted.
        int i = hackableObjects.IndexOf(hackable);
        Destroy(uiDisplayObjects[i].gameObject);
        hackableObjects.RemoveAt(i);
        uiDisplayObjects.RemoveAt(i);
    }
}
