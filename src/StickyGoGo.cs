/*
 * A networked timed charge that pulses its graphics on spawn, grows to full size in the last
 * second of its 10-second fuse, then has the master client send a buffered RPC_Explode to all
 * clients. The RPC pushes IDamagable colliders within radius away from the centre, spawns an
 * explosion effect that is removed after 5 seconds, and destroys the charge.
 */
using UnityEngine;
using Photon.Pun;
using DG.Tweening;

public class StickyGoGo : MonoBehaviour
{
    [SerializeField] private GameObject explosionPrefab;
    [SerializeField] private LayerMask damageLayer;
    private float radius = 10f;

    [Header("Gravenade / Gravemine")]
    [SerializeField] private Transform graphicsTransform;
    private float fuseTime = 10f;

    private PhotonView PV;

    private bool exploded;
    /// <summary>
    /// rpcExploded keeps the RPC body from running twice on one client; exploded stops the master
    /// from sending it again.
    /// </summary>
    private bool rpcExploded;

    private float timeToExplode;
    private bool preExploded;

    private void Awake()
    {
        PV = GetComponent<PhotonView>();
    }

    private void Start()
    {
        timeToExplode = Time.time + fuseTime;

        // Loops forever, yoyoing between the current scale and 0.6 every half second.
        graphicsTransform.DOScale(0.6f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    [PunRPC]
    private void RPC_Explode() 
    {
        if (rpcExploded) return;
        rpcExploded = true;

        Collider[] cols = Physics.OverlapSphere(transform.position, radius, damageLayer);
        for (int i = 0; i < cols.Length; i++)
        {
            // Damage is 0; the push is 35 at the centre and falls off linearly to 0 at the radius,
            // for example 17.5 at 5 units. Every client runs this RPC; only the master sends the push.
            if (PhotonNetwork.IsMasterClient)
                cols[i].GetComponent<IDamagable>()?.OnTakeDamage(0, -1, "explosion", (cols[i].transform.position - transform.position).normalized * 35 * Mathf.Clamp01(1f - Vector3.Distance(transform.position, cols[i].transform.position) / radius));
        }

        Destroy(Instantiate(explosionPrefab, transform.position, Quaternion.identity), 5f);
        Destroy(gameObject);
    }

    private void Update()
    {
        if (Time.time >= (timeToExplode - 1) && !preExploded)
        {
            // The pulse is killed first so it does not fight the final grow to full size.
            DOTween.Kill(graphicsTransform);
            graphicsTransform.DOScale(1f, 1f).SetEase(Ease.InExpo);

            preExploded = true;
        }

        if (!exploded && Time.time >= (timeToExplode) && PhotonNetwork.IsMasterClient)
        {  
            exploded = true;
            // AllBuffered also delivers the RPC to clients that join later.
            PV.RPC("RPC_Explode", RpcTarget.AllBuffered);
        }
    }
}
