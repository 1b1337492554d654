/*
 * Shows one shop tile and animates it when it is owned or equipped. One of the four Initialize
 * methods fills the shared fields, SetCharacterData may follow to add character details, and
 * Refresh then copies those fields onto the tile's widgets. RefreshOwnership can also be called on
 * its own to update the lock, tick and level display. The splash and tick animations are queued on
 * a per-tile StateMachine that Update advances every frame. OnClicked reports the latest owned,
 * equipped and kind values to the caller's delegate.
 */
using UnityEngine;
using System.Collections;

public class StoreItem : MonoBehaviour {
  [SerializeField] private UISprite Background;
  [SerializeField] private UISprite Lock;
  [SerializeField] private UILabel PriceTag;
  [SerializeField] private UISprite PriceCurrency;
  [SerializeField] private UISprite PriceIcon;
  [SerializeField] private UISprite PriceMask;
  [SerializeField] private UISprite Portrait;
  [SerializeField] private UILabel MaxLevel;
  [SerializeField] private UISprite Rare;
  [SerializeField] private UISprite Female;
  [SerializeField] private UISprite Male;
  [SerializeField] private UILabel AmountOnSale;
  [SerializeField] private UISprite Status;
  [SerializeField] private UISprite Splash;
  [SerializeField] private UILabel Level;
  [SerializeField] private GameObject[] Asteroid;
  public UIButtonRumble Rumbler;
  private string mPortrait = string.Empty;
  private string mTitle = string.Empty;
  private bool mOwned;
  private bool mEquipped;
  private ushort mKind;
  private DataStructure.SaleData mPrice;
  private bool mIsCharacter;
  private ushort mMaxLevel;
  private ushort mRare;
  private bool mFemale;
  private int mAmountForSale;
  private short mLevel;
  private bool mLarger;
  private bool mLocked;
  /// <summary>
  /// Set only by InitializeAutoObtainable. For such a tile, Refresh shows asteroid markers when it
  /// is owned, and a level requirement instead of a price when it is not.
  /// </summary>
  private bool mAutoObtainable;
  /// <summary>
  /// Number of asteroid markers Refresh turns on, counted from index 0, for an owned
  /// auto-obtainable tile.
  /// </summary>
  private short mAsteroidLevel;
  /// <summary>
  /// Runs the queued StateSplashing and StateTicking iterators. It only advances when Update calls
  /// it.
  /// </summary>
  private StateMachine mStateMachine = new StateMachine();
  private StoreItemDelegate mCallback;

  /// <summary>
  /// Pool flag read and written by StoreList: Grab sets it on reuse and Clear resets it. A fresh
  /// instance starts as true.
  /// </summary>
  public bool used = true;

  public float SplashDelay = 0.2f;
  public float SplashDuration = 0.15f;
  public float Interval = 0.2f;
  public float TickingDuration = 0.2f;

  void Update() {
    mStateMachine.Update();
  }

  public ushort GetKind() {
    return mKind;
  }

  /// <summary>
  /// Each initializer sets mIsCharacter to false, so SetCharacterData must be called after it.
  /// Nothing changes on screen until Refresh runs.
  /// </summary>
  public void Initialize(string portraitName, bool owned, bool equipped, DataStructure.SaleData price, short level, ushort kind, bool lockable, StoreItemDelegate callback) {
    mPortrait = portraitName;
    mOwned = owned;
    mEquipped = equipped;
    mKind = kind;
    mCallback = callback;
    mPrice = price;
    mLarger = false;
    mLevel = level;
    mAutoObtainable = false;
    mAsteroidLevel = 0;
    // A tile is locked only when it is not owned and the caller allows locking. For example,
    // owned=false and lockable=true give a lock; owned=true never does.
    mLocked = (!mOwned) && (lockable);
    mTitle = string.Empty;
    mIsCharacter = false;
  }

  /// <summary>
  /// Builds a caption-only tile with kind 0 and no price. In Refresh the non-empty title replaces
  /// whatever the price branch wrote into PriceTag.
  /// </summary>
  public void InitializeTitle(string portraitName, string title, StoreItemDelegate callback) {
    mPortrait = portraitName;
    mOwned = false;
    mEquipped = false;
    mKind = 0;
    mCallback = callback;
    mPrice = null;
    mLarger = false;
    mLevel = 0;
    mAutoObtainable = false;
    mAsteroidLevel = 0;
    mLocked = false;
    mTitle = title;
    mIsCharacter = false;
  }

  public void InitializeAutoObtainable(string portraitName, bool owned, bool equipped, short level, short asteroidLevel, ushort kind, StoreItemDelegate callback) {
    mPortrait = portraitName;
    mOwned = owned;
    mEquipped = equipped;
    mKind = kind;
    mCallback = callback;
    mPrice = null;
    mLarger = false;
    mAutoObtainable = true;
    mAsteroidLevel = asteroidLevel;
    // Unlike Initialize, there is no lockable switch: every unowned auto-obtainable tile shows the
    // lock.
    mLocked = !mOwned;
    mLevel = level;
    mTitle = string.Empty;
    mIsCharacter = false;
  }

  /// <summary>
  /// The only variant that sets mLarger, which makes Refresh scale the tile by 1.7 and show the
  /// amount label. It leaves mLevel at its previous value.
  /// </summary>
  public void InitializeLarger(string portraitName, DataStructure.SaleData price, int amountForSale, ushort kind, StoreItemDelegate callback) {
    mPortrait = portraitName;
    mOwned = false;
    mEquipped = false;
    mKind = kind;
    mCallback = callback;
    mPrice = price;
    mAmountForSale = amountForSale;
    mLarger = true;
    mAutoObtainable = false;
    mAsteroidLevel = 0;
    mLocked = false;
    mTitle = string.Empty;
    mIsCharacter = false;
  }

  public void SetCharacterData(ushort maxLevel, ushort rare, bool isFemale) {
    mIsCharacter = true;
    mMaxLevel = maxLevel;
    mRare = rare;
    mFemale = isFemale;
  }

  public void Refresh() {
    GameUtility.SetIconSpriteName(Portrait, mPortrait);
    Lock.gameObject.SetActive(mLocked);

    if (mLarger) {
      transform.localScale = new Vector3(1.7f, 1.7f, 1.0f);
      AmountOnSale.gameObject.SetActive(true);
      AmountOnSale.text = mAmountForSale.ToString();
    } else {
      transform.localScale = Vector3.one;
      AmountOnSale.gameObject.SetActive(false);
    }

    if (mIsCharacter) {
      MaxLevel.gameObject.SetActive(true);
      Rare.gameObject.SetActive(true);
      MaxLevel.text = mMaxLevel.ToString();
      // mRare indexes Defines.RaraColor directly, so it must be a valid index into that table.
      Rare.color = Defines.RaraColor[mRare];
      Female.gameObject.SetActive(mFemale);
      Male.gameObject.SetActive(!mFemale);
    } else {
      MaxLevel.gameObject.SetActive(false);
      Rare.gameObject.SetActive(false);
      Female.gameObject.SetActive(false);
      Male.gameObject.SetActive(false);
    }

    // RefreshOwnership may turn the Level label on, but the next step hides it. The owned branch
    // below turns it on again under the same condition.
    RefreshOwnership(mOwned, mEquipped);

    Level.gameObject.SetActive(false);
    // Every marker is hidden here; for an owned auto-obtainable tile the loop below sets all three.
    foreach (GameObject asteroid in Asteroid) {
      asteroid.SetActive(false);
    }

    if (mOwned) {
      if (mAutoObtainable) {
        int index = 0;
        // Example: mAsteroidLevel 2 turns on markers 0 and 1, and the second loop turns off marker
        // 2.
        for (; index < mAsteroidLevel; ++index) {
          Asteroid[index].gameObject.SetActive(true);
        }
        for (; index < 3; ++index) {
          Asteroid[index].gameObject.SetActive(false);
        }
      } else if (mLevel > 0) {
        Level.gameObject.SetActive(true);
        Level.text = "Lv " + mLevel;
      }
    } else if (mAutoObtainable) {
      // An unowned auto-obtainable tile shows mLevel after a fixed prefix in place of a price,
      // with the currency icon hidden.
      PriceTag.text = "射术Lv" + mLevel;
      PriceTag.gameObject.SetActive(true);
      PriceCurrency.gameObject.SetActive(false);
    } else {
      PriceTag.gameObject.SetActive(true);
      PriceCurrency.gameObject.SetActive(true);
      Status.gameObject.SetActive(false);
      // Only the first non-zero cost is shown, checked in the order ingot, coin, pet ticket, boss
      // ticket. For example, ingot 0 and coin 50 display "50" with the coin sprite. A null price
      // shows a fixed label instead.
      if (mPrice != null) {
        if (mPrice.mIngot != 0) {
          PriceTag.text = mPrice.mIngot.ToString();
          PriceCurrency.spriteName = "UIPrice_Ingot";
          PriceIcon.gameObject.SetActive(false);
          PriceMask.gameObject.SetActive(false);
        } else if (mPrice.mCoin != 0) {
          PriceTag.text = mPrice.mCoin.ToString();
          PriceCurrency.spriteName = "UIPrice_Coin";
          PriceIcon.gameObject.SetActive(false);
          PriceMask.gameObject.SetActive(false);
        } else if (mPrice.mPetTicket != 0) {
          // Pet-ticket prices show the cost against the account's current hunt points, as "cost /
          // balance".
          PriceTag.text = mPrice.mPetTicket.ToString() + " / " + LocalUser.Instance.GetAccount().mPlayerInfo.mHuntPoint.ToString();
          PriceCurrency.spriteName = "UIPrice_HuntPoint";
          PriceIcon.gameObject.SetActive(false);
          PriceMask.gameObject.SetActive(false);
        } else if (mPrice.mBossTicket != 0) {
	  ushort bossTicket = 0;
          // A boss kind with no entry leaves bossTicket at 0, so the tag reads "cost / 0".
          LocalUser.Instance.GetBossTicket().TryGetValue(mPrice.mBossKind, out bossTicket);
          PriceTag.text = mPrice.mBossTicket.ToString() + " / " + bossTicket.ToString();
          PriceCurrency.spriteName = "UIPrice_BossTicket";
	  // The boss icon's sprite name is built from the boss's level data, and the icon and its mask
	  // appear only for boss-ticket prices.
	  DataStructure.LevelsData data = LevelsDataManager.GetData(mPrice.mBossKind);
          GameUtility.SetIconSpriteName(PriceIcon, "Icon_Boss_" + data.mResourceName);
          PriceIcon.gameObject.SetActive(true);
          PriceMask.gameObject.SetActive(true);
        }
      } else {
        PriceTag.text = "非卖品";
        PriceTag.gameObject.SetActive(true);
        PriceCurrency.gameObject.SetActive(false);
      }
    }

    // Runs last, so a title always wins over the price or level text set above.
    if (mTitle != string.Empty) {
      PriceTag.text = mTitle;
      PriceTag.gameObject.SetActive(true);
      PriceCurrency.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Updates the stored flags and the widgets that depend on them. Owned tiles hide the lock and
  /// price, and restart the tick from an empty fill. Equipped tiles also queue the splash
  /// animation, while non-equipped ones hide the splash.
  /// </summary>
  public void RefreshOwnership(bool owned, bool equipped) {
    mOwned = owned;
    mEquipped = equipped;
    if (owned) {
      Lock.gameObject.SetActive(false);
      PriceTag.gameObject.SetActive(false);

      if (equipped) {
        Status.gameObject.SetActive(true);
        Status.fillAmount = 0.0f;
        Status.spriteName = "UILogin_Tick";
        mStateMachine.PushState(StateSplashing());
      } else {
        Status.gameObject.SetActive(true);
        Status.fillAmount = 0.0f;
        Status.spriteName = "UIShop_Tick1";
        Splash.gameObject.SetActive(false);
      }

      if ((!mAutoObtainable) && (mLevel > 0)) {
        Level.text = "Lv " + mLevel;
        Level.gameObject.SetActive(true);
      }

      // The tick is queued for every owned tile, equipped or not. It fills Status.fillAmount back
      // up from the 0 set above.
      mStateMachine.PushState(StateTicking());
    } else {
      Status.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// The delegate receives the values set by the most recent RefreshOwnership or initializer.
  /// Nothing is sent when no callback was given.
  /// </summary>
  public void OnClicked() {
    if (mCallback != null) {
      mCallback(mOwned, mEquipped, mKind);
    }
  }

  /// <summary>
  /// Hides the splash, waits SplashDelay, then grows it from scale zero to one over SplashDuration.
  /// After that it waits Interval before the state finishes.
  /// </summary>
  IEnumerable StateSplashing() {
    Splash.gameObject.SetActive(false);
    yield return UtilityStates.Delay(SplashDelay);

    Splash.gameObject.SetActive(true);
    Splash.transform.localScale = Vector3.zero;
    TweenScale.Begin(Splash.gameObject, SplashDuration, Vector3.one);
    yield return UtilityStates.Delay(Interval);

  }

  /// <summary>
  /// Fills at 1/TickingDuration per second and clamps at 1. With the default 0.2 the speed is 5, so
  /// the fill completes after about 0.2 seconds of frames.
  /// </summary>
  IEnumerable StateTicking() {
    float speed = 1.0f / TickingDuration;
    float fill = 0.0f;
    while (fill < 1.0f) {
      fill += Time.deltaTime * speed;
      if (fill > 1.0f) {
        fill = 1.0f;
      }
      Status.fillAmount = fill;
      yield return StateMachine.InnerState.OnUpdate;
    }
  }

  /// <summary>
  /// Signature of the click callback passed to every Initialize variant.
  /// </summary>
  public delegate void StoreItemDelegate(bool owned, bool equipped, ushort kind);
}
