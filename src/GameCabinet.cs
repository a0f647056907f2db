/*
 * An arcade cabinet that runs a jump-and-dodge minigame while the player interacts with it.
 * OnInteract takes player focus, aligns the player to a fixed transform and plays a startup sound.
 * While the player is interacting, the jump button starts a round and pushes the 2D player body
 * up. During a round a pipe spawns every three seconds and receives this cabinet through SetUp.
 * OnDie puts the player back at height 5, makes it kinematic, ends the round and stops every
 * tracked pipe.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameCabinet : MonoBehaviour, IInteractable
{
    [SerializeField] private TMP_Text scoreText;
    [SerializeField] private Transform playerAlignmentTransform;
    [SerializeField] private Rigidbody2D player;
    [SerializeField] private Transform pipeSpawn;
    [SerializeField] private GameObject pipePrefab;

    private AudioManager am;

    private List<MinigamePipe> pipes = new List<MinigamePipe>();

    private bool interacting;

    private float lastTimeSpawned;

    private bool playing;

    private void Awake()
    {
        am = GetComponent<AudioManager>();
    }
    
    private void Update()
    {
        if (interacting)
        {
            if (InputManager.Instance.GetButtonDown("jump"))
            {
                // The press that starts a round also applies its own jump impulse.
                if (!playing)
                {
                    StartPlaying();
                }
                
                player.AddForce(Vector3.up*0.5f, ForceMode2D.Impulse);
            }

            if (playing)
            {
                // A pipe spawns on the first playing frame if 3 s have passed since the last
                // spawn, even one from an earlier round.
                if (Time.time >= lastTimeSpawned + 3)
                {
                    pipes.Add(Instantiate(pipePrefab, pipeSpawn.position, pipePrefab.transform.rotation).GetComponent<MinigamePipe>());
                    pipes[pipes.Count-1].SetUp(this);

                    lastTimeSpawned = Time.time;
                }
            }
        }
    }

    private void StartPlaying()
    {
        playing = true;
        Vector3 pos = player.transform.localPosition;
        pos.y = 5;
        player.transform.localPosition = pos;

        // OnDie makes the body kinematic again, so it hangs at height 5 until the next first jump.
        player.isKinematic = false;
    }

    public string GetInteractMessage()
    {
        return interacting ? string.Format("Press [{0}] to stop interacting!", InputManager.Instance.buttonKeys["interact"]) : string.Format("Press [{0}] to interact!", InputManager.Instance.buttonKeys["interact"]);
    }

    public void DestroyPipe(MinigamePipe pipe)
    {
        // Keeps the list limited to live pipes so OnDie only stops those.
        pipes.Remove(pipe);
    }

    public void OnDie()
    {
        Vector3 pos = player.transform.localPosition;
        pos.y = 5;
        player.transform.localPosition = pos;

        player.isKinematic = true;

        playing = false;

        for (int i = 0; i < pipes.Count; i++)
        {
            pipes[i].Stop();
        }
    }

    public void OnInteract()
    {
        FocusManager.Instance.RequestPlayerFocus();
        FocusManager.Instance.RequestPlayerOrientation(playerAlignmentTransform.position, playerAlignmentTransform.rotation, 0f);
        am.PlayNetworked("startup");
        interacting = true;
    }

    public void OnStopInteract()
    {
        FocusManager.Instance.RelievePlayerFocus();
        interacting = false;
    }

    public bool IsInteracting()
    {
        return interacting;
    }
}
