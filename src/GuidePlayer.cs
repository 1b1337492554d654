/*
 * Drives the tutorial player through idle, aim and reload states and reports to the Guide
 * singleton. Aim starts a gauge that fills over four seconds. Shoot picks the highest collider
 * layer under the camera, builds the shot and damage data, plays the arrow effect and enters
 * reload. During combat teaching, reload ends after two seconds and returns to idle, which asks
 * Guide to reload.
 */
using UnityEngine;

public class GuidePlayer : MonoBehaviour
{
  public enum PlayerState
  {
    PS_NONE,
    PS_IDLE,
    PS_AIM,
    PS_RELOAD,
    PS_ENDING
  }

  const float AIM_TIME = 4.0f;
  const float RELOAD_TIME = 2.0f;


  PlayerState                 mState;
  float                       mStateTime;
  GameArrowFly                mArrowOut;


  public PlayerState GetState()
  {
    return mState;
  }

  public void SetState(PlayerState state)
  {
    var prevState = mState;
    mState = state;
    // Every state change resets the start time that UpdateAim and UpdateReload measure from.
    mStateTime = Time.time;

    if(prevState == PlayerState.PS_RELOAD && mState == PlayerState.PS_IDLE){
      Guide.Instance.Reload();
    }
  }


  private void Update()
  {
    if(mState == PlayerState.PS_AIM) UpdateAim();
    if(mState == PlayerState.PS_RELOAD) UpdateReload();
  }

  private void UpdateAim()
  {
    // The gauge is clamped at AIM_TIME: after 2 seconds the ratio is 0.5, and after 4 or more
    // seconds it stays at 1.
    var gaugeTime = Mathf.Min(Time.time - mStateTime, AIM_TIME);
    var gaugeRatio =gaugeTime / AIM_TIME;
    
    Guide.Instance.Aiming(gaugeRatio);
  }

  private void UpdateReload()
  {
    if(Guide.Instance.IsTechingCombat() && Time.time - mStateTime > RELOAD_TIME){
      SetState(PlayerState.PS_IDLE);
      Guide.Instance.Reload();
    }
  }


  public void Aim()
  {
    SetState(PlayerState.PS_AIM);
  }

  public void Shoot(bool aimFull, ushort arrow)
  {
    SetState(PlayerState.PS_RELOAD);

    DataStructure.ShootInfo shootInfo = new DataStructure.ShootInfo();

    shootInfo.mArrow = arrow;
    shootInfo.mIsHit = false;

    DataStructure.HitInfo hitInfo = new DataStructure.HitInfo();

    DataStructure.GameDamage sharedDamage = new DataStructure.GameDamage();

    Collider[] colliders = Guide.Instance.Camera.GetOverlapColliders(0.0f);

    if(colliders.Length > 0)
    {
      int maxLayer = -100;
      foreach(Collider c in colliders)
      {
        // Each collider is expected to sit two levels below the object that holds EnemyObject.
        var enemy = c.transform.parent.parent.GetComponent<EnemyObject>();
        var layer = enemy.HasCollision(c.collider);

        // -100 lies below every result of HasCollision; when several colliders hit, the highest
        // layer decides the layer and point.
        if(layer > maxLayer)
        {
          maxLayer = layer;

          shootInfo.mIsHit = true;

          hitInfo.mHitLayer = layer;
          hitInfo.mPoint = -(SingletonMonoBehavior<Game>.Instance.Camera.GetWorldToScreen() + enemy.gameObject.transform.localPosition);
        }
      }
      if(shootInfo.mIsHit)
      {
        // Damage is set only on a hit: 100 for a full aim and 20 otherwise. A miss keeps the
        // default damage.
        sharedDamage.mDamage = (uint)(aimFull ? 100 : 20);
        if(shootInfo.mArrow != 0) sharedDamage.mScreenTime = 1.0f;
      }
    }

    mArrowOut = SingletonMonoBehavior<Guide>.Instance.Effect.PlayArrowOut(shootInfo, hitInfo, sharedDamage, false);
    
    SingletonMonoBehavior<Guide>.Instance.Effect.PlaySpeedLine();
  }
}
