/*
 * Networked breakable object. Damage is sent to every client through an RPC that lowers health and
 * plays effects. When health drops to zero or below, a buffered RPC destroys the object
 * everywhere, including for players who join later.
 */
using UnityEngine;
using Photon.Pun;

public class Destroyable : MonoBehaviour, IDamagable
{
    [SerializeField] int health = default;
    [SerializeField] ParticleSystem destroyParticles = default;
    [SerializeField] ParticleSystem damageParticles = default;
    [SerializeField] AudioManager audioManager = default;
    [SerializeField] string damageSoundName = default;
    [SerializeField] string destroySoundName = default;

    PhotonView PV;

    void Awake()
    {
        PV = GetComponent<PhotonView>();
    }

    public void OnTakeDamage(int amount, int damagerID, string deathSpriteName, Vector3 knockback)
    {
        // Zero or negative damage is ignored, so it cannot heal the object or send an RPC.
        if (amount <= 0)
        {
            return;
        }

        // PUN runs an RpcTarget.All call on the calling client right away, so health is already
        // lowered when it is checked just below.
        PV.RPC("RPC_OnTakeDamage", RpcTarget.All, amount);

        if (health <= 0)
        {
            // AllBuffered stores this call on the server, so clients who join later also remove
            // the object.
            PV.RPC("RPC_Die", RpcTarget.AllBuffered);
        }
    }

    [PunRPC]
    void RPC_Die()
    {
        if (destroyParticles != null)
        {
            // The particles are unparented so they outlive the object destroyed below; they are
            // cleaned up 5 seconds later. The burst only plays when fancy particles are enabled.
            destroyParticles.transform.SetParent(null);
            if ((bool)SettingsManager.Instance.properties["fancyParticles"])
            {
                destroyParticles.Play();
            }
            Destroy(destroyParticles.gameObject, 5f);
        }

        if (damageParticles != null)
        {
            damageParticles.transform.SetParent(null);
            Destroy(damageParticles.gameObject, 5f);
        }

        if (!string.IsNullOrEmpty(destroySoundName))
        {
            audioManager.Play(destroySoundName);
        }

        Destroy(gameObject);
    }

    [PunRPC]
    void RPC_OnTakeDamage(int amount)
    {
        // Each client keeps its own copy of health, lowered by every damage RPC it receives.
        health -= amount;

        if (damageParticles != null && (bool)SettingsManager.Instance.properties["fancyParticles"])
        {
            damageParticles.Play();
        }

        if (!string.IsNullOrEmpty(damageSoundName))
        {
            audioManager.Play(damageSoundName);
        }
    }
}
