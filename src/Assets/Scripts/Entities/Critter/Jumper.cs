/*
 * Moves a critter that walks and hops at intervals, keeping all of its state in the shared `_data`
 * record. `UpdateMovement` runs while walking and counts down `jumpRemaining`; when that runs out
 * it switches the state to Jumping and sets the launch speed. `UpdateJumping` then applies gravity
 * to `jumpSpeed` and moves the critter up or down. It plays the landing clip once, when the speed
 * drops below `landThreshold`, and switches back to Walking once the critter reaches
 * `targetHeight`. While in the air, horizontal motion follows the same wall, knockback and upgrade
 * rules as walking critters.
 */
using UnityEngine;

public class Jumper : Critter
{
     [Header("Jumping")] 
     public float jumpSpeed;
     public float jumpDelay;
     public float landThreshold;
     public float gravity;

     public override void Reset(CritterData data,
                                CritterState state,
                                Vector3 origin,
                                int active_index,
                                float speed_scale)
     {
          base.Reset(data, state, origin, active_index, speed_scale);
          
          // The critter gets half the launch speed, so a critter reset straight into the Jumping
          // state starts with a weaker upward push (for example, a `jumpSpeed` of 4 gives 2).
          _data.jumpSpeed = jumpSpeed * 0.5f;
          // The first hop waits the full `jumpDelay`.
          _data.jumpRemaining = jumpDelay;
     }

     public override void Reload(CritterData data, int active_index)
     {
          base.Reload(data, active_index);

          // `UpdateJumping` plays Land only on the frame when the speed crosses `landThreshold`,
          // so a critter restored after that crossing would otherwise never show the clip.
          if (_data.jumpSpeed < landThreshold)
          {
               _animator.Play("Base.Land");
          }
     }

     protected override bool UpdateJumping()
     {
          // The flag is read before gravity is applied so the crossing frame can be detected.
          // Example: threshold 0 and speed 0.1 give true; then gravity -20 over 0.02 s brings the
          // speed to -0.3, and Land plays once.
          var jumping = _data.jumpSpeed > landThreshold;
          _data.jumpSpeed += gravity * Time.deltaTime;
          if (_animator != null)
          {
               _animator.speed = 1f;
               if (jumping &&
                   _data.jumpSpeed < landThreshold)
               {
                    _animator.Play("Base.Land");
               }
          }
          
          _data.position.y += _data.jumpSpeed * Time.deltaTime;
          
          // Landing clamps the height and hands control back to `UpdateMovement`, whose
          // `jumpRemaining` was refilled at takeoff.
          if (_data.position.y < targetHeight)
          {
               _data.position.y = targetHeight;
               _data.state = CritterState.Walking;
          }

          var x = _data.position.x;

          // While knockback is active, the critter slides backwards (negative x) and the knockback
          // speed decays each frame. Otherwise it advances at `baseSpeed`.
          if (_data.bounceSpeed > 0f)
          {
               x -= _data.bounceSpeed * Time.deltaTime;
               _data.bounceSpeed -= _world.obstacles.knockbackDecay * Time.deltaTime;
          }
          else
          {
               x += _data.baseSpeed * Time.deltaTime;
          }
          
          // The wall test uses the proposed x, so a blocked critter never moves into the wall.
          if (_world.HasUpgrade(UpgradeType.Spire) &&
              _world.obstacles.CheckObstacle(ObstacleType.Wall, x))
          {
               if (_world.HasUpgrade(UpgradeType.ElectricFence))
               {
                    if (_settings.Sound == SoundLevel.Full)
                    {
                         var data = _world.upgrades[(int)UpgradeType.ElectricFence];
                         if (data.clip != null)
                              _audioSource.PlayOneShot(data.clip, 0.25f);
                    }
                    Kill(Vector3.zero, 0, true);
                    // This is the only path that returns true: the critter was killed this frame.
                    return true;
               }
            
               // A new knockback starts only when none is running. During knockback x moves away
               // from the wall, so the wall test is eventually left.
               if (_data.bounceSpeed <= 0f)
               {
                    if (_world.HasUpgrade(UpgradeType.SillyPutty))
                    {
                         _data.bounceSpeed = _world.obstacles.knockbackSpeed;
                         if (_settings.Sound == SoundLevel.Full)
                         {
                              var data = _world.upgrades[(int)UpgradeType.SillyPutty];
                              if (data.clip != null)
                                   _audioSource.PlayOneShot(data.clip, 0.25f);
                         }
                    }

                    // `blocked` makes DartBoard score once per wall contact instead of once per
                    // frame.
                    if (!_data.blocked)
                    {
                         if (_world.HasUpgrade(UpgradeType.DartBoard))
                              _world.UpdateScore(1);

                         _data.blocked = true;
                    }

                    // The critter keeps its x this frame while staying in the air. `blocked` stays
                    // set until a frame passes without wall contact.
                    return false;
               }
          }
          
          // Clearing `blocked` lets the next wall contact score again.
          _data.blocked = false;
          _data.position.x = x;

          return false;
     }

     protected override bool UpdateMovement()
     {
          // This timer only runs while the critter is walking, because `UpdateJumping` does not
          // touch it.
          _data.jumpRemaining -= Time.deltaTime;
          if (_data.jumpRemaining < 0f)
          {
               _data.state = CritterState.Jumping;
               if (_animator != null)
               {
                    _animator.Play("Base.Jump");
               }

               // Takeoff always uses the full `jumpSpeed`, unlike the halved value set in `Reset`.
               _data.jumpSpeed = jumpSpeed;
               _data.position.y += 0.1f;
               _data.position.x += 0.1f;
               // The delay is refilled now, so the next hop waits a full `jumpDelay` after this
               // one starts.
               _data.jumpRemaining = jumpDelay;
               // Any running knockback is cancelled, so each hop begins moving forward.
               _data.bounceSpeed = 0f;
          }
          else if (_animator != null)
               _animator.speed = 1f;

          return false;
     }
}
