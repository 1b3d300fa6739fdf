/*
 * Mimic enemy whose death triggers a punishment picked by the static mimicType, shared by all
 * mimics: Attack fires its weapon and deals lethal damage to the player when the hitBounds box
 * reaches the player's capsule, while Discard curses the player's deck. EnemyUpdate is empty, so
 * it has no per-frame behaviour.
 */
using UnityEngine;

public class EnemyMimic : Enemy
{
    public enum MimicType
    {
        Discard,
        Attack,
    }

    public GameObject mimicAirstrikePrefab;
    public EnemyWeapon weapon;
    public EnemyWeapon weapon2;

    public Bounds hitBounds;

    /// <summary>
    /// Static, so changing it changes the death outcome of every mimic at once.
    /// </summary>
    public static MimicType mimicType = MimicType.Attack;

    public override void Die(BaseDamageable.DamageSource damageSource = BaseDamageable.DamageSource.Unknown)
    {
        switch (mimicType)
        {
            case MimicType.Discard:
                Discard();
                break;
            case MimicType.Attack:
                Attack();
                break;
        }
        base.Die(damageSource);
    }

    public override void EnemyUpdate()
    {
        // DO NOT UPDATE
    }

    private void Attack()
    {
        // Detached so the weapon no longer follows the mimic's transform during the attack.
        weapon.transform.SetParent(null);
        weapon.StartAttack();
        FirstPersonDrifter drifter = RM.drifter;
        // The player's capsule centre is moved into mimic-local space, clamped to the local
        // hitBounds box, and moved back; the result lies in the capsule's bounds only when the box
        // reaches them.
        Vector3 localPosition = base.transform.InverseTransformPoint(drifter.transform.position + drifter.Capsule.center);
        Vector3 point = base.transform.TransformPoint(hitBounds.ClosestPoint(localPosition));
        if (drifter.Capsule.bounds.Contains(point))
        {
            // Damage equals current health, so a hit is always lethal.
            RM.mechController.OnHit(RM.mechController.currentHealth, base.transform.position, false);
            // The achievement flag is saved only the first time, but the platform achievement is
            // synced on every mimic kill.
            if (!GameDataManager.saveData.playerAchievementData.mimicDeath)
            {
                GameDataManager.saveData.playerAchievementData.mimicDeath = true;
                GameDataManager.SaveGame();
            }
            Achievements.SyncMimicAchievement(true);
        }

        AudioController.Play("ENEMY_MIMIC_ATTACK", base.transform.position, null);
    }

    private void Discard()
    {
        RM.mechController.OnCurseDeck(false);
    }

    /// <summary>
    /// Draws hitBounds as a translucent green box at the mimic's position and rotation.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.matrix = Matrix4x4.TRS(base.transform.position, base.transform.rotation, Vector3.one);
        Color green = Color.green;
        green.a = 0.5f;
        Gizmos.color = green;
        Gizmos.DrawCube(hitBounds.center, hitBounds.size);
    }
}
