/*
 * Drives character creation against the Forward server proxy. Start subscribes handlers that turn
 * purchase replies into inventory items, and the confirm button sends an InitCharacterSelect
 * request with the chosen kind and name. The handler for the reply loads the account, requests the
 * mall list and switches to the Guide screen.
 */
using UnityEngine;
using System;
using System.IO;


public class CharacterSelectController : MonoBehaviour {

	public CharacterSelect mCharacterSelect;

	public UITweener MaleTween;
	public UITweener FemaleTween;

	public LevelIntro LevelIntro;


	// Use this for initialization
	void Start () {
		// Handlers are registered only when the proxy exists at Start; otherwise none of the
		// messages below are handled by this object.
		ServerProxyManager spManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
		if(spManager != null )
		{
			spManager.Subscribe( UserMessage.CharacterPurchase, OnMsgCharacterAdd );
			spManager.Subscribe( UserMessage.MountPurchase, OnMsgMountAdd );
			spManager.Subscribe( UserMessage.WeaponPurchase, OnMsgWeaponAdd );
			spManager.Subscribe( UserMessage.InitCharacterSelect, OnMsgInitCharacterSelect );
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnToggle()
	{
		// UIToggle.current is the toggle that raised the event. Turning one on resets and disables
		// both portrait tweeners, then replays its own fly-in and character scale tweens from the
		// start.
		if(UIToggle.current.value)
		{
			MaleTween.ResetToBeginning();
			MaleTween.enabled = false;
			FemaleTween.ResetToBeginning();
			FemaleTween.enabled = false;
			
			UIToggle.current.transform.Find("Clicked/FlyIn").gameObject.SetActive(true);
			UIToggle.current.transform.Find("Clicked/FlyIn").GetComponent<TweenPosition>().ResetToBeginning();
			UIToggle.current.transform.Find("Clicked/FlyIn").GetComponent<TweenPosition>().PlayForward();
			UIToggle.current.transform.Find("Clicked/FlyIn").GetComponent<TweenScale>().ResetToBeginning();
			UIToggle.current.transform.Find("Clicked/FlyIn").GetComponent<TweenScale>().PlayForward();
			UIToggle.current.transform.Find("Clicked/Character").GetComponent<TweenScale>().ResetToBeginning();
			UIToggle.current.transform.Find("Clicked/Character").GetComponent<TweenScale>().PlayForward();
			UIToggle.current.transform.Find("Unclicked").gameObject.SetActive(false);
		}
		else
		{
			// Turning a toggle off hides its fly-in and shows the unclicked look again.
			UIToggle.current.transform.Find("Clicked/FlyIn").gameObject.SetActive(false);
			UIToggle.current.transform.Find("Unclicked").gameObject.SetActive(true);
		}
	}

	public void OnButtonConfirmed()
	{
		if(mCharacterSelect.ValitateName())
		{
			// Each sends its initial character kind; if both toggles were on, two requests
			// would go.
			if(mCharacterSelect.MaleSelect())
			{
				ServerProxyManager spManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
				if(spManager.Connected)
				{
					NetPacket packet = new NetPacket();
			        // The packet holds the message id, then the character kind, then the name.
			        // UpdateHeader runs after the last Push and before Send.
			        packet.Push((ushort)UserMessage.InitCharacterSelect);
			        packet.Push(Defines.InitialCharacterMaleKind);
			        packet.Push(mCharacterSelect.GetName());
			        packet.UpdateHeader();
			        spManager.Send(packet);
				}
			}
			
			if(mCharacterSelect.FemaleSelect())
			{
				ServerProxyManager spManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
				if(spManager.Connected)
				{
					NetPacket packet = new NetPacket();
			        packet.Push((ushort)UserMessage.InitCharacterSelect);
			        packet.Push(Defines.InitialCharacterFemaleKind);
			        packet.Push(mCharacterSelect.GetName());
			        packet.UpdateHeader();
			        spManager.Send(packet);
				}
			}
		}
		else
		{
			Debug.Log("Enter the validate name ,please!");
		}
	}
	
	/// <summary>
	/// Each purchase handler reads one item's data from the reader and stores the result in the
	/// local inventory. The same pattern is used for mounts and weapons.
	/// </summary>
	protected void OnMsgCharacterAdd( BinaryReader br )
	{
		Character character = new Character();
		character.GetInstance().Read(br);
		SingletonMonoBehavior<LocalUser>.Instance.GetInventory().StoreItem(character);
	}
	
	protected void OnMsgMountAdd( BinaryReader br )
	{
		Mount mount = new Mount();
		mount.GetInstance().Read(br);
		SingletonMonoBehavior<LocalUser>.Instance.GetInventory().StoreItem(mount);
	}
	
	protected void OnMsgWeaponAdd( BinaryReader br )
	{
		Weapon weapon = new Weapon();
		weapon.GetInstance().Read(br);
		SingletonMonoBehavior<LocalUser>.Instance.GetInventory().StoreItem(weapon);
	}

	protected void OnMsgInitCharacterSelect( BinaryReader br )
	{
		// The reply starts with a ushort error code; the account data follows only on Succeeded.
		ErrorCode code = (ErrorCode)br.ReadUInt16();
		if(code == ErrorCode.Succeeded)
		{
			// LoadAccount consumes the rest of the reply before the mall-list request goes out and
			// the screen switches.
			SingletonMonoBehavior<LocalUser>.Instance.LoadAccount( br );
			
			ServerProxyManager spManager = SingletonMonoBehavior<NetworkManager>.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
			NetPacket packet = new NetPacket();
			packet.Push((ushort)UserMessage.InitMallList);
			packet.UpdateHeader();
			spManager.Send(packet);
	        GameSwitch.SwitchTo(GameSwitch.Type.Guide);
		}
		else if(code == ErrorCode.AccountExistedName)
		{
			// Codes other than Succeeded and AccountExistedName produce no response here.
			MessageBox.ShowLayout1("此名字已被使用。", null, null);
		}
	}
}
