/*
 * Moves a pipe rightward at speed units per second after giving it a random vertical offset in
 * [-1, 1]. When it passes x = 5, it reports to its GameCabinet and destroys itself, so SetUp must
 * be called before then. Stop freezes it.
 */
using UnityEngine;

public class MinigamePipe : MonoBehaviour
{
	[SerializeField] private float speed = 1;
	private GameCabinet gameCabinet;
	bool playing = true;

    private void Start()
    {
	    transform.position += Vector3.up * Random.Range(-1, 1f);
    }

    void Update()
    {
	    if (!playing) return;
	    
        transform.Translate(Vector3.right * Time.deltaTime * speed);

        if (transform.position.x > 5)
        {
	        gameCabinet.DestroyPipe(this);
	        Destroy(gameObject);
        }
    }

    public void Stop()
    {
	    playing = false;
    }

    public void SetUp(GameCabinet _gameCabinet)
    {
	    gameCabinet = _gameCabinet;
    }
}
