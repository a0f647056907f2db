using UnityEngine;

/// <summary>
/// Anything a shot, explosion or push can hit. damagerID is the PhotonView ID of the attacker's
/// PhotonPlayer, or -1 when no player caused it.
/// </summary>
public interface IDamagable
{
    void OnTakeDamage(int amount, int damagerID, string deathSpriteName, Vector3 knockback);
}
