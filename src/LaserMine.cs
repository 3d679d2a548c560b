/*
 * Vehicle whose attack fires from every active element of its sprite's Petals layer at once. Each
 * petal looks for a player or artifact target within range, damages it and adds a pulse laser
 * effect. The mine broadcasts LaserMineShootStart and LaserMineShootStop only when it goes from no
 * hits to some hits or back, tracking this in mWasAttacking.
 */
using ZalsaLix;

public class LaserMine : Vehicle
{	
    public override void CloneConfiguration(Mob mob)
    {
        base.CloneConfiguration(mob);
    }

    public override void Activate(Attributes attributes, Vector2 atPosition, float atAngle, Colony colony, Team team)
    {
		base.Activate(attributes, atPosition, atAngle, colony, team);

		// Cleared on each activation so the first hit afterwards sends a start event.
		mWasAttacking = false;
    }

    protected override void OnTrash()
    {
        // Sends a stop if the mine is removed mid-attack, so a start is not left without a
        // matching stop.
        if (mWasAttacking)
        {
            mWasAttacking = false;
            TTEventManager.BroadcastEvent("LaserMineShootStop", this, null);
        }
        base.OnTrash();
    }

    public override void EntityUpdate(float time)
    {
        base.EntityUpdate(time);
    }

    public override bool TryAttack(float time)
    {
        bool validTarget = false;
        // The range is passed squared to FindAttackTarget.
        float attackRange = mAttackRange * mAttackRange;
        Vector2 attachPoint = new Vector2(0.5f, 0.7f);
        
        SpriteInstance.RawLayer petals = mSpriteInstance.GetRawLayer("Petals");
        for (int i = 0; i < petals.mActiveElementsCount; i++)
        {
            Vector2 petal = mSpriteInstance.GetTransformedPoint(petals.mRawElements[i], attachPoint, mPosition, Scale, VisiblePitch, 0);
            
			Entity e = (Entity)FindAttackTarget(petal, attackRange, TargetOptions.Player | TargetOptions.Artifacts, null);
            if (null != e)
	        {
                e.AttackedBy(this, mAttackDamage);
                App.sParticleManager.AddPulseLaser(this, petals.mRawElements[i], attachPoint, e, null);
				// A hit from any single petal counts the whole call as an attack.
				validTarget = true;
            }
	    }
		
        if (validTarget && !mWasAttacking)
        {
            mWasAttacking = true;
            TTEventManager.BroadcastEvent("LaserMineShootStart", this, null);
        }
        else if (!validTarget && mWasAttacking)
        {
            mWasAttacking = false;
            TTEventManager.BroadcastEvent("LaserMineShootStop", this, null);
        }

		return validTarget;
    }

	private bool	mWasAttacking;
}
