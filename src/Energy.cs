/*
 * Holds one pooled energy particle: Activate overwrites every field so a reused instance keeps
 * nothing from its last life, while Trash only drops the Flora link before the particle returns to
 * the pool.
 */
using ZalsaLix;
using Tuna;

public class Energy
{
    public Vector2 mPosition;
    public Vector2 mVelocity;
    public float mSpeedMax;
    public float mAmount;
    public float mLifeTimer;
    public Flora mTerraformTree;
    public bool mFlickered;

    public void Activate(Vector2 position, Vector2 velocity, float speed, float amount, float lifeTimer)
    {
        mPosition        = position;
        mVelocity        = velocity;
        mSpeedMax        = speed;
        mAmount          = amount;
        mLifeTimer       = lifeTimer;

        mTerraformTree   = null;
        mFlickered       = false;
    }

    public void Trash()
    {
        mTerraformTree   = null;
    }
}
