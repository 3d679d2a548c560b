/*
 * Records an exploding entity's position, team, damage and range when the explosion is activated,
 * so the blast can be resolved later even if the entity has changed since. Explode damages each
 * damageable, non-flora mob within range, with damage falling off beyond half range. It then plays
 * the death sound and a flash, but only if the entity was on screen at activation.
 */
using ZalsaLix;
using Tuna;

#region Explosion

public class Explosion
{
    #region Fields

    private Entity mEntity;

    int mSpawnerID;
    Vector2 mPosition;
    Team mTeam;
    bool mIsOnScreen;

    private float mAttackDamage;

    private float mExplosionRange;
    private Vector2 mExplosionRangeRange;
    private bool mExplodeFriendlyFire;

    private string mSfx = null;

    #endregion Fields

    #region Methods

    /// <summary>
    /// Copies everything Explode needs out of the entity now; only mEntity stays a live reference,
    /// and Explode checks it again before using it.
    /// </summary>
    public void Activate(Entity entity)
    {
        mEntity = entity;

        mSpawnerID = entity.mID;
        mPosition = entity.mPosition;
        mTeam = entity.Team;
        mIsOnScreen = entity.IsOnScreen(false);

        mAttackDamage = entity.mAttackDamage;
        // The blast radius is derived from the entity's energy through its power rule over
        // ExplosionRangeRange; Explode squares it for its distance tests.
        mExplosionRange = Entity.PowerRule(entity.mAttributes.energy, entity.ExplosionRangeRange, entity.ExplosionRangePowerRule);
        mExplosionRangeRange = entity.ExplosionRangeRange;
        mExplodeFriendlyFire = entity.ExplodeFriendlyFire;

        mSfx = entity.SfxDeath;
    }

    public void Explode()
    {
        // Comparing squared distances means a square root is only taken for mobs that are actually
        // in range.
        float sqrRange = mExplosionRange * mExplosionRange;

        if (App.sDebugGameOptions.Peacetime == false)
        {
            //Explode all the people, if they are close enough
            foreach (Mob mob in App.sMobManager.ActiveMobs)
            {
                if (mob is Entity == false)
                {
                    continue;
                }

                Entity entity = (Entity)mob;

                // Skips non-damageable targets, same-team targets unless friendly fire is on, the
                // spawner itself, and flora.
                if (entity.IsDamageable == false
                    || (mExplodeFriendlyFire == false
                        && entity.Team == mTeam)
                    || entity.mID == mSpawnerID
                    || entity.IsFlora == true)
                {
                    continue;
                }

                Vector2 dir = entity.mPosition - mPosition;
                float sqrLength = dir.sqrMagnitude;

                if (sqrLength <= sqrRange)
                {
                    float falloff = TTMathf.Sqrt(sqrLength);
                    float damageRatio = 1.0f;
                    // Full damage within half range, then a linear drop to 0.5 at the edge. With
                    // range 10: distance 5 gives 0.5 + 5/10 = 1.0, distance 8 gives 0.5 + 2/10 =
                    // 0.7, and distance 10 gives 0.5.
                    if (falloff > mExplosionRange * 0.5f)
                    {
                        damageRatio = 0.5f + (((mExplosionRange) - falloff) / (mExplosionRange));
                    }

                    // The stored entity may now be inactive or carry a different ID; it is
                    // credited as the attacker only when it is still active with the spawner's ID,
                    // otherwise null is passed.
                    Entity culprit = mEntity.IsActive == true && mEntity.mID == mSpawnerID ? mEntity : null;

                    entity.AttackedBy(culprit, mAttackDamage * damageRatio);
                }
            }
        }

        //Trigger a flash and sound
        if (mIsOnScreen == true)
        {
            // Sound is optional per entity; the flash particle is always added for on-screen
            // blasts.
            if (string.IsNullOrEmpty(mSfx) == false)
            {
                App.sSoundManager.Play(mSfx, 1.0f, 0.0f, false, false);
            }

            App.sParticleManager.AddParticle(Particle.ParticleType.ExplosionFlash, mPosition, mExplosionRange, mTeam, 1.0f);
        }
    }

    #endregion Methods
}

#endregion Explosion
