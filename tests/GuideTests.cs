/*
 * Drives character select and the guided tutorial end to end with Play's text commands (click,
 * type, hold, slide, release, axis) and its polling Until, asserting on scene names, shown texts
 * and the local account. The helpers chain in order: NewAccount leaves the client on
 * CharacterSelect, Choose picks a card and name and waits for the Game scene, Boards reads and
 * dismisses hints, and Shoot and Pan act on the charge bar and the camera. Each test builds its
 * own Play inside a using block and disposes it at the end.
 */
using System;
using UnityEngine;
using Xunit;

// Issue 5, through the real screens and the stand-in server: choose a character, then the tutorial
// lesson by lesson to the lobby; then the branches (name taken, no card chosen, a half-drawn shot).
public class GuideTests
{
    /// <summary>
    /// Object paths that Play commands and Commands.Find take; Window ends with a slash so a child
    /// name can be appended directly.
    /// </summary>
    const string Window = "UIRoot/CharacterSelect/Window/";
    const string Board = "UIRoot/Guideboard/Board";
    const string Charge = "UIRoot/Game/ChargeBar/Charge/Foreground";

    // A new account made on the login screen, on CharacterSelect.
    static void NewAccount(Play play, string account)
    {
        Assert.True(play.Until(() => Boot.Scene == "StarterLevel"));
        play.Run("click UIRoot/Scroll/Login/ButtonCreate");
        // Password and confirmation are the same value so the create step can succeed; only the
        // account name varies between calls.
        play.Run("type UIRoot/Scroll/Create/InputAccount " + account);
        play.Run("type UIRoot/Scroll/Create/InputPassword abc123");
        play.Run("type UIRoot/Scroll/Create/InputConfirmed abc123");
        play.Run("click UIRoot/Scroll/Create/ButtonCreate");
        Assert.True(play.Until(() => Boot.Scene == "CharacterSelect"));
    }

    // Card and name chosen, confirmed; true when the tutorial starts.
    static bool Choose(Play play, string card, string name, float seconds = 20f)
    {
        play.Run("click " + Window + card);
        play.Run("type " + Window + "InputName " + name);
        play.Run("click " + Window + "ButtonConfirm");
        // Until returns false when its time runs out, so callers can assert either outcome; tests
        // that expect a refusal pass a short wait such as 1 s.
        return play.Until(() => Boot.Scene == "Game", seconds);
    }

    // Each hint in turn, read and clicked away.
    static void Boards(Play play, params ushort[] texts)
    {
        foreach (ushort text in texts)
        {
            // Each hint must show its exact TextDataManager text before its board is clicked, so
            // the ids passed must be in the order the tutorial shows them; a missing or reordered
            // hint makes Until time out and the assert fail.
            Assert.True(play.Until(() => play.Shows(Board + "/Background/Text", TextDataManager.GetData(text))));
            play.Run("click " + Board);
        }
    }

    // Draws the bow for that long (4 s draws it fully) and lets go; skill: the arrow slider is
    // pulled through first, and the touch goes on to the charge bar.
    static void Shoot(Play play, float seconds, bool skill = false)
    {
        // Run returns an empty string when the command went through, as the asserts on hold and
        // release check; a refused command returns a message instead.
        Assert.True(play.Until(() => Commands.Find(Charge) != null));
        Assert.Equal("", play.Run(skill ? "hold UIRoot/Game/ChargeBar/ArrowBar/ArrowFrame" : "hold " + Charge));
        // A skill shot starts its hold on the arrow frame, and the first slide must bring up the
        // charge halo; the second slide, done for both kinds, goes on along the charge bar.
        if (skill)
        {
            play.Run("slide 1");
            Assert.NotNull(Commands.Find("UIRoot/Game/ChargeBar/Charge/Halo"));
        }
        play.Run("slide 1");
        // The draw is timed in game time: Until runs frames until Time.time passes the end, and
        // its result is ignored because it serves only as a wait. Tests use 4.5 s for a full draw
        // and 1 or 1.5 s for partial ones.
        float end = Time.time + seconds;
        play.Until(() => Time.time > end);
        Assert.Equal("", play.Run("release"));
    }

    // Holds the pan axis until the camera's offset (-1 to 1) passes the mark.
    static void Pan(Play play, string axis, Func<float, bool> reached)
    {
        // The axis is set through Play but zeroed through Commands.Run directly, so later steps
        // start with the axis back at rest.
        play.Run("axis Horizontal " + axis);
        Assert.True(play.Until(() => reached(Guide.Instance.Camera.GetOffsetPercent().x)));
        Commands.Run("axis Horizontal 0");
    }

    /// <summary>
    /// Shared start for the tutorial tests: the male card with the name Hero, then the first seven
    /// hints, leaving the client at the first shot.
    /// </summary>
    static void ToTheFirstShot(Play play)
    {
        NewAccount(play, "archer");
        Assert.True(Choose(play, "PanelMale", "Hero"));
        Boards(play, 50400, 50401, 50402, 50403, 50404, 50405, 50406);
    }

    [Fact]
    public void TheChosenCardAndNameMakeTheCharacterAndStartTheTutorial()
    {
        using (Play play = new Play())
        {
            NewAccount(play, "newbie");
            play.Run("click " + Window + "PanelFemale");
            // Clicking a card gives it the clicked look with its fly-in, and clicking the other
            // card reverts the first, so only one card is chosen at a time.
            Assert.NotNull(Commands.Find(Window + "PanelFemale/Clicked/FlyIn"));
            Assert.Null(Commands.Find(Window + "PanelFemale/Unclicked"));
            play.Run("click " + Window + "PanelMale");
            Assert.Null(Commands.Find(Window + "PanelFemale/Clicked/FlyIn"));
            Assert.NotNull(Commands.Find(Window + "PanelFemale/Unclicked"));
            Assert.NotNull(Commands.Find(Window + "PanelMale/Clicked/FlyIn"));
            play.Run("click " + Window + "ButtonConfirm");
            // Confirm with a card but no name typed must not leave CharacterSelect; 1 s is long
            // enough to see the scene stay.
            Assert.False(play.Until(() => Boot.Scene != "CharacterSelect", 1f));

            Assert.True(Choose(play, "PanelMale", "Hero"));
            // The created character is read back from the local account: the typed name, starting
            // level 1 and the male kind from Defines.
            DataStructure.Account.PlayerInfo info = SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo;
            Assert.Equal("Hero", info.mName);
            Assert.Equal(1, info.mLevel);
            Assert.Equal(Defines.InitialCharacterMaleKind, info.mCharacter);
            // This Game scene runs under Guide with no Game component, and the hint board
            // appearing shows the first lesson has begun.
            Assert.True(play.Until(() => Guide.Instance.enabled && Commands.Find("UIRoot/Game").GetComponent<Game>() == null));
            Assert.True(play.Until(() => Commands.Find(Board) != null));
        }
    }

    [Fact]
    public void TheTutorialGoesThroughEveryLessonToTheLobby()
    {
        using (Play play = new Play())
        {
            ToTheFirstShot(play);
            // A full first shot passes the aiming lesson and goes straight to hint 50408; the
            // half-drawn test sees 50407 first.
            Shoot(play, 4.5f);
            Boards(play, 50408);
            Shoot(play, 4.5f, true);
            Boards(play, 50409, 50410, 50411);
            // Move hints show on a separate Move panel and are not clicked away; each ends only
            // when the camera has been panned.
            Assert.True(play.Until(() => play.Shows("UIRoot/Guideboard/Move/Text", TextDataManager.GetData(50412))));
            // Axis -1 drives the offset toward +1, so this pan stops at 0.99 and the next one
            // (axis 1) at -0.99; the last pan stops near the centre, once above -0.03.
            Pan(play, "-1", x => x >= .99f);
            Boards(play, 50414);
            Assert.True(play.Until(() => play.Shows("UIRoot/Guideboard/Move/Text", TextDataManager.GetData(50413))));
            Pan(play, "1", x => x <= -.99f);
            Boards(play, 50415, 50416, 50417);
            Pan(play, "-1", x => x > -.03f);
            // After the full shots before it, a half-drawn one is weak and leaves the enemy alive.
            Shoot(play, 1.5f);
            Assert.False(play.Until(() => !Guide.Instance.GetEnemy().IsAlive(), 1f));
            Shoot(play, 4.5f);
            Assert.True(play.Until(() => !Guide.Instance.GetEnemy().IsAlive()));
            Boards(play, 50418, 50419);
            Assert.True(play.Until(() => Boot.Scene == "Lobby"));
            // Checks that Time.timeScale is back to 1 once the lobby is reached.
            Assert.Equal(1f, Time.timeScale);
        }
    }

    [Fact]
    public void ANameTakenByAnotherPlayerShowsItsBoxAndStays()
    {
        using (Play play = new Play())
        {
            NewAccount(play, "first");
            Assert.True(Choose(play, "PanelMale", "Hero"));
            // Boots the client again so a second account can be made from the login screen while
            // the first one's name stays taken.
            play.Boot();
            NewAccount(play, "second");
            // Same name on a different card: Choose must not reach Game within 1 s, and level 0 on
            // the account shows no character was made.
            Assert.False(Choose(play, "PanelFemale", "Hero", 1f));
            Assert.True(play.Shows("MessageBox(Clone)/Frame/Content", "此名字已被使用。"));
            Assert.Equal(0, SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel);
        }
    }

    [Fact]
    public void WithNeitherCardChosenNothingIsSentUntilOneIs()
    {
        using (Play play = new Play())
        {
            NewAccount(play, "undecided");
            play.Run("type " + Window + "InputName Heroine");
            play.Run("click " + Window + "ButtonConfirm");
            // Without a card chosen the confirm sends nothing; picking the female card afterwards
            // is enough, as the typed name is kept.
            Assert.False(play.Until(() => Boot.Scene != "CharacterSelect", 1f));
            play.Run("click " + Window + "PanelFemale");
            play.Run("click " + Window + "ButtonConfirm");
            Assert.True(play.Until(() => Boot.Scene == "Game"));
            Assert.Equal(Defines.InitialCharacterFemaleKind, SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mCharacter);
        }
    }

    [Fact]
    public void AShotThatIsNotFullyDrawnRepeatsTheAimingLesson()
    {
        using (Play play = new Play())
        {
            ToTheFirstShot(play);
            // 1 s is under the full 4 s draw, so hint 50407 appears and the aiming lesson runs
            // again; a full shot after it then reaches 50408.
            Shoot(play, 1f);
            Boards(play, 50407);
            Shoot(play, 4.5f);
            Boards(play, 50408);
        }
    }
}
