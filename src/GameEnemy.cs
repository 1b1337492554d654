/*
 * Builds and drives one opponent, either a player or a monster, as one or more EnemyObject views
 * under this transform: index 0 is the original and later entries are mirror copies. GameEnemy
 * holds the life total and passes damage, healing, aiming, items and spells on to every view. Four
 * StateMachines, created in Start and ticked each Update, run the injury face, speeding, mirror
 * and ice debuff timers on their own, so the methods that push states need Start to have run.
 * PlayerBase stores the rig's colliders and hit sounds, and PlayerDamageShow picks hit effects
 * when its parent view reports a hit.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Pairs a hit layer with the clip PlayHitSound plays when that layer is struck.
/// </summary>
[Serializable]
public class LayerSound
{
    public int mLayer;
    public AudioClip mAudio;
}

public class PlayerBase : MonoBehaviour
{
    /// <summary>
    /// Collider prefabs read by GameEnemy.Initialize.
    /// </summary>
    public List<GameObject> CollisionTemplates;

    public short PlayerID;

    public AudioClip mAudioDie;
    public float    BodySize = 1.0f;

    public List<LayerSound> mAudioHits = new List<LayerSound>();
    /// <summary>
    /// A death plays only mAudioDie and ignores the layer, which is why callers pass -1 with isDie
    /// true. Otherwise the first entry whose layer matches plays, and an unmatched layer is silent.
    /// </summary>
    public void PlayHitSound( short hitLayer, bool isDie )
    {
        if( isDie )
        {
            if( mAudioDie != null )
            {
                GameUtility.PlaySound( mAudioDie, false, gameObject );
            }
        }
        else
        {
            foreach( LayerSound layerSound in mAudioHits )
            {
                if( layerSound.mLayer == hitLayer )
                {
                    GameUtility.PlaySound( layerSound.mAudio, false, gameObject );
                    break;
                }
            }
        }
    }
}

public class PlayerDamageShow :MonoBehaviour
{
    EnemyObject mOwner = null;

    /// <summary>
    /// Hooks onto the EnemyObject on the parent transform; with no such component it never
    /// subscribes and never shows effects.
    /// </summary>
    void Start ()
    {
        mOwner = transform.parent.GetComponent<EnemyObject>();
        if( mOwner != null )
        {
            mOwner.OnGettingHit += ShowDamage;
        }
    }

    public void ShowDamage (DataStructure.ShootInfo shootInfo, DataStructure.HitInfo hitInfo, DataStructure.GameDamage damage)
    {
        // With both infos, effects follow the struck layer. Without them, only the plain hit and
        // injury effects play, at the origin.
        if( shootInfo != null && hitInfo != null )
        {
            bool isShake = false;
            if( shootInfo.mArrow != 0 )
            {
                DataStructure.SkillData skillData = SkillDataManager.GetData( shootInfo.mArrow );
                // A shake arrow stuns whatever layer it hits.
                if( skillData.mSubTypes == (int)SkillDataManager.SubType.ShakeArrow )
                {
                    isShake = true;
                }
            }

            // normal effect
            if( hitInfo.mHitLayer == (int)Defines.PlayerLayer.CHARACTER_HEAD || hitInfo.mHitLayer == (int)Defines.PlayerLayer.MOUNT_HEAD )
            {
                mOwner.Effect.HeadShot( hitInfo.mPoint );
            }
            else
            {
                mOwner.Effect.Hit( hitInfo.mPoint );
            }

            // Only one of stun, mount stun or combo plays: a character head hit or a shake arrow
            // stuns, a mount head hit plays the mount stun, and a body hit plays the combo.
            if( hitInfo.mHitLayer == (int)Defines.PlayerLayer.CHARACTER_HEAD || isShake )
            {
                mOwner.Effect.Stun( new Vector3( 12.0f, 175.0f, 0.0f ) );
            }
            else if( hitInfo.mHitLayer == (int)Defines.PlayerLayer.MOUNT_HEAD )
            {
                mOwner.Effect.MountStun( new Vector3( 156.0f, 102.0f, 0.0f ) );
            }
            else if( hitInfo.mHitLayer == (int)Defines.PlayerLayer.CHARACTER_BODY )
            {
                mOwner.Effect.Combo( hitInfo.mPoint );
            }

            mOwner.Effect.Injury( hitInfo.mPoint );
        }
        else
        {
            // normal effect
            mOwner.Effect.Hit( new Vector3( 0.0f, 0.0f, 0.0f ) );
            mOwner.Effect.Injury( new Vector3( 0.0f, 0.0f, 0.0f ) );
        }
    }
}

public class GameEnemy :MonoBehaviour
{
    /// <summary>
    /// Each value indexes its own entry in mStateMachines, so the four effects run and finish
    /// independently; SMT_COUNT sizes the array.
    /// </summary>
    enum StateMachineType
    {
        SMT_INJURY,
        SMT_SPEEDING,
        SMT_MIRROR,
        SMT_ICEDEBUFF,
        SMT_COUNT
    }

    // enums
    public enum EnemyState
    {
        ES_NONE,
        ES_ENTERING,
        ES_RIDING,
        ES_ENDING
    }

    /// <summary>
    /// OnEnter yields the enumerable this handler returns; with several subscribers C# keeps only
    /// the last one's return value.
    /// </summary>
    public delegate IEnumerable GameStartHandler();
    public delegate void SpellHandler( Defines.GameSpell spellID, BinaryReader br );

    public event GameStartHandler       OnGameStart = null;
    public event SpellHandler           OnSpellCast = null;

    // vars
    EnemyState  mState;

    short       mID;
    bool        mIsFemale;

    /// <summary>
    /// mLife is kept within 0..mMaxLife by the damage and heal methods here; SetLife stores any
    /// value as given.
    /// </summary>
    uint        mMaxLife;
    uint        mLife;

    /// <summary>
    /// True only while an IceDebuff state is waiting out its delay.
    /// </summary>
    bool        mIceDebuff = false;

    bool        mAlive = true;

    PlayerBase  mPlayerBase;

    /// <summary>
    /// Index 0 is the original view; Mirror appends copies, and the mirror methods and
    /// GetOnlyObject remove them.
    /// </summary>
    List<EnemyObject> mObjects = new List<EnemyObject>();

    StateMachine[] mStateMachines = new StateMachine[ (int)StateMachineType.SMT_COUNT ];

    // func
    public void Start()
    {
        // Allocated here rather than in the field initializer; Update and every PushState call
        // index into these instances.
        for( int i = 0; i < (int)StateMachineType.SMT_COUNT; ++i )
        {
            mStateMachines[ i ] = new StateMachine();
        }
    }

    public void Update()
    {
        for( int i = 0; i < (int)StateMachineType.SMT_COUNT; ++i )
        {
            mStateMachines[ i ].Update();
        }
    }

    /// <summary>
    /// A room member gets the shared player rig, with gender and mount-based sounds, colliders and
    /// shift settings. Otherwise a nonzero monster kind picks a prefab from the monster data. The
    /// container stays inactive while it is assembled and is switched on and registered as index 0
    /// at the end.
    /// </summary>
    public void Initialize( short id )
    {
        mID = id;

        EnemyObject enemyObj = null;

        DataStructure.GamePlayer member = LocalUser.GameRoom.GetMember( mID );
        ushort monsterKind = LocalUser.GameRoom.GetMonster( mID );

        if( member != null )
        {
            // instantiate container object
            GameObject obj = Instantiate( Resources.Load( "Objects/Game/Enemy/EnemyObject" ) ) as GameObject;
            enemyObj = obj.GetComponent<EnemyObject>();

            GameUtility.SetParent( enemyObj.gameObject.transform, transform );
            enemyObj.gameObject.SetActive( false );

            DataStructure.CharacterData characterData = CharacterDataManager.GetData( member.mCharacter );
            DataStructure.MountData mountData = MountDataManager.GetData( member.mMount );
            DataStructure.WeaponData weaponData = WeaponDataManager.GetData( member.mWeapon );

            // An even character kind counts as female: kind 4 gives female clips, kind 3 male
            // ones.
            mIsFemale = ( characterData.mKind % 2 == 0 );

            // instantiate rigged object
            GameObject instObj = Instantiate( Resources.Load( "Objects/Game/Monsters/Player" ) ) as GameObject;
            GameUtility.SetParent( instObj.transform, enemyObj.transform );

            mPlayerBase = instObj.GetComponent<PlayerBase>();
            mPlayerBase.PlayerID = mID;
            mPlayerBase.mAudioDie = (mIsFemale)? 
                    Resources.Load( "Sounds/wav/female_die" ) as AudioClip :
                    Resources.Load( "Sounds/wav/male_die" ) as AudioClip;
            // Four layer clips are registered, one per struck layer, so PlayHitSound can find a
            // clip for each body part.
            LayerSound hitMountBody = new LayerSound();
            hitMountBody.mLayer = (int)Defines.PlayerLayer.MOUNT_BODY;
            hitMountBody.mAudio = (mountData.mBeastCollision == true) ? 
                Resources.Load( "Sounds/wav/horse_hit_head" ) as AudioClip :
                Resources.Load( "Sounds/wav/horse_hit_head" ) as AudioClip;
            LayerSound hitMountHead = new LayerSound();
            hitMountHead.mLayer = (int)Defines.PlayerLayer.MOUNT_HEAD;
            hitMountHead.mAudio = (mountData.mBeastCollision == true) ? 
                Resources.Load( "Sounds/wav/horse_hit_head" ) as AudioClip :
                Resources.Load( "Sounds/wav/horse_hit_head" ) as AudioClip;
            LayerSound hitBody = new LayerSound();
            hitBody.mLayer = (int)Defines.PlayerLayer.CHARACTER_BODY;
            hitBody.mAudio = (mIsFemale == true) ? 
                    Resources.Load( "Sounds/wav/female_hit_body" ) as AudioClip :
                    Resources.Load( "Sounds/wav/male_hit_body" ) as AudioClip;
            LayerSound hitHead = new LayerSound();
            hitHead.mLayer = (int)Defines.PlayerLayer.CHARACTER_HEAD;
            hitHead.mAudio = (mIsFemale == true) ? 
                    Resources.Load( "Sounds/wav/female_hit_head" ) as AudioClip :
                    Resources.Load( "Sounds/wav/male_hit_head" ) as AudioClip;
            mPlayerBase.mAudioHits.Add( hitMountBody );
            mPlayerBase.mAudioHits.Add( hitMountHead );
            mPlayerBase.mAudioHits.Add( hitBody );
            mPlayerBase.mAudioHits.Add( hitHead );

            // instantiate collisions
            GameObject collisionObj = new GameObject( "Collision" );
            GameUtility.SetParent( collisionObj.transform, enemyObj.transform );

            // The human colliders always go on; the mount flag picks beast or horse colliders for
            // the lower body.
            enemyObj.CollectionColliders( Resources.Load( "Objects/Game/Collision/CollisionHuman" ) as GameObject );
            if( mountData.mBeastCollision == true )
            {
                enemyObj.CollectionColliders( Resources.Load( "Objects/Game/Collision/CollisionBeast" ) as GameObject );
            }
            else
            {
                enemyObj.CollectionColliders( Resources.Load( "Objects/Game/Collision/CollisionHorse" ) as GameObject );
            }

            // Player templates are instantiated under the Collision child, whereas the monster
            // path passes its templates to CollectionColliders.
            foreach( GameObject col in mPlayerBase.CollisionTemplates )
            {
                GameObject cObj = Instantiate( col ) as GameObject;
                GameUtility.SetParent( cObj.transform, collisionObj.transform );
            }

            // set data
            EnemyShift shift = instObj.GetComponent<EnemyShift>();
            // Lateral movement settings come from the mount data.
            shift.SpaceNumber = mountData.mSpaceNumber;
            shift.SpaceDistance = mountData.mSpaceDistance;
            shift.ShiftSpeed = mountData.mShiftSpeed;
            shift.ShiftStopTime = mountData.mShiftStopTime;
            shift.DodgeCoolDown = mountData.mDodgeCoolDown;

            enemyObj.HitPointIndicator.SetName( member.mName );
        }
        else if( monsterKind != 0 )
        {
            DataStructure.MonsterData monsterData = MonsterDataManager.GetData( monsterKind );

            // instantiate container object
            if( !monsterData.mIsPrey )
            {
                // A non-prey monster with an empty mMonsterResName uses the plain container; any
                // other name uses the boss container.
                if( monsterData.mMonsterResName == string.Empty )
                {
                    GameObject obj = Instantiate( Resources.Load( "Objects/Game/Enemy/EnemyObject" ) ) as GameObject;
                    enemyObj = obj.GetComponent<EnemyObject>();
                }
                else
                {
                    GameObject obj = Instantiate( Resources.Load( "Objects/Game/Enemy/EnemyBoss" ) ) as GameObject;
                    enemyObj = obj.GetComponent<EnemyObject>();
                }
            }
            else
            {
                // Prey uses its own container, and its HP indicator is switched off.
                GameObject obj = Instantiate( Resources.Load( "Objects/Game/Enemy/EnemyPrey" ) ) as GameObject;
                enemyObj = obj.GetComponent<EnemyObject>();

                // close hp indicator
                enemyObj.HPIndicator.gameObject.SetActive( false );
            }

            GameUtility.SetParent( enemyObj.gameObject.transform, transform );
            enemyObj.gameObject.SetActive( false );

            // instantiate rigged object
            GameObject playerTemplate = Resources.Load( "Objects/Game/Monsters/" + monsterData.mResourceName ) as GameObject;
            // The rig prefab path is built from the monster's resource name.
            GameObject instObj = Instantiate( playerTemplate ) as GameObject;
            GameUtility.SetParent( instObj.transform, enemyObj.transform );

            mPlayerBase = instObj.GetComponent<PlayerBase>();
            mPlayerBase.PlayerID = mID;

            // instantiate collisions
            GameObject collisionObj = new GameObject( "Collision" );
            GameUtility.SetParent( collisionObj.transform, enemyObj.transform );

            foreach( GameObject col in mPlayerBase.CollisionTemplates )
            {
                enemyObj.CollectionColliders( col );
            }

            enemyObj.HitPointIndicator.SetName( monsterData.mName );
        }

        // set parent
        enemyObj.Target = this;

        // Activated only after Target is set, so the view starts up already linked back to this
        // enemy.
        enemyObj.gameObject.SetActive( true );
        mObjects.Add( enemyObj );
    }

    public void SetMaxLife( uint maxLife )
    {
        // Resets current life to full as well.
        mMaxLife = mLife = maxLife;
        GetOnlyObject().HitPointIndicator.SetMaxLife( maxLife );
    }

    public void SetLife( uint life )
    {
        mLife = life;
        GetOnlyObject().HitPointIndicator.SetLife( mLife );
    }

    public uint GetLife()
    {
        return mLife;
    }

    public short GetID()
    {
        return mID;
    }

    /// <summary>
    /// Has side effects: any mirror copies are made to disappear and are dropped before index 0 is
    /// returned, so every caller here also ends a mirror effect. Returns null when the list is
    /// empty.
    /// </summary>
    public EnemyObject GetOnlyObject()
    {
        if( mObjects.Count > 1 )
        {
            for( int i = 1; i < mObjects.Count;  ++i )
            {
                mObjects[ i ].Disappear();
            }

            mObjects.RemoveRange( 1, mObjects.Count - 1 );
        }

        if( mObjects.Count <= 0 )
        {
            return null;
        }

        return mObjects[ 0 ];
    }

    public int GetObjectCount()
    {
        return mObjects.Count;
    }

    public void RemoveObject( EnemyObject obj )
    {
        mObjects.Remove( obj );
    }

    public EnemyState GetState()
    {
        return mState;
    }

    public void SetState( EnemyState state )
    {
        // Entering ES_ENDING also resets the remaining view, after any mirrors are cleared.
        mState = state;

        if( state == EnemyState.ES_ENDING )
        {
            EnemyObject enemyObj = GetOnlyObject();
            if( enemyObj != null )
            {
                GetOnlyObject().Reset();
            }
        }
    }

    public void Enter()
    {
        // Every view starts 350 units to the left and slides to its origin over 0.5 s;
        // ignoreTimeScale false makes the slide follow Time.timeScale.
        mState = EnemyState.ES_ENTERING;

        foreach( EnemyObject enemyObj in mObjects )
        {
            enemyObj.gameObject.transform.localPosition = new Vector3( -350.0f, 0.0f, 0.0f );
            TweenPosition.Begin( enemyObj.gameObject, 0.5f, new Vector3( 0.0f, 0.0f, 0.0f ) ).ignoreTimeScale = false;
        }
    }

    public IEnumerable OnEnter()
    {
        // Passes the subscriber's sequence to the state machine; with no subscriber the state
        // exits at once.
        if( OnGameStart != null )
        {
            yield return OnGameStart();
        }
        else
        {
            yield return StateMachine.InnerState.OnExit;
        }
    }

    public void Aim( ushort arrow )
    {
        // Glow colour follows the arrow subtype; arrow 0 or any other subtype keeps white.
        Color arrowColor = Color.white;

        if( arrow != 0 )
        {
            DataStructure.SkillData skillData = SkillDataManager.GetData( arrow );
            if( skillData.mSubTypes == (int)SkillDataManager.SubType.IceArrow )
            {
                arrowColor = GameEffect.ColorIceArrow;
            }
            else if( skillData.mSubTypes == (int)SkillDataManager.SubType.PoisonArrow )
            {
                arrowColor = GameEffect.ColorPoisonArrow;
            }
            else if( skillData.mSubTypes == (int)SkillDataManager.SubType.FIreArrow )
            {
                arrowColor = GameEffect.ColorFireArrow;
            }
            else if( skillData.mSubTypes == (int)SkillDataManager.SubType.ShakeArrow )
            {
                arrowColor = GameEffect.ColorShakeArrow;
            }
        }

        foreach( EnemyObject enemyObj in mObjects )
        {
            enemyObj.Image.SetArrowGlow( true, arrowColor );
        }
    }

    public bool HasCollision( Collider collider, out EnemyObject hitObject, out short layer )
    {
        // The first view whose colliders own the collider wins; HasCollision on a view returns -1
        // for no match, and the outs are null and -1 on a miss.
        foreach( EnemyObject enemyObj in mObjects )
        {
            short retLayer = enemyObj.HasCollision( collider );
            if( retLayer != -1 )
            {
                hitObject = enemyObj;
                layer = retLayer;
                return true;
            }
        }

        hitObject = null;
        layer = -1;
        return false;
    }

    public void ClearCombo()
    {
        foreach( EnemyObject enemyObj in mObjects )
        {
            enemyObj.Effect.ClearCombo();
        }
    }

    public void HitMirror( Collider collider = null )
    {
        // With a single view there is nothing to remove.
        if( mObjects.Count == 1 )
        {
            return;
        }

        if( collider != null )
        {
            // Removes the first view that owns the collider, which can be index 0; the next view
            // then moves up to index 0.
            for( int i = 0; i < mObjects.Count; ++i )
            {
                if( mObjects[ i ].HasCollision( collider ) != -1 )
                {
                    mObjects[ i ].Disappear();
                    mObjects.RemoveAt( i );
                    break;
                }
            }
        }
        else if( mObjects.Count > 1 )
        {
            // Without a collider, the most recent copy is removed.
            int back = mObjects.Count - 1;
            mObjects[ back ].Disappear();
            mObjects.RemoveAt( back );
        }
    }

    /// <summary>
    /// With a collider, removes every object that does not own it. Without one, every object
    /// after index 0 is removed.
    /// </summary>
    public void ClearMirror( Collider except = null )
    {
        if( mObjects.Count == 1 )
        {
            return;
        }

        if( except != null )
        {
            // Walks backward so RemoveAt does not shift views that are still to be checked. If no
            // view owns the collider, the list ends empty.
            for( int i = mObjects.Count - 1; i >= 0; --i )
            {
                if( mObjects[ i ].HasCollision( except ) == -1 )
                {
                    mObjects[ i ].Disappear();
                    mObjects.RemoveAt( i );
                }
            }
        }
        else if( mObjects.Count > 1 )
        {
            for( int i = 1; i < mObjects.Count;  ++i )
            {
                mObjects[ i ].Disappear();
            }

            mObjects.RemoveRange( 1, mObjects.Count - 1 );
        }
    }

    /// <summary>
    /// Plays the arrow sound and lowers life, then updates every view and may start an ice debuff.
    /// It plays the hit or death sound and pushes a fresh 0.5 s injury face state on every call.
    /// </summary>
    public void ShowDamage( DataStructure.ShootInfo shootInfo, DataStructure.HitInfo hitInfo, DataStructure.GameDamage damage )
    {
        // sound
        if( shootInfo != null )
        {
            PlayArrowSound( shootInfo.mArrow );
        }

        if( damage != null )
        {
            // Life stops at zero: 100 life with 30 damage and 10 extra leaves 60; 120 total damage
            // leaves 0.
            uint totalDamage = damage.mDamage + damage.mExtraDamage;
            if( mLife > totalDamage )
            {
                mLife -= totalDamage;
            }
            else
            {
                mLife = 0;
            }

            foreach( EnemyObject enemyObj in mObjects )
            {
                enemyObj.ShowDamage( shootInfo, hitInfo, damage );

                // arrow effect
                if( shootInfo != null )
                {
                    enemyObj.PlayArrowEffect( shootInfo.mArrow, damage.mScreenTime );
                }

                // float number effect
                if( enemyObj.FloatText != null )
                {
                    // A missing hit info shows combo 0.
                    enemyObj.FloatText.ShowFloatDamage( totalDamage, ( hitInfo == null ) ? (ushort)0 : hitInfo.mCombo );
                }

                // hp indicator
                enemyObj.HitPointIndicator.SetLife( mLife );
            }

            // run ice debuff
            if( damage.mDebuffTime > 0.0f )
            {
                // Only a positive debuff time starts the ice state.
                mStateMachines[ (int)StateMachineType.SMT_ICEDEBUFF ].PushState( IceDebuff( damage.mDebuffTime ) );
            }
        }

        if( hitInfo != null )
        {
            // Life at 0 turns the layer hit sound into the death sound.
            mPlayerBase.PlayHitSound( hitInfo.mHitLayer, ( mLife == 0 ) );
        }

        // injures
        mStateMachines[ (int)StateMachineType.SMT_INJURY ].PushState( Injury( 0.5f ) );
    }

    /// <summary>
    /// Damage with no shot details: every view shows its default hit and the number, and no sound
    /// or state is started.
    /// </summary>
    public void ShowDamage( uint damage )
    {
        if( mLife > damage )
        {
            mLife -= damage;
        }
        else
        {
            mLife = 0;
        }

        foreach( EnemyObject enemyObj in mObjects )
        {
            enemyObj.ShowDamage( null, null, null );

            // float number effect
            if( enemyObj.FloatText != null )
            {
                enemyObj.FloatText.ShowFloatDamage( damage, 0 );
            }
            
            // hp indicator
            enemyObj.HitPointIndicator.SetLife( mLife );
        }
    }

    public void Disappear()
    {
        // Layer -1 with isDie true plays only the death clip.
        mPlayerBase.PlayHitSound( -1, true );
        if( GetOnlyObject() != null )
        {
            GetOnlyObject().Disappear();
            GetOnlyObject().HitPointIndicator.SetLife( 0 );
        }
    }

    /// <summary>
    /// Only a humanoid first view makes injury faces.
    /// </summary>
    IEnumerable Injury( float length )
    {
        if( mObjects.Count == 0 )
        {
            yield return StateMachine.InnerState.OnExit;
        }

        if( !mObjects[ 0 ].Image.IsHumanoid() )
        {
            yield return StateMachine.InnerState.OnExit;
        }

        foreach( EnemyObject enemyObj in mObjects )
        {
            enemyObj.Image.InjuryFace( true );
        }

        yield return UtilityStates.Delay( length );

        // The normal face comes back only if the enemy is still riding when the delay ends; in
        // other states the injury face stays.
        if( mState == EnemyState.ES_RIDING )
        {
            foreach( EnemyObject enemyObj in mObjects )
            {
                enemyObj.Image.InjuryFace( false );
            }
        }
    }

    /// <summary>
    /// A flag that is raised for the debuff length and then cleared.
    /// </summary>
    IEnumerable IceDebuff( float length )
    {
        mIceDebuff = true;
        yield return UtilityStates.Delay( length );
        mIceDebuff = false;
    }

    public void Shoot()
    {
        foreach( EnemyObject enemyObj in mObjects )
        {
            // Firing clears the glow that Aim set on every view.
            enemyObj.Image.SetArrowGlow( false, Color.white );
        }
    }

    public void FallCropper()
    {
        // Works on the original only, after mirrors are cleared.
        EnemyObject mainObj = GetOnlyObject();
        if( mainObj != null )
        {
            mPlayerBase.PlayHitSound( -1, true );
            mainObj.Image.FallCropper();
            mainObj.Image.InjuryFace( true );
            mainObj.FallCropper();
        }
    }

    public void WinLeft()
    {
        if( GetOnlyObject() != null )
        {
            GetOnlyObject().WinLeft();
        }
    }

    /// <summary>
    /// True once any view, shifted by cameraX, passes x 1024: a view at 900 with cameraX 200 gives
    /// 1100.
    /// </summary>
    public bool IsLeftOut( float cameraX )
    {
        foreach( EnemyObject enemyObj in mObjects )
        {
            Vector3 localPos = enemyObj.gameObject.transform.localPosition;
            if( localPos.x + cameraX > 1024.0f )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Mirror of IsLeftOut, testing for x below -1024.
    /// </summary>
    public bool IsRightOut( float cameraX )
    {
        foreach( EnemyObject enemyObj in mObjects )
        {
            Vector3 localPos = enemyObj.gameObject.transform.localPosition;
            if( localPos.x + cameraX < -1024.0f )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Dispatches on the skill subtype: food heals, ship shifts and speeds up the views, mirror
    /// spawns copies, and shower plays only a screen effect. An unknown kind returns early.
    /// </summary>
    public void UseItem( ushort itemKind )
    {
        DataStructure.SkillData skillData = SkillDataManager.GetData( itemKind );
        if( skillData == null )
        {
            return;
        }
        
        // depend on skill
        if( skillData.mSubTypes == (int)SkillDataManager.SubType.Food )
        {
            // Healing is capped at the maximum: 80 life, max 100 and a food value of 30 gives 100.
            if( mLife + skillData.mCustomData[ 0 ] < mMaxLife )
            {
                mLife += skillData.mCustomData[ 0 ];
            }
            else
            {
                mLife = mMaxLife;
            }

            foreach( EnemyObject enemyObj in mObjects )
            {
                enemyObj.PlayItemEffect( itemKind );
                enemyObj.HitPointIndicator.SetLife( mLife );
            }
        }
        else if( skillData.mSubTypes == (int)SkillDataManager.SubType.Ship )
        {
            foreach( EnemyObject enemyObj in mObjects )
            {
                enemyObj.PlayItemEffect( itemKind );
                EnemyShift shift = enemyObj.GetComponentInChildren<EnemyShift>();
                shift.Shift();
            }

            // The first custom value is the speeding duration and the second is the speed.
            mStateMachines[ (int)StateMachineType.SMT_SPEEDING ].PushState( Speeding( (float)skillData.mCustomData[ 0 ], (float)skillData.mCustomData[ 1 ] ) );
        }
        else if( skillData.mSubTypes == (int)SkillDataManager.SubType.Mirror )
        {
            foreach( EnemyObject enemyObj in mObjects )
            {
                enemyObj.PlayItemEffect( itemKind );
            }

            // The first custom value is the mirror duration and the second is the number of
            // copies.
            mStateMachines[ (int)StateMachineType.SMT_MIRROR ].PushState( Mirror( (float)skillData.mCustomData[ 0 ], (int)skillData.mCustomData[ 1 ] ) );
        }
        else if( skillData.mSubTypes == (int)SkillDataManager.SubType.Shower )
        {
            // screen effect
            Game.Instance.Effect.PlayItemScreen( itemKind );
        }
    }

    public void Spell( ushort type, BinaryReader br )
    {
        if( OnSpellCast != null )
        {
            // The raw type is cast to GameSpell, and the reader goes to the handler unread, so the
            // handler consumes the spell's payload.
            OnSpellCast( (Defines.GameSpell)type, br );
        }
    }

    IEnumerable Speeding( float length, float speed )
    {
        // Only the views present now are sped up and later restored; copies added in between are
        // not touched.
        foreach( EnemyObject enemyObj in mObjects )
        {
            EnemyShift shift = enemyObj.GetComponentInChildren<EnemyShift>();
            shift.SetSpeeding( true, speed );
        }

        yield return UtilityStates.Delay( length );

        foreach( EnemyObject enemyObj in mObjects )
        {
            EnemyShift shift = enemyObj.GetComponentInChildren<EnemyShift>();
            shift.SetSpeeding( false, 0.0f );
        }
    }

    public void EffectByUseItem( ushort itemKind )
    {
        DataStructure.SkillData skillData = SkillDataManager.GetData( itemKind );
        // Shower is the only subtype that plays its effect here; any other kind does nothing.
        if( skillData != null && skillData.mSubTypes == (int)SkillDataManager.SubType.Shower )
        {
            foreach( EnemyObject enemyObj in mObjects )
            {
                enemyObj.PlayItemEffect( itemKind );
            }
        }
    }

    IEnumerable Mirror( float length, int count )
    {
        for( int i = 0; i < count; ++i )
        {
            // Copies alternate sides of the original: i = 0 gives -300, i = 1 gives 300 and i = 2
            // gives -300 again.
            float offset = (float)( i % 2 ) * 600.0f - 300.0f;

            EnemyObject enemyObj = MakeMirror( mObjects[0], offset );
            enemyObj.Target = this;
            mObjects.Add( enemyObj );
        }

        yield return UtilityStates.Delay( length );

        // When the delay ends, every copy is removed, including copies other code added in the
        // meantime.
        if( mObjects.Count > 1 )
        {
            for( int i = 1; i < mObjects.Count;  ++i )
            {
                mObjects[ i ].Disappear();
            }

            mObjects.RemoveRange( 1, mObjects.Count - 1 );
        }
    }

    EnemyObject MakeMirror( EnemyObject source, float offset )
    {
        // get shift
        EnemyShift oriShift = source.GetComponentInChildren<EnemyShift>();
        // Returns null when the source has no EnemyShift.
        if( oriShift == null )
        {
            return null;
        }

        GameObject subObject = Instantiate( source.gameObject ) as GameObject;

        // position
        subObject.transform.localPosition = source.gameObject.transform.localPosition + new Vector3( offset, 0.0f, 0.0f );
        // The copy gets the source's parent, so it sits beside the original under this transform.
        GameUtility.SetParent( subObject.transform, source.gameObject.transform.parent );

        // disable tween position
        TweenPosition tween = subObject.GetComponent<TweenPosition>();
        // Stops a position tween copied from the source from moving the copy away from its offset.
        if( tween != null )
        {
            tween.enabled = false;
        }

        EnemyObject enemyObj = subObject.GetComponent<EnemyObject>();

        EnemyShift subShift = enemyObj.GetComponentInChildren<EnemyShift>();
        // The shift component is told the offset so its movement keeps the copy off to the side.
        subShift.SetOffset( offset );

        return enemyObj;
    }

    void PlayArrowSound( ushort arrow )
    {
        // Ice, poison and fire arrows each play their own clip on the first view's Effect child;
        // arrow 0 and other subtypes are silent.
        if( arrow != 0 )
        {
            DataStructure.SkillData skillData = SkillDataManager.GetData( arrow );
            if( skillData.mSubTypes == (int)SkillDataManager.SubType.IceArrow )
            {
                GameUtility.PlaySound( Resources.Load( "Sounds/wav/ice_hit" ) as AudioClip, false,
                            mObjects[ 0 ].transform.Find( "Effect" ).gameObject );
            }
            else if( skillData.mSubTypes == (int)SkillDataManager.SubType.PoisonArrow )
            {
                GameUtility.PlaySound( Resources.Load( "Sounds/wav/poison_hit" ) as AudioClip, false,
                            mObjects[ 0 ].transform.Find( "Effect" ).gameObject );
            }
            else if( skillData.mSubTypes == (int)SkillDataManager.SubType.FIreArrow )
            {
                GameUtility.PlaySound( Resources.Load( "Sounds/wav/fire_hit" ) as AudioClip, false,
                            mObjects[ 0 ].transform.Find( "Effect" ).gameObject );
            }
        }
    }
}
