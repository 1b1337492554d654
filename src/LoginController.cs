/*
 * Drives the login scene's two panels, one for logging in and one for creating an account, through
 * the login server proxy, then hands the session to the forward server. The login and create
 * buttons open the login proxy and send their request once it is connected. An AccountTransmit
 * reply saves or removes the remembered account, closes the login proxy, reads the forward
 * server's address and connects there. An error reply shows the matching field error instead. On
 * the forward connection the account basics are requested, and their reply picks the next level.
 * Password fields are checked when they lose focus, and that check sets the flags that gate
 * account creation.
 */
using UnityEngine;
using System.Text;

public class LoginController : MonoBehaviour {

	public UIScrollView Scroll;
	public GameObject Login;
	public GameObject Create;
	public UIInput InputFieldLoginAccount;
	public UIInput InputFieldLoginPassword;
	public UIInput InputFieldCreateAccount;
	public UIInput InputFieldCreatePassword;
	public UIInput InputConfirmed;
	public UIToggle ToggleMemorizeAccount;

	public UIButtonRumble ButtonLogin;
	
	public GameObject ErrorName;
	public GameObject ErrorPassword;
	public GameObject ErrorPasswordConfirmed;
	
	public GameObject TickName;
	public GameObject TickPassword;
	public GameObject TickPasswordConfirmed;
	
	public GameObject ErrorLoginName;
	public GameObject ErrorLoginPassword;
	
	/// <summary>
	/// Set only by OnPasswordConfirmed, and only when both password fields match. Every call of
	/// that method clears it first, and OnButtonCreate requires it.
	/// </summary>
	private bool passwordValidateFlag = false;

	private enum NameValiadted {
		Name_TooShort = 0,
		Name_WrongChar = 1,
		Name_Validated = 2,
	}
	
	private enum PasswordValidated {
		PW_TooShort = 0,
		PW_WrongChar = 1,
		PW_Weak = 2,
		PW_Medium = 3,
		PW_Strong = 4,
	}
	/// <summary>
	/// Strength result of the last PasswordCheck. It keeps its default, PW_TooShort, until a check
	/// runs, and OnButtonCreate refuses only PW_WrongChar.
	/// </summary>
	private PasswordValidated mPW;
	
	public GameObject mTips;

	public LevelIntro LevelIntro;
	
	void Start ()
	{
		mLoginServer = SingletonMonoBehavior<NetworkManager>.Instance
			.GetServerProxyManager(NetDefines.ServerType.Login);

		// Subscribe message handler
		if (mLoginServer != null)
		{
			// InputHandler delagate
			mLoginServer.Subscribe(UserMessage.AccountTransmit, OnMsgAccountTransmit);
			// The proxy holds one handler per message id, so these calls replace any handler
			// another component set for the same ids. Replies to both the login and the create
			// request go to OnMsgError, which reads an error code; a successful login arrives as
			// AccountTransmit instead.
			mLoginServer.Subscribe(UserMessage.AccountLogin, OnMsgError);
			mLoginServer.Subscribe(UserMessage.AccountCreate, OnMsgError);
		}

		// These listeners fire when focus is gained (state true) and when it is lost (state
		// false). The handlers below validate only when focus is lost.
		InputFieldCreateAccount.GetComponent<UIEventListener>().onSelect = OnAccountSelectChange;
		InputFieldCreatePassword.GetComponent<UIEventListener>().onSelect = OnPasswordSelectChange;
		InputConfirmed.GetComponent<UIEventListener>().onSelect = OnPasswordConfirmed;

		mTips.SetActive(false);
		passwordValidateFlag = false;

		// The memorized account name. The password is not kept (a login removes a copy that an
		// earlier build kept).
		string str = PlayerPrefs.GetString ("account");
		if (str != null)
			InputFieldLoginAccount.value = str;
		
		str = PlayerPrefs.GetString ("password");
		if (str != null)
			InputFieldLoginPassword.value = str;

		// The stored flag is inverted: 0 means remember. PlayerPrefs.GetInt reads a missing key as
		// 0, so by default the account is remembered. OnToggleMemorizeAccount writes the same
		// encoding.
		if (PlayerPrefs.GetInt("memorize_account") == 0)
		{
			ToggleMemorizeAccount.value = true;
			mMemorizeAccount = true;
		}
		else
		{
			ToggleMemorizeAccount.value = false;
			mMemorizeAccount = false;
		}
	}

	/// <summary>
	/// The handler delegates are stored in the proxy's table, which would otherwise keep pointing
	/// at this component after it is destroyed.
	/// </summary>
	void OnDestroy()
	{
		// Unsubscribe message handler
		if (mLoginServer != null)
		{
			// MessageHandler delagate
			mLoginServer.Unsubscribe(UserMessage.AccountTransmit);
			mLoginServer.Unsubscribe(UserMessage.AccountLogin);
			mLoginServer.Unsubscribe(UserMessage.AccountCreate);
		}
	}
	
	public void OnAccountSelectChange(GameObject go, bool state)
	{}
	
	public void OnPasswordConfirmed(GameObject go, bool state)
	{
		ErrorPasswordConfirmed.SetActive(false);
		TickPasswordConfirmed.SetActive(false);

		passwordValidateFlag = false;

		// Compares only when focus leaves the confirm field and that field is not empty; an empty
		// confirm field leaves both marks hidden and the flag false. OnButtonCreate calls this
		// with state false to force the comparison.
		if(!state && InputConfirmed.GetComponent<UIInput>().value.Length != 0)
		{
			if(InputFieldCreatePassword.GetComponent<UIInput>().value == InputConfirmed.GetComponent<UIInput>().value)
			{
				TickPasswordConfirmed.SetActive(true);
				passwordValidateFlag = true;
            }
            else
            {
                ErrorPasswordConfirmed.SetActive(true);
                ErrorPasswordConfirmed.transform.Find("Label").GetComponent<UILabel>().text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_LOGIN_PASSWORD_CONFLICT);
            }
		}
	}
	
	public void OnPasswordSelectChange(GameObject go, bool state)
	{
		ErrorPassword.SetActive(false);
		ErrorPasswordConfirmed.SetActive(false);		
		TickPassword.SetActive(false);	
		TickPasswordConfirmed.SetActive(false);		
		mTips.SetActive(false);
		
		// Every focus change hides all marks and the tips panel, so they reappear only after a
		// non-empty password loses focus and is checked. The confirm mark is cleared as well,
		// because the earlier match may no longer hold.
		if(!state && InputFieldCreatePassword.GetComponent<UIInput>().value.Length != 0)
		{
			PasswordCheck();
			PlayTips();
		}
	}

	public void OnLoginName(GameObject go, bool state)
	{
		ErrorLoginName.SetActive(false);
	}

	public void OnLoginPassword(GameObject go, bool state)
	{
		ErrorLoginPassword.SetActive(false);
	}
	
	public void OnButtonLogin()
	{
		// The button stays disabled until OnMsgError re-enables it for an unknown account or a
		// wrong password. If the proxy is not yet connected, the request is sent from OnConnect
		// once the connection thread succeeds.
		ButtonLogin.isEnabled = false;
		mLoginServer.Open();
		if (mLoginServer.Connected)
			OnConnectLoginServerForLogin();
		else
			mLoginServer.OnConnect = OnConnectLoginServerForLogin;
	}

	private void OnConnectLoginServerForLogin()
    {
        // Packet layout: message id, account name, password. UpdateHeader runs after the last Push
        // and before Send, the same order every request in this class uses.
        NetPacket pack = new NetPacket();
        pack.Push((ushort)UserMessage.AccountLogin);
        pack.Push(InputFieldLoginAccount.value);
        pack.Push(InputFieldLoginPassword.value);
        pack.UpdateHeader();
        mLoginServer.Send(pack);
    }

	public void OnButtonCreate()
    {
        OnPasswordConfirmed(null, false);
        // Creation goes ahead only if the confirmation matches and the last strength check found
        // no disallowed character.
        if (passwordValidateFlag && mPW != PasswordValidated.PW_WrongChar)
        {
            mLoginServer.Open();
            if (mLoginServer.Connected)
                OnConnectLoginServerForCreation();
            else
                mLoginServer.OnConnect = OnConnectLoginServerForCreation;
        }
    }

    private void OnConnectLoginServerForCreation()
    {
        NetPacket pack = new NetPacket();
        pack.Push((ushort)UserMessage.AccountCreate);
        pack.Push(InputFieldCreateAccount.value);
        pack.Push(InputFieldCreatePassword.value);
        pack.UpdateHeader();
        mLoginServer.Send(pack);
    }

	public void OnButtonInputField()
	{
	}
	
	public void OnButtonScrollCreate()
	{
		UICenterOnChild center = Scroll.GetComponent<UICenterOnChild> ();
		center.CenterOn (Create.transform);
	}
	
	public void OnButtonScrollLogin()
	{
		UICenterOnChild center = Scroll.GetComponent<UICenterOnChild> ();
		center.CenterOn (Login.transform);
	}
	
	private bool mMemorizeAccount;
	public void OnToggleMemorizeAccount()
	{
		mMemorizeAccount = UIToggle.current.value;
		// Stored inverted: checked writes 0 and unchecked writes 1, matching the read in Start.
		PlayerPrefs.SetInt ("memorize_account", mMemorizeAccount ? 0 : 1);
	}

    private void OnMsgAccountTransmit(System.IO.BinaryReader br)
    {
		// The remember choice is applied only on a successful login, so a failed attempt never
		// changes the stored account name.
		if (mMemorizeAccount)
		{
			// Only the account name is kept; a password kept by an earlier build is removed.
			PlayerPrefs.SetString ("account", InputFieldLoginAccount.value);
			PlayerPrefs.DeleteKey("password");
		}
		else
		{
			PlayerPrefs.DeleteKey("account");
			PlayerPrefs.DeleteKey("password");
		}

		mLoginServer.Close();
		
		// The reply body is read in this order: account id (UInt32), address length (UInt16), that
		// many ASCII bytes of address, port (Int32), server time (Int64).
		SingletonMonoBehavior<LocalUser>.Instance.SetAccountID(br.ReadUInt32());
		ushort ipLength = br.ReadUInt16();
		string ip = Encoding.ASCII.GetString(br.ReadBytes((int)ipLength));
		int port = br.ReadInt32();

		// Server time
		long serverTime = br.ReadInt64();
		Timer.SetServerTime(serverTime);

		// The forward proxy gets the address and port before Open, because its connection thread
		// reads IP and Port when the first Update after Open starts it.
		ServerProxyManager forward =
			SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		forward.IP = ip;
		forward.Port = port;
		forward.OnConnect = OnConnectedToForwardServer;
		
		forward.Open();
	}

    private void OnMsgAccountNameValidate(System.IO.BinaryReader br)
    {
    }

    private void OnMsgError(System.IO.BinaryReader br)
    {
        mLoginServer.Close();
        // Only three codes show a message; any other code just leaves the login proxy closed. The
        // login button is re-enabled only for the two login errors, since create requests never
        // disable it.
        ushort errorCode = br.ReadUInt16();
        if (errorCode == (ushort)ErrorCode.AccountNotExist)
        {
            ErrorLoginName.SetActive(true);
            ErrorLoginName.transform.Find("Label").GetComponent<UILabel>().text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_LOGIN_ACCOUNT_NOT_EXIST);
            ButtonLogin.isEnabled = true;
            return;
        }

        if (errorCode == (ushort)ErrorCode.LoginAccountWrongPassword)
        {
            ErrorLoginPassword.SetActive(true);
            ErrorLoginPassword.transform.Find("Label").GetComponent<UILabel>().text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_LOGIN_WRONG_PASSWORD);
            ButtonLogin.isEnabled = true;
            return;
        }

        if (errorCode == (ushort)ErrorCode.CreateAccountExistedAccount)
        {
            ErrorName.SetActive(true);
            ErrorName.transform.Find("Label").GetComponent<UILabel>().text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_LOGIN_ACCOUNT_ALREADY_EXIST);
            TickName.SetActive(false);
        }

    }

    private ServerProxyManager mLoginServer;

    private void OnConnectedToForwardServer()
    {
        ServerProxyManager forwardProxyMngr = SingletonMonoBehavior<NetworkManager>.Instance.
            GetServerProxyManager(NetDefines.ServerType.Forward);
        // OnConnect is cleared first so that a later connection of the forward proxy does not run
        // this method again.
        forwardProxyMngr.OnConnect = null;

		NetPacket pack = new NetPacket();
		pack.Push((ushort)UserMessage.AccountLoadBasics);
		pack.Push(SingletonMonoBehavior<LocalUser>.Instance.GetAccountID());
		pack.UpdateHeader();
		forwardProxyMngr.Send(pack);

		// OnMsgAccountLoadBasics unsubscribes this handler when it runs, so it serves a single
		// reply.
		forwardProxyMngr.Subscribe(UserMessage.AccountLoadBasics, OnMsgAccountLoadBasics);
    }

    private void OnMsgAccountLoadBasics(System.IO.BinaryReader br)
    {
        ServerProxyManager forwardProxyMngr =
            SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
        // The reply starts with the server time (Int64), which sets the forward proxy's clock
        // offset; LocalUser.LoadAccount then reads the rest of br.
        forwardProxyMngr.Unsubscribe(UserMessage.AccountLoadBasics);

		//Time sync
		long stServerTime = br.ReadInt64();
		forwardProxyMngr.SetServerTime(stServerTime);

        SingletonMonoBehavior<LocalUser>.Instance.LoadAccount(br);
        // A player level of 0 loads CharacterSelect. Any other level first sends AccountLoad on
        // the forward proxy and then loads the Lobby level.
        if (SingletonMonoBehavior<LocalUser>.Instance.GetAccount().mPlayerInfo.mLevel != 0)
        {
            NetPacket pack = new NetPacket();
            pack.Push((ushort)UserMessage.AccountLoad);
            pack.UpdateHeader();
            forwardProxyMngr.Send(pack);

            SingletonMonoBehavior<Flow>.Instance.LoadLevel("Lobby", null);
        }
        else
        {
            SingletonMonoBehavior<Flow>.Instance.LoadLevel("CharacterSelect", null);
        }
    }

    public void AccountCheck()
	{
		ErrorName.SetActive(false);

	}	
	
	/// <summary>
	/// Classifies the create password. An empty password is PW_TooShort. Any character that is not
	/// a letter or digit gives PW_WrongChar, ends the scan and shows the error. All letters or all
	/// digits is PW_Weak up to 10 characters and PW_Medium beyond that, and a mix is PW_Strong. For
	/// example, "password" is Weak (8 letters), "12345678901" is Medium (11 digits), "abc123" is
	/// Strong and "abc-1" is WrongChar.
	/// </summary>
	public void PasswordCheck()
	{
		string textPW = InputFieldCreatePassword.value;
		if(textPW.Length < 1)
		{
			//Too short password length
			mPW = PasswordValidated.PW_TooShort;
			
			ErrorPassword.SetActive(true);
			ErrorPassword.transform.Find("Label").GetComponent<UILabel>().text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_LOGIN_PASSWORD_TOO_SHORT);

			return;
		}	
		
		int numberCount = 0;
		int printableCount = 0;
		for (int i = 0; i < textPW.Length; i++)
		{				
			if (!System.Char.IsLetterOrDigit(textPW[i]))
			{
				//#error wrong letter in password
				mPW = PasswordValidated.PW_WrongChar;
				ErrorPassword.SetActive(true);
				return;
			}
			else 
			{
				if (System.Char.IsLetter(textPW[i]))
					printableCount++;
			
				if (System.Char.IsNumber(textPW[i]))
					numberCount++;
			}	
		}

		// A password is single-kind when either its letter count or its number count equals its
		// length.
		if (textPW.Length == numberCount || textPW.Length == printableCount)
		{
			if(textPW.Length <= 10)
			{
				//password strength weak 
				mPW = PasswordValidated.PW_Weak;

			}
			else
			{
				//password strength medium
				mPW = PasswordValidated.PW_Medium;
			}

		}
		else
		{
			//password strength strong
			mPW = PasswordValidated.PW_Strong;
		}
	}
	
	/// <summary>
	/// Shows one, two or three bars for Weak, Medium and Strong, coloured orange, yellow or green,
	/// and shows the password tick. The tween is reset before activation so it replays from its
	/// start.
	/// </summary>
	protected void PlayTips()
	{
		mTips.GetComponent<TweenPosition>().ResetToBeginning();
		mTips.SetActive(true);

		switch(mPW)
		{
		case PasswordValidated.PW_Weak:
			mTips.transform.Find ("Label").GetComponent<UILabel>().text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_LOGIN_PASSWORD_WEAK);
			mTips.transform.Find ("Label").GetComponent<UILabel>().color = Defines.OrangeColor;
			mTips.transform.Find ("One").GetComponent<UISprite>().color = Defines.OrangeColor;
			mTips.transform.Find ("Two").gameObject.SetActive(false);
			mTips.transform.Find ("Three").gameObject.SetActive(false);
			mTips.GetComponent<TweenPosition>().PlayForward();			
			TickPassword.SetActive(true);
			break;
		case PasswordValidated.PW_Medium:
			mTips.transform.Find ("Label").GetComponent<UILabel>().text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_LOGIN_PASSWORD_MEDIUM);
			mTips.transform.Find ("Label").GetComponent<UILabel>().color = Defines.YellowColor;
			mTips.transform.Find ("One").GetComponent<UISprite>().color = Defines.YellowColor;
			mTips.transform.Find ("Two").gameObject.SetActive(true);
			mTips.transform.Find ("Two").GetComponent<UISprite>().color = Defines.YellowColor;
			mTips.transform.Find ("Three").gameObject.SetActive(false);
			mTips.GetComponent<TweenPosition>().PlayForward();			
			TickPassword.SetActive(true);
			break;
		case PasswordValidated.PW_Strong:
			mTips.transform.Find ("Label").GetComponent<UILabel>().text = TextDataManager.GetData((ushort)Defines.TextKind.TEXT_UI_LOGIN_PASSWORD_STRONG);
			mTips.transform.Find ("Label").GetComponent<UILabel>().color = Defines.GreenColor;			
			mTips.transform.Find ("One").GetComponent<UISprite>().color = Defines.GreenColor;			
			mTips.transform.Find ("Two").gameObject.SetActive(true);
			mTips.transform.Find ("Two").GetComponent<UISprite>().color = Defines.GreenColor;			
			mTips.transform.Find ("Three").gameObject.SetActive(true);
			mTips.transform.Find ("Three").GetComponent<UISprite>().color = Defines.GreenColor;
			mTips.GetComponent<TweenPosition>().PlayForward();			
			TickPassword.SetActive(true);
			break;
		default:
			break;
		}
	}

}
