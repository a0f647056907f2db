/*
 * Tells the assigned GameCabinet that the player died on any collision with an object tagged
 * "Ground".
 */
using UnityEngine;

public class MinigamePlayer : MonoBehaviour
{
	[SerializeField] private GameCabinet gameCabinet;
	
    public void OnCollisionEnter2D(Collision2D collision)
    {
	    if (collision.collider.CompareTag("Ground"))
	    {
		    gameCabinet.OnDie();
	    }
    }
}
