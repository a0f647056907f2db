/*
 * A networked barrel that catches fire when damaged and explodes after a delay set in the room
 * settings. OnTakeDamage broadcasts RPC_Knockback and, for positive damage, RPC_Flame. On each
 * client RPC_Flame starts the particles, the sound and a pulsing scale. Once the delay has passed,
 * or the barrel has fallen to y -50, the master client sends a buffered RPC_Explode. That RPC
 * damages everything in the radius (the master sends the damage), lets the particles fade out on
 * their own and destroys the barrel.
 */
using UnityEngine;
using DG.Tweening;
using Photon.Pun;

public class ExplosiveBarrel : MonoBehaviour, IDamagable
{
    [SerializeField] private GameObject explosionPrefab;
    [SerializeField] private ParticleSystem smokeParticles;
    [SerializeField] private ParticleSystem fireParticles;
    [SerializeField] private AudioManager audioManager;
    [SerializeField] private Transform graphics;
    [SerializeField] private LayerMask damageLayer;
    [SerializeField] private Rigidbody rb;
    [SerializeField] private PhotonView PV;
 
    private float radius = 8f;

    private int myDamagerID = -1;

    private bool exploded;

    private bool rpcExploded;
    private bool flaming;

    private bool rpcFlaming;

    private float timeToExplode;

    public void OnTakeDamage(int amount, int damagerID, string deathSpriteName, Vector3 knockback)
    {
        // The local flags stop repeated damage on this client, and the rpc flags guard the RPC
        // handlers on every client.
        if (exploded || flaming)
            return;
        // The damager is kept so the later explosion credits the player who set the barrel alight.
        myDamagerID = damagerID;
        if (amount > 0)
        {
            flaming = true;

            PV.RPC("RPC_Flame", RpcTarget.All, damagerID);
        }

        PV.RPC("RPC_Knockback", RpcTarget.All, knockback);
    }

    [PunRPC]
    private void RPC_Knockback(Vector3 knockback)
    {
        rb.AddForce(knockback, ForceMode.Impulse);
    }

    [PunRPC]
    private void RPC_Explode(int damagerID)
    {
        // Only the first RPC_Explode a client receives does anything, so repeated or buffered
        // calls are ignored.
        if (rpcExploded)
            return;
        
        rpcExploded = true;

        Collider[] collisions = Physics.OverlapSphere(transform.position, radius, damageLayer);

        foreach (Collider col in collisions)
        {
            // Damage falls off linearly with distance, e.g. 200 at the centre, 100 at 4 units, 0
            // at the 8 unit radius. Every client runs this RPC; only the master sends the damage.
            int amountToDamage = (int) (200f*Mathf.Clamp01(1f-Vector3.Distance(transform.position, col.transform.position)/radius));
            
            if (PhotonNetwork.IsMasterClient)
                col.GetComponent<IDamagable>()?.OnTakeDamage(amountToDamage, damagerID, "explosion", (col.transform.position-transform.position).normalized*Mathf.Clamp01(1f-Vector3.Distance(transform.position, col.transform.position)/radius)*60f);
        }

        // Unparenting keeps the emitters alive after Destroy(gameObject), so their particles can
        // finish over the next two seconds.
        fireParticles.transform.SetParent(null);
        fireParticles.Stop();

        Destroy(fireParticles.gameObject, 2f);

        smokeParticles.transform.SetParent(null);
        smokeParticles.Stop();

        Destroy(smokeParticles.gameObject, 2f);

        Destroy(Instantiate(explosionPrefab, transform.position, Quaternion.identity), 5);
        Destroy(gameObject);
    }

    [PunRPC]
    private void RPC_Flame(int damagerID)
    {
        if (rpcFlaming || rpcExploded)
            return;
        
        // The flame particles only play with fancyParticles on; the sound and pulse play either
        // way.
        if ((bool) SettingsManager.Instance.properties["fancyParticles"])
        {
            smokeParticles.Play();
            fireParticles.Play();
        }

        audioManager.PlayFirst();

        // Each client stores the deadline, but only the master compares Time.time against it in
        // Update.
        timeToExplode = Time.time+RoomSettingsManager.Instance.GetFloatRoomSetting("rs.barrelDelay");

        myDamagerID = damagerID;

        rpcFlaming = true;

        // A loop count of -1 makes the yoyo pulse between the current scale and 1.2 repeat without
        // end.
        graphics.DOScale(1.2f, 0.5f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    private void Update()
    {
        if (rpcFlaming && PhotonNetwork.IsMasterClient && Time.time >= timeToExplode)
        {
            exploded = true;

            PV.RPC("RPC_Explode", RpcTarget.AllBuffered, myDamagerID);
        }

        // A barrel that falls to y -50 or below explodes even if nothing has hit it.
        if (transform.position.y <= -50f && !rpcExploded && PhotonNetwork.IsMasterClient)
        {
            exploded = true;

            PV.RPC("RPC_Explode", RpcTarget.AllBuffered, myDamagerID);
        }
    }
}
