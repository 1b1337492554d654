/*
 * Shows one unlockable reward icon as a character, a weapon or a skill, and records which kind it
 * is. Each Initialize method sets the icon, the lock, the level label and the asteroid markers for
 * its kind. The getters report the stored type, weapon kind, level and lock state.
 */
using UnityEngine;

public class UnlockableDisplay : MonoBehaviour {
  public UISprite Icon;
  public UILabel Level;
  public UISprite Lock;
  public UISprite[] Asteriods;
  private enum Type {
    Character,
    Weapon,
    Skill
  };
  private ushort mWeaponKind;
  private int mLevel;
  private bool mLocked;
  private Type mType;

  /// <summary>
  /// A locked character shows its level; an unlocked one shows a fixed unlocked label. Only the
  /// first asteroid marker is hidden.
  /// </summary>
  public void InitializeCharacter(string spriteName, int level, bool locked) {
    mLevel = level;
    mLocked = locked;
    GameUtility.SetIconSpriteName(Icon, spriteName);
    Level.gameObject.SetActive(true);

    if (mLocked) {
      Level.text = "Lv." + level;
    } else {
      Level.text = "已解锁";
    }

    Lock.gameObject.SetActive(locked);
    Asteriods[0].gameObject.SetActive(false);
    mType = Type.Character;
  }

  /// <summary>
  /// Shows the first asteroid markers up to the given count and hides the rest up to index 2. For
  /// example, 1 shows marker 0 and hides markers 1 and 2.
  /// </summary>
  public void InitializeWeapon(string spriteName, ushort kind, short asteroid) {
    mWeaponKind = kind;
    GameUtility.SetIconSpriteName(Icon, spriteName);
    Lock.gameObject.SetActive(false);
    Level.gameObject.SetActive(false);
    int index = 0;
    for (; index < asteroid; ++index) {
      Asteriods[index].gameObject.SetActive(true);
    }
    for (; index < 3; ++index) {
      Asteriods[index].gameObject.SetActive(false);
    }
    mType = Type.Weapon;
  }

  public void InitializeSkill(string spriteName) {
    GameUtility.SetIconSpriteName(Icon, spriteName);
    Lock.gameObject.SetActive(false);
    Level.gameObject.SetActive(false);
    Asteriods[0].gameObject.SetActive(false);
    mType = Type.Skill;
  }

  public bool IsWeapon() {
    return mType == Type.Weapon;
  }

  public ushort GetWeapon() {
    return mWeaponKind;
  }

  public bool IsCharacter() {
    return mType == Type.Character;
  }

  /// <summary>
  /// Only InitializeCharacter sets mLevel and mLocked, so for other types these getters return the
  /// values left from earlier calls, or their defaults.
  /// </summary>
  public int GetLevel() {
    return mLevel;
  }

  public bool GetLocked() {
    return mLocked;
  }
}
