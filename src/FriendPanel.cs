/*
 * Runs the friend panel: it opens and closes with a scale tween, lists pending friend requests as
 * rows in a scroll view, and sends add-by-name requests to the forward server. Rows are stacked at
 * fixed vertical steps in mItems order. Adding a row appends it at the bottom, and removing one
 * shifts the later rows up. The last name sent is kept so that a name-not-found reply can report
 * it and put it back in the input.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class FriendPanel : MonoBehaviour
{
  static FriendPanel mInstance = null;

  public UIInput InputField;
  public UIScrollView Scroll;
  public GameObject FriendRequestItemTemplate;

  TweenScale mClosing;
  string mRequestedName;

  /// <summary>
  /// Vertical step between request rows: row i sits at -GridHeight * i - 86, so row 2 sits at -442.
  /// </summary>
  float GridHeight = 178f;
  List<FriendRequestItem> mItems = new List<FriendRequestItem>();


  void Start()
  {
    var forward = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
    forward.Subscribe(UserMessage.ContactAddByName, OnMsgContactAddByName);

    // Lets the static AddContact reach the open panel.
    mInstance = this;
  }

  void OnDestroy()
  {
    var forward = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
    if(forward != null) forward.Unsubscribe(UserMessage.ContactAddByName);

    mInstance = null;
  }

  void Update()
  {
    // Closing waits for the shrink tween to stop before deactivating, so the panel is seen
    // shrinking rather than vanishing.
    if(mClosing != null && !mClosing.enabled){
      mClosing = null;
      gameObject.SetActive(false);
    }
  }

  public void OnButtonClose()
  {
    mClosing = TweenScale.Begin(gameObject, 0.3f, Vector3.zero);
  }

  public void OnButtonEntrance()
  {
    // Works as a toggle: an open panel starts closing, and a hidden one grows from zero scale and
    // rebuilds its rows.
    if(gameObject.activeSelf) OnButtonClose();
    else {
      gameObject.SetActive(true);
      transform.localScale = Vector3.zero;
      TweenScale.Begin(gameObject, 0.3f, Vector3.one);

      Refresh();
    }
  }


  /// <summary>
  /// Runs these checks before any confirmation: empty input, a name already in the contact list,
  /// the local player's own name, and the contact limit. Any known contact stops here, with a
  /// message only for the three listed statuses.
  /// </summary>
  public void OnButtonAddByName()
  {
    if(InputField.value == null || InputField.value.Length == 0) return;

    var contact = LocalUser.ContactMgr.FindContactByName(InputField.value);
    if(contact != null) {
      if(contact.mStatus == Defines.ContactStatus.Friended)
        MessageBox.ShowLayout1(InputField.value + "已经是你的好友。");
      else if(contact.mStatus == Defines.ContactStatus.Requester)
        MessageBox.ShowLayout1("不能重复请求。");
      else if(contact.mStatus == Defines.ContactStatus.Requestee)
        MessageBox.ShowLayout1(InputField.value + "已经对你提出了请求。");

      return;
    }

    if(LocalUser.Instance.GetAccount().mPlayerInfo.mName == InputField.value){
      MessageBox.ShowLayout1("不可添加自己为好友。");
      return;
    }

    if(LocalUser.ContactMgr.GetContacts().Count >= Defines.MaxNumContacts){
      MessageBox.ShowLayout1("好友人数达到上限。");
      return;
    }

    MessageBox.ShowLayout2("向" + InputField.value + "发出好友请求？", 
      OnConfirmAddByName);
  }

  private void OnConfirmAddByName(object data)
  {
    MessageBox.Hide();

    var forward = NetworkManager.Instance.GetServerProxyManager(NetDefines.ServerType.Forward);
    NetPacket np = new NetPacket();
    np.Push((ushort)UserMessage.ContactAddByName);
    np.Push(InputField.value);

    np.UpdateHeader();
    forward.Send(np);

    // Kept for the error reply, because the input is cleared on the next line.
    mRequestedName = InputField.value;
    InputField.value = string.Empty;
  }


  /// <summary>
  /// Destroys every old row and rebuilds from the leaderboard's request list, so the rows match
  /// that list's order.
  /// </summary>
  private void Refresh()
  {
    foreach (var item in mItems) {
      DestroyImmediate(item.gameObject);
    }
    mItems.Clear();

    int index = 0;
    foreach(var item in Leaderboard.GetFriendRequests()){
      var newOne = (GameObject)Instantiate(FriendRequestItemTemplate);
      GameUtility.SetParent(newOne.transform, Scroll.transform);

      var position = newOne.transform.localPosition;
      position.y = -GridHeight * index - 86f;
      newOne.transform.localPosition = position;

      var newItem = newOne.GetComponent<FriendRequestItem>();
      newItem.Initialize(this, item);

      mItems.Add(newItem);

      ++index;
    }

    Scroll.ResetPosition();
  }

  /// <summary>
  /// Rows after the removed one move up one step, so the stack has no gap. This depends on mItems
  /// being in top-to-bottom order.
  /// </summary>
  public void RemoveItem(FriendRequestItem item)
  {
    bool foundSelf = false;
    foreach (var one in mItems) {
      if(foundSelf){
        var position = one.transform.localPosition;
        position.y += GridHeight;
        one.transform.localPosition = position;
      }

      if(one == item) foundSelf = true;
    }

    mItems.Remove(item);
    DestroyImmediate(item.gameObject);

    Scroll.ResetPosition();
  }

  private void AddItem(ContactManager.ContactInfo contact)
  {
    var newOne = (GameObject)Instantiate(FriendRequestItemTemplate);
    GameUtility.SetParent(newOne.transform, Scroll.transform);

    var position = newOne.transform.localPosition;
    // Uses the current count so the new row lands just below the last one.
    position.y = -GridHeight * mItems.Count - 86f;
    newOne.transform.localPosition = position;

    var newItem = newOne.GetComponent<FriendRequestItem>();
    newItem.Initialize(this, contact);

    mItems.Add(newItem);
  }


  private void OnMsgContactAddByName(BinaryReader br)
  {
    ErrorCode reason = (ErrorCode)br.ReadUInt16();

    // Only the first reply after a send is used, because mRequestedName is cleared here; other error
    // codes are ignored.
    if(reason == ErrorCode.ContactNameNotExist && mRequestedName != null){
      MessageBox.ShowLayout1(mRequestedName + "不存在。");
      InputField.value = mRequestedName;

      mRequestedName = null;
    }
  }


  /// <summary>
  /// Ignored when no panel has started.
  /// </summary>
  static public void AddContact(ContactManager.ContactInfo contact)
  {
    if(mInstance != null) mInstance.AddItem(contact);
  }
}
