/*
 * Fills a result portrait with a name, level, avatar icon and an optional streak label. The
 * subject can be the local player, the other member of the current game room, or a level's boss.
 * Both player methods return early when the LocalUser singleton is missing. The boss view always
 * hides the streak label.
 */
using UnityEngine;

public class ResultPortrait : MonoBehaviour
{
    public UILabel Name;
    public UILabel Level;
    public UISprite Icon;
    public UILabel Steak;

    public void SetLocalInfo(short streak)
    {
        if(SingletonMonoBehavior<LocalUser>.Instance == null)
        {
            return;
        }

        DataStructure.Account account = SingletonMonoBehavior<LocalUser>.Instance.GetAccount();
        Name.text = account.mPlayerInfo.mName;
        Level.text = "Lv " + account.mPlayerInfo.mLevel;
        GameUtility.SetAccountAvatarIcon(Icon, account.mPlayerInfo.mCharacter, account.mPlayerInfo.mCharacterLevel);

        if (Steak != null)
        {
            // A positive streak shows its count. Zero or a negative value shows the negated number
            // with the streak-ended suffix, so -3 shows 3.
            if (streak > 0)
            {
                Steak.text = streak + "连胜";
            }
            else
            {
                Steak.text = (-streak) + "连胜终结";
            }
        }
    }

    public void SetOpponentInfo(bool breakSteak)
    {
        if (SingletonMonoBehavior<LocalUser>.Instance == null)
        {
            return;
        }

        DataStructure.GamePlayer player = null;
        // This keeps the member whose account ID differs from the local one. If several match, the
        // last one enumerated wins. If none match, the panel is left unchanged.
        foreach(DataStructure.GamePlayer p in LocalUser.GameRoom.GetMembers().Values)
        {
            if(p.mAccountID != SingletonMonoBehavior<LocalUser>.Instance.GetAccountID())
            {
                player = p;
            }
        }

        if (player != null)
        {
            Name.text = player.mName;
            Level.text = "lv." + player.mLevel;
            GameUtility.SetAccountAvatarIcon(Icon, player.mCharacter, player.mCharacterLevel);
            if (Steak != null)
            {
                // An unbroken streak shows the opponent's stored streak plus one, so 4 shows 5. A
                // broken streak shows the stored value with the ended suffix.
                if (!breakSteak)
                {
                    Steak.text = (player.mStreak + 1) + "连胜";
                }
                else
                {
                    Steak.text = player.mStreak + "连胜终结";
                }
            }
        }
    }

    public void SetBossInfo(ushort levels)
    {
        // For an unknown level the texts stay untouched, but the streak label is still hidden
        // below.
        DataStructure.LevelsData levelsData = LevelsDataManager.GetData(levels);
        if (levelsData != null)
        {
            Name.text = levelsData.mName;
            Level.text = "lv." + levelsData.mRequestLevel;
            GameUtility.SetIconSpriteName(Icon, "Icon_Boss_" + levelsData.mResourceName);
        }

        if (Steak != null)
        {
            Steak.gameObject.SetActive(false);
        }
    }
}
