/*
 * Holds game-wide constants, colors and enums read by gameplay, UI and data records; it runs no
 * logic of its own. Some values set array lengths in the data records, such as MaxAttributeCount
 * and AvatarPart.Count. Const values are compiled into the code that uses them. The public static
 * fields are read at run time and can be reassigned.
 */
using UnityEngine;
using System; 

public class Defines 
{
    // common
    public static Vector3 InjuryHeadPosition = new Vector3(25f, -2f, 0f);
    public static Quaternion InjuryHeadRotate = Quaternion.Euler(0f, 0f, 15f);
    /// <summary>
    /// Each component is a 0-255 byte value divided by 255 to fit Unity's 0-1 range, so 218/255 ≈
    /// 0.855. The three-argument Color constructor sets alpha to 1.
    /// </summary>
    public static Color GoldColor = new Color(1f, (218f / 255f), (66f / 255f));
    public static Color OrangeColor = new Color(1f, (102f / 255f), 0);
    public static Color YellowColor = new Color(1f, (198f / 255f), 0);
    public static Color GreenColor = new Color((43f / 255f), (190f / 255f), (19f / 255f), 1f);
    /// <summary>
    /// Four entries. The first has alpha 0 and is fully transparent; the other three have alpha of
    /// about 0.50, 0.64 and 0.60.
    /// </summary>
    public static Color[] RaraColor = new Color[] { new Color(1f, 0.4f, 1f, 0), new Color(25f / 255f, 101f / 255f, 25f / 255f, 128f / 255f), new Color(32f / 255f, 96f / 255f, 182f / 255f, 162f / 255f), new Color(54f / 255f, 0, 122f / 255f, 153f / 255f) };

    public enum PlayerLayer
    {
        /// <summary>
        /// Implicit values run from 0 to 3 in declaration order.
        /// </summary>
        MOUNT_BODY,
        MOUNT_HEAD,
        CHARACTER_BODY,
        CHARACTER_HEAD,
    };

    /// <summary>
    /// ZiYa's collision layers (ZiYa.EnterPhase): phase 0 enables only the tent (0); phases 1, 3 and 4
    /// enable the body (1) and the head (2).
    /// </summary>
    public enum ZiYaLayer
    {
        Tent,
        Body,
        Head,
    };

    public enum AvatarPart    
    {
        Idle, 
        BodyAttack, 
        ArmAttack,
        HelmetAttack,
        FaceAttack,
        /// <summary>
        /// Count equals 5, the number of parts declared before it, and serves as an array length.
        /// FaceInjury follows at 6, so it is not counted.
        /// </summary>
        Count,
        FaceInjury
    };

    public enum AvatarAnim 
    {
        Idle,
        Attack,
        Hold
    };

    public enum GameDrop
	{
		GD_HEALTH,
		GD_COIN,
		GD_INGOT,
		/// <summary>
		/// GD_COUNT equals 3, the number of drop kinds declared before it.
		/// </summary>
		GD_COUNT
	}
	public static float GameDropLife = 5.0f;

	public enum GameConsumableType
	{
		GCT_CombatItem,
		GCT_Arrow,
		/// <summary>
		/// GCT_COUNT equals 2, the number of consumable types before it.
		/// </summary>
		GCT_COUNT
	}

    public enum HuntSkill
    {
        HS_SPLASH_ARROW = 1000, 
        HS_ARROW_SHOWER = 1001
    };

    public enum GameSpell
    {
        /// <summary>
        /// Values are explicit and grouped into blocks (0, 10-15, 100-106) with gaps, so the number
        /// matters, not the position.
        /// </summary>
        GS_PHASE_CHAGE = 0, 
        // Ziya
        GS_ZIYA_TAIJI = 10,
        GS_ZIYA_GOURD_OUT = 11,
        GS_ZIYA_GOURD_HIT = 12,
        GS_ZIYA_SCROLL_OUT = 13,
        GS_ZIYA_SCROLL_HIT = 14,
        GS_ZIYA_SCROLL_DOT = 15,
        // Ranger
        GS_SQUIRREL_NUT = 100,
        GS_FOX_TAIL = 101,
        GS_WOLF_CUB = 102,
        GS_BEAR_BEE = 103,
        GS_TIGER_PAW = 104,
        GS_LION_BOAR = 105,
        GS_LOOT = 106
    };

    public enum ContactStatus
    {
        /// <summary>
        /// Undefined is -1, below the valid states 0 to 3.
        /// </summary>
        Undefined = -1,

        Requester = 0,
        Requestee = 1,
        Rejected = 2,
        Friended = 3,
    };

    public enum TextKind
    {
        TEXT_NULL = 0,
        TEXT_UI_LOGIN_ACCOUNT_NAME = 50000,
        TEXT_UI_LOGIN_PASSWORD = 50001,
        TEXT_UI_PASSWORD_CONFIRM = 50002,
        TEXT_UI_LOGIN_LOGIN = 50003,
        TEXT_UI_LOGIN_REGISTER = 50004,
        TEXT_UI_LOGIN_TIPS_ONE = 50005,
        TEXT_UI_LOGIN_TIPS_TWO = 50006,
        TEXT_UI_LOGIN_ACCOUNT_NOT_EXIST = 50007,
        TEXT_UI_LOGIN_WRONG_PASSWORD = 50008,
        TEXT_UI_LOGIN_ACCOUNT_TOO_SHORT = 50009,
        TEXT_UI_LOGIN_PASSWORD_TOO_SHORT = 50010,
        TEXT_UI_LOGIN_PASSWORD_WEAK = 50011,
        TEXT_UI_LOGIN_PASSWORD_MEDIUM = 50012,
        TEXT_UI_LOGIN_PASSWORD_STRONG = 50013,
        TEXT_UI_LOGIN_PASSWORD_CONFLICT = 50014,
        TEXT_UI_LOGIN_ACCOUNT_ALREADY_EXIST = 50015,
        TEXT_UI_CHARACTERSELECT_CONFIRM = 50100,
        TEXT_UI_CHARACTERSELECT_TIPS_ONE = 50101,
        TEXT_UI_CHARACTERSELECT_TIPS_TWO = 50102,
        TEXT_UI_LOBBY_PLAY = 50200,
        TEXT_UI_STORE_LOBBY = 50300,
        TEXT_UI_STORE_ENHANCE = 50301,
        TEXT_UI_STORE_WEAPON = 50302,
        TEXT_UI_STORE_CHARACTER = 50303,
        TEXT_UI_STORE_MOUNT = 50304,
        TEXT_UI_STORE_ITEM = 50305,
        TEXT_UI_STORE_COIN = 50306,
        TEXT_UI_STORE_INGOT = 50307,
        TEXT_UI_STORE_CANCEL = 50308,
        TEXT_UI_STORE_EQUIP = 50309,
        TEXT_UI_STORE_EQUIPPED = 50310,
        TEXT_UI_STORE_BUY = 50311,
        TEXT_DISTRICT_EXPLANATION = 50500,
        /// <summary>
        /// Numerically this value sits among the store ids (503xx), although it is declared after
        /// 50500.
        /// </summary>
        TEXT_DISTRICT_RANK_0 = 50316,
        TEXT_GUIDE_STEP_0 = 50400,
        TEXT_GUIDE_STEP_1 = 50401,
        TEXT_GUIDE_STEP_2 = 50402,
        TEXT_GUIDE_STEP_3 = 50403,
        TEXT_GUIDE_STEP_4 = 50404,
        TEXT_GUIDE_STEP_5 = 50405,
        TEXT_GUIDE_STEP_6 = 50406,
        /// <summary>
        /// Takes 50407, the slot between step 6 and step 8.
        /// </summary>
        TEXT_GUIDE_TRY_AGAIN = 50407,
        TEXT_GUIDE_STEP_8 = 50408,
        TEXT_GUIDE_STEP_9 = 50409,
        TEXT_GUIDE_STEP_10 = 50410,
        TEXT_GUIDE_STEP_11 = 50411,
        TEXT_GUIDE_MOVE_LEFT = 50412,
        TEXT_GUIDE_MOVE_RIGHT = 50413,
        TEXT_GUIDE_STEP_14 = 50414,
        TEXT_GUIDE_STEP_15 = 50415,
        TEXT_GUIDE_STEP_16 = 50416,
        TEXT_GUIDE_STEP_17 = 50417,
        TEXT_GUIDE_STEP_18 = 50418,
        TEXT_GUIDE_STEP_19 = 50419,
        /// <summary>
        /// Each BEG/END pair marks a range of ids: 50440-50450 for bot names and 50420-50425 for
        /// enemy speeds. Whether END is included depends on the code using it.
        /// </summary>
        TEXT_BOT_NAME_BEG = 50440,
        TEXT_BOT_NAME_END = 50450,
        TEXT_ENEMY_SPEED_BEG = 50420,
        TEXT_ENEMY_SPEED_END = 50425,
        TEXT_ZIYA_DIALOGUE = 50600,
    }

    // Special Index 
    public const short InvalidIndex = -1;
    /// <summary>
    /// Zero is the invalid id for both 16- and 32-bit ids, unlike InvalidIndex, which is -1.
    /// </summary>
    public const ushort InvalidIDUInt16 = 0;
    public const uint InvalidIDUInt32 = 0;
    
    // Character
    public const ushort InitialLevel = 1;
    public const ushort MaxCharacterLevel = 60;
    public const ushort MaxMountLevel = 10;
    public const ushort MaxMasteryLevel = 55;
    public const ushort MaxSkillLevel = 20;
    public const short CharacterLevelPerLevel = 3;
    public const short MasteryPerLevel = 3;
    public const short SkillLevelPerLevel = 1;
    
    // Stamina 
    public const ushort MaxStamina = 10;
    public const long StaminaRegenTime = 300;
    public const ushort MaxBossStamina = 20;

    // UI 
    public const int MaxLengthAccount = 16;
    public const int MaxLengthPassword = 16;
    public const int MaxLengthName = 8;
    public const int MaxNumContacts = 100;

    // Game Play
    public const int StandardScreenWidth = 2048;
    /// <summary>
    /// 2048 by 1152 is a 16:9 ratio.
    /// </summary>
    public const int StandardScreenHeight = 1152;
    public const int SceneWidth = 5420; 
    public const int SceneHeight = 1834;
    public const int EnemyPositionY = 640;
    public const float HorAccelerationRange = 0.4f;
    public const float VerAccelerationRange = 0.1f;
    public const float VerAccelerationCenter = -0.75f;
	/// <summary>
	/// PVP is 0 and PVE is 1.
	/// </summary>
	public enum RoomType
	{
		PVP,
        PVE
	}
    public const float CameraMoveSpeed = 50;
    public const float CameraMoveDistCoff = 2;
    
    /// <summary>
    /// Sets the length of the AttributeInfo arrays in CharacterData, MountData and WeaponData.
    /// </summary>
    public const int MaxAttributeCount = 10;
    public enum AttributeType
    {
        /// <summary>
        /// Values are explicit and leave gaps (4, 6, 11, 13-18, 20, 35), so they cannot index a
        /// dense array directly.
        /// </summary>
        AT_HP = 1,
        AT_HP_PCT = 2,
        AT_MIN_ATTACK = 3,
        AT_MAX_ATTACK = 5,
        AT_DEFENCE = 7,
        AT_ATTACK = 8,
        AT_ATTACK_PCT = 9,
        AT_RELOAD_TIME_REDUCE_PCT = 10,
        AT_AIM_TIME_REDUCE_PCT = 12,
        AT_DODGE = 19,
        AT_ANTI_DODGE = 21,
        AT_POISON_DAMAGE_PCT = 22,
        AT_POISON_DURATION_PCT = 23,
        AT_POISON_RESISTANCE_PCT = 24,
        AT_FIRE_DAMAGE_PCT = 25,
        AT_FIRE_DURATION_PCT = 26,
        AT_FIRE_RESISTANCE_PCT = 27,
        AT_ICE_DAMAGE_PCT = 28,
        AT_ICE_DURATION = 29,
        AT_ICE_RESISTANCE = 30,
        AT_WINNING_SCORE = 31,
        AT_WINNING_SCORE_PCT = 32,
        AT_COIN = 33,
        AT_COIN_PCT = 34,
        AT_COMBO_DAMAGE_PCT = 36
       
    }

    public const float AUTO_SHOOT_TIME = 12;
    public const ushort InitialCharacterMaleKind = 1;
    public const ushort InitialCharacterFemaleKind = 2;
    public const ushort MaxArrowCarry = 3;
    public const ushort MaxCombatItemCarry = 1;
    public const int PriceForReplayingLevel = 10;

    /// <summary>
    /// A static int rather than a const, so its value is read at run time each time CostumeData
    /// builds its arrays. Changing it affects only instances created afterwards; MaxPetAttributeNum
    /// works the same way for PetData.
    /// </summary>
    public static int MaxCostumeAttributeNum = 3;
    public static int MaxPetAttributeNum = 3;
}
