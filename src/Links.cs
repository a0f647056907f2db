/*
 * Holds scene references to the in-game HUD and death screen so other code can reach them through
 * the static Instance, which is set on Awake. localPhotonPlayer is hidden from the Inspector and
 * is assigned at runtime.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Links : MonoBehaviour
{
	public static Links Instance;

	public TMP_Text ammoText, timerText, winText, totalAmmoText, killText;

	public GameObject gameScreen, deathScreen;

	public TMP_Text respawnTimeText, deathTitleText, blueTeamText, redTeamText;

	public Transform itemIconContainer, killFeedContainer;

	public GameObject itemIconPrefab, killFeedItemPrefab;

	public SuccessfulHitImageAnimation successfulHit;
	
	public NotificationAnimation killTextNotificationAnimation;

	public Transform deathInfoContainer;

	[HideInInspector] public PhotonPlayer localPhotonPlayer;
	
	void Awake()
    {
    	Instance = this;
    }
}
