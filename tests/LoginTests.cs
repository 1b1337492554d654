/*
 * Drives the login and registration screen of a freshly booted client and checks where each path
 * leads. Accounts are made either with Link.Create, which includes a character, or with Link.Enter
 * sending AccountCreate, which has no character. Login goes through play.LogIn or typed fields,
 * and In tests Boot.Scene. play.Boot restarts the client while the server and data folder stay, so
 * a test can check what survives a restart: the remembered name, the preferences file and existing
 * accounts.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Issue 4, through the real login screen and the stand-in server: log in, register, remember the
// account, kicked, lost connection, switch language; then the error paths of the login screen.
public class LoginTests
{
    const string Login = "UIRoot/Scroll/Login/";
    const string Create = "UIRoot/Scroll/Create/";
    /// <summary>
    /// A Run command that confirms whichever message box is open.
    /// </summary>
    const string OK = "click MessageBox(Clone)/Frame/ButtonOK";

    static bool In(string scene)
    {
        return Boot.Scene == scene;
    }

    [Fact]
    public void APlayerWithACharacterLogsInToTheLobbyWithAccountInventoryAndDistrict()
    {
        using (Play play = new Play())
        {
            uint id = Link.Create(play, "Hero");
            play.LogIn("hero");
            Assert.True(play.Until(() => In("Lobby")));
            LocalUser user = SingletonMonoBehavior<LocalUser>.Instance;
            Assert.Equal(id, user.GetAccountID());
            Assert.Equal("Hero", user.GetAccount().mPlayerInfo.mName);
            Assert.True(play.Until(() => LocalUser.District.GetAccount(id) != null));
            // A character-bearing account must load the initial male character, proven by the
            // inventory's only Character.
            Assert.Equal(Defines.InitialCharacterMaleKind, user.GetInventory().GetItems().Values.OfType<Character>().Single().GetKind());
        }
    }

    [Fact]
    public void RegisterRatesThePasswordChecksTheConfirmationAndTheNewAccountLogsInToCharacterSelect()
    {
        using (Play play = new Play())
        {
            // The login scene must be up before its buttons and fields can be used.
            Assert.True(play.Until(() => In("StarterLevel")));
            play.Run("click " + Login + "ButtonCreate");
            play.Run("type " + Create + "InputAccount newbie");
            play.Run("type " + Create + "InputPassword abcdef");
            // A letters-only password gets the weaker rating text and no second bar.
            Assert.True(play.Shows(Create + "Tips/Label", TextDataManager.GetData(50011)));
            Assert.False(play.Active(Create + "Tips/Two"));
            play.Run("type " + Create + "InputPassword abc123");
            // Letters and digits together raise the rating to the third bar and show the tick.
            Assert.True(play.Shows(Create + "Tips/Label", TextDataManager.GetData(50013)));
            Assert.True(play.Active(Create + "Tips/Three") && play.Active(Create + "TickPassword"));
            play.Run("type " + Create + "InputConfirmed abc123");
            Assert.True(play.Active(Create + "TickPasswordConfirmed"));
            play.Run("click " + Create + "ButtonCreate");
            // A new account has no character, so registration logs straight in to character
            // selection.
            Assert.True(play.Until(() => In("CharacterSelect")));

            play.Boot();
            play.LogIn("newbie", "abc123");
            Assert.True(play.Until(() => In("CharacterSelect")));
            // Logging in again with the same credentials also goes to character selection, at
            // level 0.
            Assert.Equal(0, SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel);
        }
    }

    [Fact]
    public void TheRememberedAccountIsFilledInOnTheNextStartUntilTheToggleIsTurnedOff()
    {
        using (Play play = new Play())
        {
            // The account is created over its own link, which Dispose then closes, before the
            // screen logs in.
            Link.Enter(play, UserMessage.AccountCreate, "keeper", "secret").Dispose();
            play.LogIn("keeper", "secret");
            Assert.True(play.Until(() => In("CharacterSelect")));

            play.Boot();
            Assert.True(play.Until(() => In("StarterLevel")));
            Assert.True(play.Shows(Login + "InputAccount/Label", "keeper"));
            // The password is never kept: its field starts empty and the preferences don't hold it.
            Assert.True(play.Shows(Login + "InputPassword/Label", ""));
            // The preferences are kept as PlayerPrefs.txt under the test's data path, which allows
            // this check.
            Assert.DoesNotContain("secret", File.ReadAllText(Path.Combine(play.DataPath, "PlayerPrefs.txt")));
            Assert.True(Commands.Find(Login + "ToggleMemorizeAccount").GetComponent<UIToggle>().value);
            // Turning the toggle off before this login is what makes the next start blank.
            play.Run("click " + Login + "ToggleMemorizeAccount");
            play.Run("type " + Login + "InputPassword secret");
            play.Run("click " + Login + "ButtonLogin");
            Assert.True(play.Until(() => In("CharacterSelect")));

            play.Boot();
            Assert.True(play.Until(() => In("StarterLevel")));
            Assert.True(play.Shows(Login + "InputAccount/Label", ""));
            Assert.True(play.Shows(Login + "InputPassword/Label", ""));
            Assert.False(Commands.Find(Login + "ToggleMemorizeAccount").GetComponent<UIToggle>().value);
        }
    }

    [Fact]
    public void ASecondLogInElsewhereKicksThePlayerBackToTheLoginScreenAndTheNextLogInShowsEachRequestOnce()
    {
        using (Play play = new Play())
        {
            uint pal = Link.Create(play, "Pal"), fan = Link.Create(play, "Fan");
            Link.Create(play, "Hero");
            // Pal and Fan each hold one request direction, so the badge and the request panel have
            // something to show after relogin.
            play.Server.Change("hero", a => { a.Contacts[pal] = Defines.ContactStatus.Requester; a.Contacts[fan] = Defines.ContactStatus.Requestee; });
            play.LogIn("hero");
            Assert.True(play.Until(() => In("Lobby")));
            // A second login with the same name over another link kicks the client. The using
            // keeps that link open while the kick message is handled.
            using (Link.Enter(play, UserMessage.AccountLogin, "hero", "pw"))
            {
                Assert.True(play.Until(() => play.Shows("MessageBox(Clone)/Frame/Content", "帐号在另一位置登录，你已经被踢下线。")));
                play.Run(OK);
                Assert.True(play.Until(() => In("StarterLevel")));
            }
            // Logging in again must not add the first session's requests a second time.
            play.Lobby("hero");
            play.Run("click UIRoot/Leaderboard/ToggleFriends");
            Assert.True(play.Until(() => play.Shows("UIRoot/Leaderboard/ButtonAddFriends/NewFriendRequest", "1")));
            play.Run("click UIRoot/Leaderboard/ButtonAddFriends");
            Assert.True(play.Until(() => play.Look().Any(line => line.EndsWith("Request(Clone)/Name: Pal"))));
            // Single fails on a duplicate, so each request row must appear exactly once.
            Assert.Single(play.Look(), line => line.Contains("/Request(Clone)") && line.EndsWith("/Name: Pal"));
            Assert.Single(play.Look(), line => line.Contains("/Request(Clone)") && line.EndsWith("/Name: Fan"));
        }
    }

    [Fact]
    public void LosingTheForwardServerClearsTheUserAndOKReturnsToTheLoginScreen()
    {
        using (Play play = new Play())
        {
            uint id = Link.Create(play, "Hero");
            play.LogIn("hero");
            // The wait also covers the district loading, so the clearing checked below can be
            // seen.
            Assert.True(play.Until(() => In("Lobby") && LocalUser.District.GetAccount(id) != null));
            // Stopping the server drops the connection. The client must empty its district and
            // inventory before OK is pressed.
            play.Server.Stop();
            Assert.True(play.Until(() => play.Shows("MessageBox(Clone)/Frame/Content", "和服务器失去连接。")));
            Assert.Empty(LocalUser.District.GetAccounts());
            Assert.Empty(SingletonMonoBehavior<LocalUser>.Instance.GetInventory().GetItems());
            play.Run(OK);
            Assert.True(play.Until(() => In("StarterLevel")));
        }
    }

    [Fact]
    public void ThePopupListOffersTheLanguageOfTheTextsAndChoosingItSetsTheLanguage()
    {
        // Localization.language is static and would carry over into other tests, so finally resets
        // it even when an assertion fails.
        try
        {
            using (Play play = new Play())
            {
                Assert.True(play.Until(() => In("StarterLevel")));
                Assert.True(play.Shows("UIRoot/Language", ""));
                // Run returns an error text for an option the list lacks, and an empty string when
                // it succeeds.
                Assert.Equal("no item English in UIRoot/Language", play.Run("type UIRoot/Language English"));
                Assert.Equal("", play.Run("type UIRoot/Language Chinese"));
                Assert.True(play.Shows("UIRoot/Language", "Chinese"));
                Assert.Equal("Chinese", Localization.language);
            }
        }
        finally
        {
            Localization.language = null;
        }
    }

    [Fact]
    public void AnUnknownNameOrAWrongPasswordShowsItsErrorAndLeavesTheButtonUsable()
    {
        using (Play play = new Play())
        {
            // Only "known" exists, so "nobody" fails on the name and "known" then fails on the
            // password.
            Link.Enter(play, UserMessage.AccountCreate, "known", "right").Dispose();
            play.LogIn("nobody", "right");
            Assert.True(play.Until(() => play.Active(Login + "ErrorLoginName")));
            Assert.True(play.Shows(Login + "ErrorLoginName/Label", TextDataManager.GetData(50007)));
            play.Run("type " + Login + "InputAccount known");
            // Typing into the account field hides the name error at once.
            Assert.False(play.Active(Login + "ErrorLoginName"));

            play.Run("type " + Login + "InputPassword wrong");
            play.Run("click " + Login + "ButtonLogin");
            Assert.True(play.Until(() => play.Active(Login + "ErrorLoginPassword")));
            Assert.True(play.Shows(Login + "ErrorLoginPassword/Label", TextDataManager.GetData(50008)));
            // After a failed login the button stays enabled for another try.
            Assert.True(Commands.Find(Login + "ButtonLogin").GetComponent<UIButtonRumble>().isEnabled);
            Assert.True(In("StarterLevel"));
        }
    }

    [Fact]
    public void AWrongCharacterOrAMismatchedConfirmationSendsNothingAndATakenNameIsShown()
    {
        using (Play play = new Play())
        {
            Link.Enter(play, UserMessage.AccountCreate, "taken", "pw").Dispose();
            Assert.True(play.Until(() => In("StarterLevel")));
            play.Run("type " + Create + "InputAccount taken");
            // A character that is neither letter nor digit is an error, not a strong password.
            play.Run("type " + Create + "InputPassword abc!23");
            // The "!" shows the password error and hides the tick.
            Assert.True(play.Active(Create + "ErrorPassword") && !play.Active(Create + "TickPassword"));
            play.Run("type " + Create + "InputConfirmed abc!23");
            play.Run("click " + Create + "ButtonCreate");
            // The login connection was never enabled, so nothing was sent for the invalid
            // password.
            Assert.False(NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Login).enabled);

            play.Run("type " + Create + "InputPassword abc123");
            play.Run("type " + Create + "InputConfirmed abc124");
            // The confirmation differs by one character, so the screen refuses before sending.
            play.Run("click " + Create + "ButtonCreate");
            Assert.True(play.Shows(Create + "ErrorPasswordConfirmed/Label", TextDataManager.GetData(50014)));
            Assert.False(NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Login).enabled);

            play.Run("type " + Create + "InputConfirmed abc123");
            play.Run("click " + Create + "ButtonCreate");
            // The name is already taken on the server, so this error comes back from the server,
            // not from the screen's own checks.
            Assert.True(play.Until(() => play.Active(Create + "ErrorName")));
            Assert.True(play.Shows(Create + "ErrorName/Label", TextDataManager.GetData(50015)));
            Assert.True(In("StarterLevel"));
        }
    }
}
