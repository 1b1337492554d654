/*
 * Fills one leaderboard row with an account's name, points, level, rank and avatar icon, and keeps
 * the account so that a click opens its details window; a row that was never initialized ignores
 * clicks.
 */
using UnityEngine;

public class AccountListItem : MonoBehaviour
{
  public UILabel              Order;
  public UILabel              Name;
  public UILabel              Points;
  public UILabel              Level;
  public UISprite             Avatar;

  DataStructure.AccountGeneralInfo mAccount;

  public void Initialize(DataStructure.AccountGeneralInfo account, int order)
  {
    Name.text = account.mName;
    Points.text = account.mPoints.ToString();
    Level.text = "Lv " + account.mLevel;
    Order.text = order.ToString();
    GameUtility.SetAccountAvatarIcon(Avatar, account.mCharacter, account.mCharacterLevel);

    mAccount = account;
  }

  public void OnClicked()
  {
    if(mAccount != null) AccountDetails.ShowAsDistrictMember(mAccount);
  }
}
