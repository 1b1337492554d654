/*
 * Declares the game's record shapes. Some are message records that fill themselves from a
 * BinaryReader; others are plain records that table managers populate from text data. In every
 * Read method, the order of statements is the byte layout, so reordering them, adding a field or
 * changing a field's type shifts every field after it. BinaryReader reads integers and floats
 * little-endian, and names arrive as 18 bytes of UTF-16. A nested block such as Account.PlayerInfo
 * is read straight after its parent's fields, with no length prefix or version marker.
 */
using System;
using System.IO;
using UnityEngine;
using System.Text;

namespace DataStructure
{    
    /// <summary>
    /// Layout: a 4-byte id followed directly by the 86-byte PlayerInfo block, 90 bytes in all.
    /// </summary>
    public class Account
    {
        public UInt32	mAccountID;
        
        /// <summary>
        /// Allocated together with the account, so Read can fill it in place without creating it
        /// first.
        /// </summary>
        public PlayerInfo mPlayerInfo = new PlayerInfo();

		public Account() {}

        /// <summary>
        /// The id has to be read first. PlayerInfo.Read then continues from the same stream
        /// position.
        /// </summary>
        public void Read( BinaryReader br )
        {
            mAccountID = br.ReadUInt32();
            mPlayerInfo.Read(br);
        }

        public class PlayerInfo
        {
            public String mName;
            public UInt16  mLevel;
            public UInt32  mExp;
            public UInt16  mStamina;
            public Int64	mStaminaConsumeTime;
            public UInt16	mBossStamina;
            public UInt64  mCoin;
            public UInt64  mIngot;
            public UInt16  mHuntPoint;
            public UInt16  mCharacter;
            public UInt16 mMount;
            public UInt16 mWeapon;
            public UInt16 mPet;
            public UInt16 mCostumeCharacter;
            public UInt16 mCostumeMount;
            public UInt16 mCostumeWeapon;
            public UInt16 mCostumeCharacterHidden;
            public UInt16 mCostumeMountHidden;
            public UInt16 mCostumeWeaponHidden;
            public UInt16 mCharacterLevel;
            public UInt16 mMastery;
            public UInt16 mSkillLevel;
            public UInt16 mCombatItem;
            public UInt16 mArrow;
            public Int16  mLongestStreak;

            /// <summary>
            /// The block is 86 bytes: name 18, level 2, exp 4, stamina 2, consume time 8, boss
            /// stamina 2, coin 8, ingot 8, hunt point 2, then fifteen 2-byte equipment and progress
            /// fields (30), then the streak (2).
            /// </summary>
            public void Read( BinaryReader br )
            {
                // Reads exactly 18 bytes, nine UTF-16 code units decoded by Encoding.Unicode, and
                // then passes the decoded string through GameUtility.TrimString. If the stream
                // ends early, ReadBytes returns a shorter array instead of throwing, and the next
                // ReadUInt16 throws EndOfStreamException.
                mName = Encoding.Unicode.GetString(br.ReadBytes(18));
                mName = GameUtility.TrimString(mName);
                mLevel = br.ReadUInt16();
                mExp = br.ReadUInt32();
                mStamina = br.ReadUInt16();
                mStaminaConsumeTime = br.ReadInt64();
                mBossStamina = br.ReadUInt16();
                mCoin = br.ReadUInt64();
                mIngot = br.ReadUInt64();
                mHuntPoint = br.ReadUInt16();
                mCharacter = br.ReadUInt16();
                mMount = br.ReadUInt16();
                mWeapon = br.ReadUInt16();
                mPet = br.ReadUInt16();
                mCostumeCharacter = br.ReadUInt16();
                mCostumeMount = br.ReadUInt16();
                mCostumeWeapon = br.ReadUInt16();
                mCostumeCharacterHidden = br.ReadUInt16();
                mCostumeMountHidden = br.ReadUInt16();
                mCostumeWeaponHidden = br.ReadUInt16();
                mCharacterLevel = br.ReadUInt16();
                mMastery = br.ReadUInt16();
                mSkillLevel = br.ReadUInt16();
                mCombatItem = br.ReadUInt16();
                mArrow = br.ReadUInt16();
                // The streak is read as a signed 2-byte value here.
                mLongestStreak = br.ReadInt16();
            }
        }
    }

    /// <summary>
    /// Layout is 44 bytes: id 4, name 18, signed team 2, level 2, eight 2-byte equipment fields 16,
    /// signed streak 2.
    /// </summary>
    public class GamePlayer
    {
        public UInt32 mAccountID;
        public String mName;
        public Int16  mTeam;
        public UInt16 mLevel;
        public UInt16 mCharacter;
        public UInt16 mCharacterLevel;
        public UInt16 mMount;
        public UInt16 mWeapon;
        public UInt16 mPet;
        public UInt16 mCostumeCharacter;
        public UInt16 mCostumeMount;
        public UInt16 mCostumeWeapon;
        public Int16  mStreak;

        public GamePlayer(){}
        
        public void Read(BinaryReader br)
        {
            mAccountID = br.ReadUInt32();
            mName = Encoding.Unicode.GetString(br.ReadBytes(18));
            mName = GameUtility.TrimString(mName);
            mTeam = br.ReadInt16();
            mLevel = br.ReadUInt16();
            mCharacter = br.ReadUInt16();
            mCharacterLevel = br.ReadUInt16();
            mMount = br.ReadUInt16();
            mWeapon = br.ReadUInt16();
            mPet = br.ReadUInt16();
            mCostumeCharacter = br.ReadUInt16();
            mCostumeMount = br.ReadUInt16();
            mCostumeWeapon = br.ReadUInt16();
            mStreak = br.ReadInt16();
        }
    }

    /// <summary>
    /// Same leading layout as GamePlayer without the team field, ending with a 4-byte points value
    /// instead of the streak, 44 bytes in all.
    /// </summary>
    public class AccountGeneralInfo
	{
		public UInt32 mAccountID;
		public String mName;
		public UInt16 mLevel;
		public UInt16 mCharacter;
        public UInt16 mCharacterLevel;
		public UInt16 mMount;
        public UInt16 mWeapon;
		public UInt16 mPet;
        public UInt16 mCostumeCharacter;
        public UInt16 mCostumeMount;
        public UInt16 mCostumeWeapon;
		public UInt32 mPoints;

        public void Read(BinaryReader br)
        {
            mAccountID = br.ReadUInt32();
            mName = Encoding.Unicode.GetString(br.ReadBytes(18));
            mName = GameUtility.TrimString(mName);
            mLevel = br.ReadUInt16();
            mCharacter = br.ReadUInt16();
            mCharacterLevel = br.ReadUInt16();
            mMount = br.ReadUInt16();
            mWeapon = br.ReadUInt16();
            mPet = br.ReadUInt16();
            mCostumeCharacter = br.ReadUInt16();
            mCostumeMount = br.ReadUInt16();
            mCostumeWeapon = br.ReadUInt16();
            mPoints = br.ReadUInt32();
        }
    }

    /// <summary>
    /// Layout is 30 bytes: id 4, streak 2, then six 4-byte counters. The streak is unsigned here,
    /// while PlayerInfo reads it signed.
    /// </summary>
    public class AccountStats
    {
        public UInt32	mAccountID;
		public UInt16	mLongestStreak;
		public UInt32	mBestPoints;
		public UInt32	mOngoingPoints;
		public UInt32	mHistoryGames;
		public UInt32	mHistoryWon;
		public UInt32	mWeeklyGames;
		public UInt32	mWeeklyWon;
    
        public void Read( BinaryReader br )
        {
            mAccountID = br.ReadUInt32();
            mLongestStreak = br.ReadUInt16();
            mBestPoints = br.ReadUInt32();
            mOngoingPoints = br.ReadUInt32();
            mHistoryGames = br.ReadUInt32();
            mHistoryWon = br.ReadUInt32();
            mWeeklyGames = br.ReadUInt32();
            mWeeklyWon = br.ReadUInt32();
        }
    }

	/// <summary>
	/// Layout is 54 bytes: two signed 2-byte fields, seven unsigned 2-byte counters, a signed
	/// streak, eight 4-byte point, coin and exp values, and a 2-byte boss stamina.
	/// </summary>
	public class PVPResult
	{
    	public Int16 mReserved;
    	public Int16 mWin;
    	public UInt16 mNumShots;
    	public UInt16 mNumMountBodyShots;
    	public UInt16 mNumMountHeadShots;
    	public UInt16 mNumPersonBodyShots;
    	public UInt16 mNumPersonHeadShots;
    	public UInt16 mNumCombos;
    	public UInt16 mRating;
    	public Int16 mStreak;
    	public UInt32 mBasePoints;
    	public UInt32 mStreakPoints;
    	public UInt32 mEquipmentPoints;
    	public UInt32 mBaseCoins;
    	public UInt32 mHeadshotCoins;
    	public UInt32 mComboCoins;
    	public UInt32 mEquipmentCoins;
    	public UInt32 mExp;
    	public UInt16 mBossStamina;

        public void Read( BinaryReader br )
        {
            // The reserved field is still read and kept so that mWin starts at byte offset 2.
            mReserved = br.ReadInt16();
            mWin = br.ReadInt16();
            mNumShots = br.ReadUInt16();
            mNumMountBodyShots = br.ReadUInt16();
            mNumMountHeadShots = br.ReadUInt16();
            mNumPersonBodyShots = br.ReadUInt16();
            mNumPersonHeadShots = br.ReadUInt16();
            mNumCombos = br.ReadUInt16();
            mRating = br.ReadUInt16();
            mStreak = br.ReadInt16();
            mBasePoints = br.ReadUInt32();
            mStreakPoints = br.ReadUInt32();
            mEquipmentPoints = br.ReadUInt32();
            mBaseCoins = br.ReadUInt32();
            mHeadshotCoins = br.ReadUInt32();
            mComboCoins = br.ReadUInt32();
            mEquipmentCoins = br.ReadUInt32();
            mExp = br.ReadUInt32();
            mBossStamina = br.ReadUInt16();
        }
	}

	/// <summary>
	/// Layout is 26 bytes: level 2, milestones 2, three scores 6, record count 2, hunt points 2,
	/// and three 4-byte rewards 12.
	/// </summary>
	public class HuntResult
	{
        public UInt16 mLevel;
        public Int16 mMilestones;
        public Int16[] mMilestoneScores = new Int16[3];
        public UInt16 mNumHuntRecords;
        public UInt16 mHuntPoints;
        public UInt32 mBaseCoins;
        public UInt32 mEquipmentCoins;
        public UInt32 mExp;
    
        public void Read( BinaryReader br )
        {
            mLevel = br.ReadUInt16();
            mMilestones = br.ReadInt16();
            // The loop count comes from the 3-element array allocated at construction, not from
            // the stream, so exactly 6 bytes are read here.
            for(int i=0; i<mMilestoneScores.Length; i++)
            {
                mMilestoneScores[i] = br.ReadInt16();
            }
            mNumHuntRecords = br.ReadUInt16();
            mHuntPoints = br.ReadUInt16();
            mBaseCoins = br.ReadUInt32();
            mEquipmentCoins = br.ReadUInt32();
            mExp = br.ReadUInt32();
        }
	}

	/// <summary>
	/// Layout is three 2-byte values, 6 bytes.
	/// </summary>
	public class HuntRecord
	{
		public UInt16 mMonsterKind;
        public UInt16 mMonsterKills;
        public UInt16 mSingleScore;
    
        public void Read( BinaryReader br )
        {
            mMonsterKind = br.ReadUInt16();
            mMonsterKills = br.ReadUInt16();
            mSingleScore = br.ReadUInt16();
        }
	}

	/// <summary>
	/// Layout is 26 bytes: seven 2-byte fields (the first signed) and three 4-byte rewards.
	/// </summary>
	public class BossResult
	{
		public Int16 mWin;
	    public UInt16 mLevel;
	    public UInt16 mNumShots;
	    public UInt16 mNumHits;
	    public UInt16 mRating;
		public UInt16 mNumBossDamages;
		public UInt16 mBossTickets;
	    public UInt32 mBaseCoins;
	    public UInt32 mEquipmentCoins;
	    public UInt32 mExp;

        public void Read( BinaryReader br )
        {
            mWin = br.ReadInt16();
            mLevel = br.ReadUInt16();
            mNumShots = br.ReadUInt16();
            mNumHits = br.ReadUInt16();
            mRating = br.ReadUInt16();
            mNumBossDamages = br.ReadUInt16();
            mBossTickets = br.ReadUInt16();
            mBaseCoins = br.ReadUInt32();
            mEquipmentCoins = br.ReadUInt32();
            mExp = br.ReadUInt32();
        }
	}

	/// <summary>
	/// Layout is 22 bytes: an 18-byte UTF-16 name decoded and trimmed as in the other records, then
	/// a 4-byte damage value.
	/// </summary>
	public class BossDamage
	{
		public String mName;
		public UInt32 mDamage;

        public void Read( BinaryReader br )
        {
           mName = GameUtility.TrimString(Encoding.Unicode.GetString(br.ReadBytes(18)));
           mDamage = br.ReadUInt32();
        }
	}

    /// <summary>
    /// Layout is 3 bytes. ReadBoolean consumes one byte, and any nonzero value gives true.
    /// </summary>
    public class ShootInfo
    {
		public UInt16 mArrow;
		public bool mIsHit;

        public void Read( BinaryReader br )
        {
           mArrow = br.ReadUInt16();
           mIsHit = br.ReadBoolean();
        }
    }

	/// <summary>
	/// Layout is 15 bytes: 2-byte id, 1-byte flag, 2-byte layer, two 4-byte floats and a 2-byte
	/// combo count.
	/// </summary>
	public class HitInfo
	{
	    public Int16 mHitID;
	    public bool mIsHitMirror;
	    public Int16 mHitLayer;
	    public Vector2 mPoint = new Vector2();
	    public UInt16 mCombo;

        public void Read( BinaryReader br )
        {
            mHitID = br.ReadInt16();
            mIsHitMirror = br.ReadBoolean();
            mHitLayer = br.ReadInt16();
            // Vector2 is a struct, but mPoint is a field, so setting x and y changes the stored
            // value in place. Each component is a 4-byte IEEE float.
            mPoint.x = br.ReadSingle();
            mPoint.y = br.ReadSingle();
            mCombo = br.ReadUInt16();
        }
	}

	/// <summary>
	/// Layout is 16 bytes: two 4-byte unsigned damages followed by two 4-byte floats.
	/// </summary>
	public class GameDamage
	{
		public UInt32 mDamage;
		public UInt32 mExtraDamage;
		public float mScreenTime;
		public float mDebuffTime;

        public void Read( BinaryReader br )
        {
            mDamage = br.ReadUInt32();
            mExtraDamage = br.ReadUInt32();
            mScreenTime = br.ReadSingle();
            mDebuffTime = br.ReadSingle();
        }
	}

	/// <summary>
	/// Has no Read method; its fields are set directly. The constructor creates mDamage so the
	/// nested damage record is never null after construction.
	/// </summary>
	public class GameSplashDamage
	{
	    public Int16 mPlayerID;
	    public bool mIsKill;
	    public GameDamage mDamage;

        public GameSplashDamage()
        {
          mDamage = new GameDamage();
        }
	}
	
    /// <summary>
    /// One attribute entry: a kind with base and growth values. It has no Read method and is filled
    /// by table loaders.
    /// </summary>
    public class AttributeInfo
	{
	    public UInt16 mKind; 
        public UInt32 mBase;
	    public UInt32 mGrowth;
    }

    public class TextData
    {
        public UInt16 mKind;
        public String mText;
    }

    public class SceneData
    {
        public UInt16 mKind;
        public String mName;
        public String mResourceName;
        public Color  mBackground;
    }

    /// <summary>
    /// Filled by AttributeDataManager. A hide flag is true when its source column held 0, and the
    /// descriptions hold already-resolved strings, not text ids.
    /// </summary>
    public class AttributeData
    {
        public UInt16 mKind;
        public bool mLevelupHide;
        public bool mInfoHide;
        public String mLevelupDesc;
        public String mInfoDesc;
    }

    public class CharacterData
    {
        public UInt16 mKind;
        public String mName;
        public String mDesc;
        public UInt16 mRare;
        public String mResourceName;
        public UInt16 mMaxLevel;
        public UInt16 mInitialLevel;
        public UInt32 mBaseLife;
        /// <summary>
        /// An array of MaxAttributeCount (10) references that all start as null. An entry holds
        /// data only after a loader assigns it.
        /// </summary>
        public AttributeInfo[] mAttributes = new AttributeInfo[Defines.MaxAttributeCount];
    }

    public class CharacterAvatarData
    {
        public UInt16 mKind;
        public UInt16 mMinLevel;
        public UInt16 mMaxLevel;
        /// <summary>
        /// Sized by AvatarPart.Count, which is 5, so the values Idle through FaceAttack index it.
        /// FaceInjury (6) lies past its end.
        /// </summary>
        public String[] mAvatarNames = new String[(ushort)Defines.AvatarPart.Count];
    }

    public class MountData
    {
        public UInt16 mKind;
        public String mName;
        public String mDesc;
        public UInt16 mRarity;
        public String mResourceName;
        public bool mBeastCollision;
        public UInt16 mMaxLevel;
        public UInt16 mInitialLevel;
        public UInt16  mSpaceNumber;
        public UInt16  mSpaceDistance;
        public float mShiftSpeed;
        public float mShiftStopTime;
        public float mDodgeCoolDown;
        public float mDodge;
        public AttributeInfo[] mAttributes = new AttributeInfo[Defines.MaxAttributeCount];
    }
    
    public class WeaponData
    {      
        public UInt16 mKind;
        public String mName;
        public String mDesc;
        public UInt16 mRare;
        public String mResourceName;
        public bool mAutoObtain;
        public UInt16 mRequestLevel;
        public UInt32 mDamageMin;
        public UInt32 mDamageMax;
        public float mAimTime;
        public float mSteadyTime;
        public float mReloadTime;
        public float mSmooth;
        public AttributeInfo[] mAttributes = new AttributeInfo[Defines.MaxAttributeCount];
	}

    public class GoodsData
    {
        public UInt16 mKind;
        public String mName;
        public String mDesc;
        public String mResourceName;
        public UInt16 mTypes;
        /// <summary>
        /// Four fixed slots are allocated for each instance, whatever the goods type.
        /// </summary>
        public UInt32[] mCustomData = new UInt32[4];
    }

    public class SkillData
    {
        public UInt16 mKind;
        public String mName;
        public String mDesc;
        public String mResourceName;
        public UInt16 mRequestLevel;
        public UInt16 mType;
        public UInt16 mSubTypes;
        public UInt16 mMaxAmount;
        public float mCoolDown;
        public UInt32[] mCustomData = new UInt32[4];
    }

    public class CostumeData
    {
        public UInt16 mKind;
        public String mName;
        public String mDesc;
        public String mResourceName;
        public UInt16 mType;
        /// <summary>
        /// Both arrays are sized from Defines.MaxCostumeAttributeNum, which is read each time an
        /// instance is built, so the kind and data arrays always match in length.
        /// </summary>
        public UInt16[] mAttributeKind = new UInt16[Defines.MaxCostumeAttributeNum];
        public UInt32[] mAttributeData = new UInt32[Defines.MaxCostumeAttributeNum];
    }

    public class PetData
    {
        public UInt16 mKind;
        public String mName;
        public String mDesc;
        public String mResourceName;
        /// <summary>
        /// Sized from Defines.MaxPetAttributeNum in the same way, keeping the kind and data arrays
        /// parallel.
        /// </summary>
        public UInt16[] mAttributeKind = new UInt16[Defines.MaxPetAttributeNum];
        public UInt32[] mAttributeData = new UInt32[Defines.MaxPetAttributeNum];
    }

    public class SaleData
    {
        public UInt16 mKind;
        public UInt16 mType;
        public UInt16 mSubKind;
        public UInt64 mCoin;
        public UInt64 mIngot;
        public UInt32 mPetTicket;
        public UInt32 mBossTicket;
        public UInt16 mBossKind;
        public UInt16 mPeroidType;
    }

    public class LevelsData
    {
        public UInt16  mKind;
        public String  mName;
        public String  mResourceName;
        public bool    mIsBoss;
        public UInt16  mMainMonsterKind;
        public UInt16  mBossStamina;
        public UInt16  mRequestLevel;
        public UInt16  mMaxMembers;
        public Int64   mCooldownTime;
        public UInt64  mResetIngot;
    }

    public class MonsterData
    {
        public UInt16   mKind;
        public String   mName;
        public String   mResourceName;
        public bool     mIsPrey;
        public String   mMountResName;
        public String   mCharacterResName;
        public String   mWeaponResName;
        public String   mMonsterResName;
    }
    
    /// <summary>
    /// Layout is 6 bytes: 2-byte kind and 4-byte slot.
    /// </summary>
    public class CharacterInstance
    {
        public UInt16 mKind;
        public UInt32 mSlot;
        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt16();
            mSlot = br.ReadUInt32();
        }
    }

    /// <summary>
    /// Layout is 8 bytes: kind 2, slot 4, level 2.
    /// </summary>
    public class MountInstance
    {
        public UInt16 mKind;
        public UInt32 mSlot;
        public UInt16 mLevel;
        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt16();
            mSlot = br.ReadUInt32();
            mLevel = br.ReadUInt16();
        }
    }

    /// <summary>
    /// Layout is 6 bytes: 2-byte kind and 4-byte slot.
    /// </summary>
    public class WeaponInstance
    {
        public UInt16 mKind;
        public UInt32 mSlot;
        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt16();
            mSlot = br.ReadUInt32();
        }
    }
    /// <summary>
    /// Layout is 14 bytes: kind 2, slot 4, and a signed 8-byte expiry time.
    /// </summary>
    public class CostumeInstance
    {
        public UInt16 mKind;
        public UInt32 mSlot;
        public Int64 mExpiredTime;
        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt16();
            mSlot = br.ReadUInt32();
            mExpiredTime = br.ReadInt64();
        }
    }
    /// <summary>
    /// Layout is 14 bytes, matching CostumeInstance: kind 2, slot 4, and a signed 8-byte expiry.
    /// </summary>
    public class PetInstance
    {
        public UInt16 mKind;
        public UInt32 mSlot;
        public Int64 mExpiredTime;
        public void Read(BinaryReader br)
        {
            mKind = br.ReadUInt16();
            mSlot = br.ReadUInt32();
            mExpiredTime = br.ReadInt64();
        }
    }

    /// <summary>
    /// Has no Read method. It pairs a level with a signed 64-bit coin amount.
    /// </summary>
    public class LevelUpData
    {
        public UInt16 mLevel;
        public Int64 mCoin;
    }
}
