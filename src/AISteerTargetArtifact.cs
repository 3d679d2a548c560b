/*
 * Builds a steering contribution for an artifact vehicle from a point held at a fixed offset from
 * the player ship, rotated by the ship's pitch. CalculateTargetForce publishes that offset through
 * the static AISteerCalcVehicle.NewTargetOffset before asking SteerArtifact for its weighted
 * contribution, then adds the base target's force.
 */
using System;
using Color = ZalsaLix.Color;
using ZalsaLix;

public class AISteerTargetArtifact: AISteerTarget
{
  public AISteerCalcVehicle SteerArtifact {get;set;}

  public AISteerTargetArtifact()
  {
    SteerArtifact = new AISteerCalcVehicle(
      1.0f,
      0f, 6f,
      AIFallOffs.OutLinear,  AIFallOffs.Zero,
      true,
      0f, AIFallOffs.One, AIFallOffs.One);
  }

  public override Vector2 CalculateTargetForce(Vehicle vehicle, ref Int32 targetsCounted)
  {
    Vector2 targetForce = Vector2.zero;
    Vector2 vehiclePosition = vehicle.mPosition;

    if (SteerArtifact.Enabled)
    {
      if (App.sGame.mPlayerShip.IsAlive)
      {
        float rotation = App.sGame.mPlayerShip.Pitch;
        // The cast throws if the vehicle is not an ArtifactMob, so this target must only be
        // attached to artifacts.
        ArtifactMob artifact = (ArtifactMob)vehicle;
        Vector2 offset = artifact.mArtifact.PlayerOffset;
        // Standard 2D rotation of the offset: for offset (1, 0) and a pitch whose Cos is 0 and Sin
        // is 1, the result is (0, 1).
        Vector2 rotatedOffset = new Vector2(
          Tuna.TTMathf.Cos(rotation) * offset.x + -Tuna.TTMathf.Sin(rotation) * offset.y,
          Tuna.TTMathf.Sin(rotation) * offset.x +  Tuna.TTMathf.Cos(rotation) * offset.y);

        AISteerCalcVehicle.NewTargetOffset(App.sGame.mPlayerShip, rotatedOffset);
        
        Vector2 contribution = Vector2.zero;
        SteerArtifact.CalculateContribution(ref contribution, ref targetsCounted, false, false);
        targetForce += contribution * SteerArtifact.Weight;
      }
    }

    // The base force is added even when this target is disabled or the ship is dead.
    return targetForce + base.CalculateTargetForce(vehicle, ref targetsCounted);
  }
}
