using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

// Issue 4, through the real login screen and the stand-in server: log in, register, remember the
// account, kicked, lost connection, switch language; then the error paths of the login screen.
public class LoginTests
{
    const string Login = "UIRoot/Scroll/Login/";
    const string Create = "UIRoot/Scroll/Create/";
    const string OK = "click MessageBox(Clone)/Frame/ButtonOK";

    // A plain connection speaking the protocol with the game's NetPacket (a second player).
    sealed class Link : IDisposable
    {
        readonly Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        readonly BinaryReader mReader;
        public uint Id;

        public Link(int port)
        {
            mSocket.ReceiveTimeout = 10000;
            mSocket.Connect("127.0.0.1", port);
            mReader = new BinaryReader(new NetworkStream(mSocket));
        }

        public void Send(UserMessage id, params object[] values)
        {
            NetPacket packet = new NetPacket();
            packet.Push((ushort)id);
            foreach (object value in values)
            {
                if (value is ushort) packet.Push((ushort)value);
                else if (value is uint) packet.Push((uint)value);
                else packet.Push((string)value);
            }
            packet.UpdateHeader();
            mSocket.Send(packet.Base, 0, packet.Size, SocketFlags.None);
        }

        // The body of the next message with this id (others are skipped).
        public BinaryReader Read(UserMessage id)
        {
            while (true)
            {
                BinaryReader body = new BinaryReader(new MemoryStream(mReader.ReadBytes(mReader.ReadUInt16() - 2)));
                if (body.ReadUInt16() == (ushort)id)
                {
                    return body;
                }
            }
        }

        public void Dispose()
        {
            mSocket.Close();
        }
    }

    // Logs in (or creates) an account on the login port, then opens the forward link with
    // AccountLoadBasics, as the client does; returns that link.
    static Link Enter(Play play, UserMessage how, string account, string password)
    {
        uint id;
        int port;
        using (Link login = new Link(play.LoginPort))
        {
            login.Send(how, account, password);
            BinaryReader transmit = login.Read(UserMessage.AccountTransmit);
            id = transmit.ReadUInt32();
            transmit.ReadBytes(transmit.ReadUInt16());
            port = transmit.ReadInt32();
        }
        Link forward = new Link(port) { Id = id };
        forward.Send(UserMessage.AccountLoadBasics, id);
        forward.Read(UserMessage.AccountLoadBasics);
        return forward;
    }

    // A player with a character: a new account, then InitCharacterSelect on the forward link.
    static uint Hero(Play play)
    {
        using (Link forward = Enter(play, UserMessage.AccountCreate, "hero", "pw1"))
        {
            forward.Send(UserMessage.InitCharacterSelect, Defines.InitialCharacterMaleKind, "Hero");
            Assert.Equal((ushort)ErrorCode.Succeeded, forward.Read(UserMessage.InitCharacterSelect).ReadUInt16());
            return forward.Id;
        }
    }

    static bool In(string scene)
    {
        return Boot.Scene == scene;
    }

    static void LogIn(Play play, string account, string password)
    {
        Assert.True(play.Until(() => In("StarterLevel")));
        play.Run("type " + Login + "InputAccount " + account);
        play.Run("type " + Login + "InputPassword " + password);
        play.Run("click " + Login + "ButtonLogin");
    }

    static bool Shows(Play play, string path, string text)
    {
        return play.Run("look").Split('\n').Contains(path + ": " + text);
    }

    static bool Active(string path)
    {
        return Commands.Find(path) != null;
    }

    [Fact]
    public void APlayerWithACharacterLogsInToTheLobbyWithAccountInventoryAndDistrict()
    {
        using (Play play = new Play())
        {
            uint id = Hero(play);
            LogIn(play, "hero", "pw1");
            Assert.True(play.Until(() => In("Lobby")));
            LocalUser user = SingletonMonoBehavior<LocalUser>.Instance;
            Assert.Equal(id, user.GetAccountID());
            Assert.Equal("Hero", user.GetAccount().mPlayerInfo.mName);
            Assert.True(play.Until(() => LocalUser.District.GetAccount(id) != null));
            Assert.Equal(Defines.InitialCharacterMaleKind, user.GetInventory().GetItems().Values.OfType<Character>().Single().GetKind());
        }
    }

    [Fact]
    public void RegisterRatesThePasswordChecksTheConfirmationAndTheNewAccountLogsInToCharacterSelect()
    {
        using (Play play = new Play())
        {
            Assert.True(play.Until(() => In("StarterLevel")));
            play.Run("click " + Login + "ButtonCreate");
            play.Run("type " + Create + "InputAccount newbie");
            play.Run("type " + Create + "InputPassword abcdef");
            Assert.True(Shows(play, Create + "Tips/Label", TextDataManager.GetData(50011)));
            Assert.False(Active(Create + "Tips/Two"));
            play.Run("type " + Create + "InputPassword abc123");
            Assert.True(Shows(play, Create + "Tips/Label", TextDataManager.GetData(50013)));
            Assert.True(Active(Create + "Tips/Three") && Active(Create + "TickPassword"));
            play.Run("type " + Create + "InputConfirmed abc123");
            Assert.True(Active(Create + "TickPasswordConfirmed"));
            play.Run("click " + Create + "ButtonCreate");
            Assert.True(play.Until(() => In("CharacterSelect")));

            play.Boot();
            LogIn(play, "newbie", "abc123");
            Assert.True(play.Until(() => In("CharacterSelect")));
            Assert.Equal(0, SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel);
        }
    }

    [Fact]
    public void TheRememberedAccountIsFilledInOnTheNextStartUntilTheToggleIsTurnedOff()
    {
        using (Play play = new Play())
        {
            Enter(play, UserMessage.AccountCreate, "keeper", "secret").Dispose();
            LogIn(play, "keeper", "secret");
            Assert.True(play.Until(() => In("CharacterSelect")));

            play.Boot();
            Assert.True(play.Until(() => In("StarterLevel")));
            Assert.True(Shows(play, Login + "InputAccount/Label", "keeper"));
            Assert.True(Shows(play, Login + "InputPassword/Label", "secret"));
            Assert.True(Commands.Find(Login + "ToggleMemorizeAccount").GetComponent<UIToggle>().value);
            play.Run("click " + Login + "ToggleMemorizeAccount");
            play.Run("click " + Login + "ButtonLogin");
            Assert.True(play.Until(() => In("CharacterSelect")));

            play.Boot();
            Assert.True(play.Until(() => In("StarterLevel")));
            Assert.True(Shows(play, Login + "InputAccount/Label", ""));
            Assert.True(Shows(play, Login + "InputPassword/Label", ""));
            Assert.False(Commands.Find(Login + "ToggleMemorizeAccount").GetComponent<UIToggle>().value);
        }
    }

    [Fact]
    public void ASecondLogInElsewhereKicksThePlayerBackToTheLoginScreen()
    {
        using (Play play = new Play())
        {
            Hero(play);
            LogIn(play, "hero", "pw1");
            Assert.True(play.Until(() => In("Lobby")));
            using (Enter(play, UserMessage.AccountLogin, "hero", "pw1"))
            {
                Assert.True(play.Until(() => Shows(play, "MessageBox(Clone)/Frame/Content", "帐号在另一位置登录，你已经被踢下线。")));
                play.Run(OK);
                Assert.True(play.Until(() => In("StarterLevel")));
            }
        }
    }

    [Fact]
    public void LosingTheForwardServerClearsTheUserAndOKReturnsToTheLoginScreen()
    {
        using (Play play = new Play())
        {
            uint id = Hero(play);
            LogIn(play, "hero", "pw1");
            Assert.True(play.Until(() => In("Lobby") && LocalUser.District.GetAccount(id) != null));
            play.Server.Stop();
            Assert.True(play.Until(() => Shows(play, "MessageBox(Clone)/Frame/Content", "和服务器失去连接。")));
            Assert.Empty(LocalUser.District.GetAccounts());
            Assert.Empty(SingletonMonoBehavior<LocalUser>.Instance.GetInventory().GetItems());
            play.Run(OK);
            Assert.True(play.Until(() => In("StarterLevel")));
        }
    }

    [Fact]
    public void ThePopupListOffersTheKnownLanguagesAndChoosingOneSwitchesTheLanguage()
    {
        Localization.knownLanguages = new[] { "Chinese", "English" };
        Localization.language = "Chinese";
        try
        {
            using (Play play = new Play())
            {
                Assert.True(play.Until(() => In("StarterLevel")));
                play.Run("look");
                UIPopupList list = Commands.Find("UIRoot/Language").GetComponent<UIPopupList>();
                Assert.Equal(Localization.knownLanguages, list.items);
                Assert.Equal("Chinese", list.value);
                list.value = "English";
                Assert.Equal("English", Localization.language);
            }
        }
        finally
        {
            Localization.knownLanguages = null;
            Localization.language = null;
        }
    }

    [Fact]
    public void AnUnknownNameOrAWrongPasswordShowsItsErrorAndLeavesTheButtonUsable()
    {
        using (Play play = new Play())
        {
            Enter(play, UserMessage.AccountCreate, "known", "right").Dispose();
            LogIn(play, "nobody", "right");
            Assert.True(play.Until(() => Active(Login + "ErrorLoginName")));
            Assert.True(Shows(play, Login + "ErrorLoginName/Label", TextDataManager.GetData(50007)));
            play.Run("type " + Login + "InputAccount known");
            Assert.False(Active(Login + "ErrorLoginName"));

            play.Run("type " + Login + "InputPassword wrong");
            play.Run("click " + Login + "ButtonLogin");
            Assert.True(play.Until(() => Active(Login + "ErrorLoginPassword")));
            Assert.True(Shows(play, Login + "ErrorLoginPassword/Label", TextDataManager.GetData(50008)));
            Assert.True(Commands.Find(Login + "ButtonLogin").GetComponent<UIButtonRumble>().isEnabled);
            Assert.True(In("StarterLevel"));
        }
    }

    [Fact]
    public void AMismatchedConfirmationSendsNothingAndATakenNameIsShown()
    {
        using (Play play = new Play())
        {
            Enter(play, UserMessage.AccountCreate, "taken", "pw").Dispose();
            Assert.True(play.Until(() => In("StarterLevel")));
            play.Run("type " + Create + "InputAccount taken");
            play.Run("type " + Create + "InputPassword abc123");
            play.Run("type " + Create + "InputConfirmed abc124");
            play.Run("click " + Create + "ButtonCreate");
            Assert.True(Shows(play, Create + "ErrorPasswordConfirmed/Label", TextDataManager.GetData(50014)));
            Assert.False(NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Login).enabled);

            play.Run("type " + Create + "InputConfirmed abc123");
            play.Run("click " + Create + "ButtonCreate");
            Assert.True(play.Until(() => Active(Create + "ErrorName")));
            Assert.True(Shows(play, Create + "ErrorName/Label", TextDataManager.GetData(50015)));
            Assert.True(In("StarterLevel"));
        }
    }
}
