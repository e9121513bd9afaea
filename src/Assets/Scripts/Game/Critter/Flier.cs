/*
 * Moves a critter along x only: it advances at `baseSpeed`, or slides back while a knockback
 * decays. When the Spire upgrade puts a wall at the new x, ElectricFence kills the critter,
 * SillyPutty starts a knockback, and DartBoard scores once per contact. The method returns true
 * when the critter is killed or held at the wall, and false after a normal move. The animator runs
 * at half `baseSpeedScale` while blocked and at full speed otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Flier : Critter
{
    protected override bool UpdateMovement()
    {
        var x = _data.position.x;

        if (_data.bounceSpeed > 0f)
        {
            x -= _data.bounceSpeed * Time.deltaTime;
            _data.bounceSpeed -= _world.obstacles.knockbackDecay * Time.deltaTime;
        }
        else
        {
            x += _data.baseSpeed * Time.deltaTime;
        }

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
                return true;
            }
            
            // While a knockback is running, x is moving away from the wall, so the critter is
            // neither blocked nor rescored.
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

                if (!_data.blocked)
                {
                    if (_world.HasUpgrade(UpgradeType.DartBoard))
                        _world.UpdateScore(1);
                    
                    _data.blocked = true;
                    
                    // The animation is slowed only on the first blocked frame, since later frames
                    // skip this branch.
                    if (_animator != null)
                        _animator.speed = _data.baseSpeedScale * 0.5f;
                }

                // The critter stays at its old x this frame.
                return true;
            }
        }
            
        _data.blocked = false;
            
        // Any frame without wall contact restores the normal animation speed and clears `blocked`,
        // so the next contact scores again.
        if (_animator != null)
            _animator.speed = _data.baseSpeedScale;

        _data.position.x = x;

        return false;
    }
}
