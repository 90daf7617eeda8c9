#pragma warning disable 0414

using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

using HubServices;
using Services.GameSparks;
using Services.Toast;

using GameSparks.Core;

public class OverlayPopupChat : OverlayPopupBase
{
    private const string CHAT_COMMUNITY_ID = "_communityMessages";
    private const string CHAT_COMMUNITY_NAME = "Community Team";
    private static readonly string CHAT_COMMUNITY_AVATAR = Constants.CDN_BASE_URL + "/images/community-chat-avatar.png";

    [Serializable]
    public class ConversationListInfo
    {  

        public string      playerName;
        public int         unread;
        public string      id;
        public string      avatarHash;
        public string      defaultAvatarImageUrl;
        public long        timestamp;
        public ChatButtonSelectUser chatButtonScript;

        public ConversationListInfo(string _id) {
            FromDefault();
            id = _id;
        }

        public ConversationListInfo(string _playerName, int _unread, string _id, string _avatarHash, long _timestamp, ChatButtonSelectUser _chatButtonScript)
        {
            playerName = _playerName;
            unread = _unread;
            id = _id;
            avatarHash = _avatarHash;
            timestamp = _timestamp;
            chatButtonScript = _chatButtonScript;
            defaultAvatarImageUrl = null;
        }

        public ConversationListInfo(string _playerName, int _unread, string _id, long _timestamp, ChatButtonSelectUser _chatButtonScript)
        {
            playerName = _playerName;
            unread = _unread;
            id = _id;
            avatarHash = null;
            timestamp = _timestamp;
            chatButtonScript = _chatButtonScript;
            defaultAvatarImageUrl = CHAT_COMMUNITY_AVATAR;
        }

        public ConversationListInfo FromDefault() {
            playerName = string.Empty;
            unread = 0;
            id = string.Empty;
            avatarHash = string.Empty;
            timestamp = 0;
            chatButtonScript = null;
            return this;
        }

        public void ClearScript() {
            chatButtonScript = null;
        }

        public override bool Equals(object obj) {
            return this.Equals ((ConversationListInfo) obj);
        }

        public bool Equals(ConversationListInfo other){
            return other != null &&
                other.id == id;
        }

        public override int GetHashCode() {
            if (id == null) 
                return base.GetHashCode();

            return id.GetHashCode();
        }

    }

    private int _numberByRowMax = 50;

    [SerializeField]
    private List<ConversationListInfo> _listConversation = new List<ConversationListInfo>();

    [HeaderAttribute("References prefab")]
    [SerializeField]
    private ChatButtonSelectUser playerInfosModelPrefab;

    [SerializeField]
    private GameObject chatPlayerModelPrefab;

    [SerializeField]
    private GameObject chatOtherModelPrefab;

    [SerializeField]
    private GameObject chatTeamModelPrefab;

    [SerializeField]
    private GameObject chatSystemModelPrefab;

    [SerializeField]
    private GameObject m_chatSystemPlayerPrefab;

    [SerializeField]
    private GameObject m_chatSystemOtherPrefab;

    [SerializeField]
    private GameObject m_chatSystemModelInvitePrefab;

    [HeaderAttribute("References tabs")]
    [SerializeField]
    private GameObject ViewFriendGeneral;

    [SerializeField]
    private ScrollBehavior ScrollFriendGeneral;

    [SerializeField]
    private GameObject ViewFriendChat;

    [SerializeField]
    private ScrollBehavior ScrollFriendChat;

    [SerializeField]
    private GameObject TextNoConversations;

    [SerializeField]
    private ChatButtonSelectUser ViewFriendChatPlayerInfoModel;

    [SerializeField]
    private GameObject ViewTeamChat;

    [SerializeField]
    private ScrollBehavior ScrollTeamChat;

    [SerializeField]
    private GameObject ViewNoTeam;

    [SerializeField]
    private GameObject LoadingObject;

    private string m_idSelectedPlayer = string.Empty;
    private string m_nameSelectedPlayer = string.Empty;

    [HeaderAttribute("Root content for lists")]
    [SerializeField]
    private GameObject rootConversationsList;

    [SerializeField]
    private GameObject rootChatPersoList;

    [SerializeField]
    private GameObject rootChatTeamList;

    [SerializeField]
    private List<ChatMessageBloc> _listOfChatMessageBloc = new List<ChatMessageBloc>();

    [SerializeField]
    private List<ChatMessageTeam> _listOfChatTeamBloc = new List<ChatMessageTeam>();

    [HeaderAttribute("Tabs")]
    [SerializeField]
    private TogglesGroup m_toggleGroup;

    [SerializeField]
    private GameObject m_unreadTeamSignal;

    [HeaderAttribute("Fields input")]
    [SerializeField]
    private SocialButtonSearchField m_inputFieldChatPersonnal;

    [SerializeField]
    private SocialButtonSearchField m_inputFieldChatTeam;

    [HeaderAttribute("Arrow for many conversation")]
    [SerializeField]
    private GameObject m_rootForArrow;

    [SerializeField]
    private ButtonScaleOnMouse m_arrowLeft;

    [SerializeField]
    private ButtonScaleOnMouse m_arrowRight;

    [SerializeField]
    private Text m_textNumPagesConv;

    private int _currentIndexPageConversationSelected = 0;

    [HeaderAttribute("Buttons for display order")]
    [SerializeField]
    private GameObject m_rootBtnOrderName;

    [SerializeField]
    private ButtonScaleOnMouse m_scaleMouseBtnOrderName;

    [SerializeField]
    private GameObject m_rootBtnOrderDate;

    [SerializeField]
    private ButtonScaleOnMouse m_scaleMouseBtnOrderDate;

    [SerializeField]
    private GameObject m_rootBtnOrderUnread;

    [SerializeField]
    private ButtonScaleOnMouse m_scaleMouseBtnOrderUnread;

    private OrderType currentOrderType = OrderType.OrderName;

    [HeaderAttribute("Misc")]
    [SerializeField]
    private CanvasGroup m_personalMessageInputCanvasGroup;

    private bool m_showTeamWhiteBG = true;

    public Action<int> OnNbUnreadActualized;

    // internals
    private bool isSetupForTeam = false;

    private int _nbUnreadPersonal = 0;
    private int _nbUnreadTeam = 0;

    private bool _isInTeamChat = false;

    // -----------------------------------------------------------------------

    public enum ContentType{
        PersonnalChat,
        TeamChat
    }

    private enum OrderType
    {
        OrderName,
        OrderDate,
        OrderUnread
    }

    // =======================================================================

    protected override void Start(){

        if (Game.Instance != null && Game.Instance.PlayerDetails != null)
        {
            Init(Game.Instance.PlayerDetails);
        }

        GameSparksManager.OnUserDetailsLoaded += Init;
        m_inputFieldChatPersonnal.OnClickEventString += _ChatPersonalTalkMe;
        m_inputFieldChatTeam.OnClickEventString += _ChatTeamTalkMe;

        m_scaleMouseBtnOrderName.AddClickListener(SortListConversationByName);
        m_scaleMouseBtnOrderDate.AddClickListener(SortListConversationByDate);
        m_scaleMouseBtnOrderUnread.AddClickListener(SortListConversationByUnread);

        m_arrowLeft.AddClickListener(PrevPage);
        m_arrowRight.AddClickListener(NextPage);
             
        m_toggleGroup.RemoveAndAddListener(_OnTabSelected);

        base.Start();
    }

    public void Init(DataPlayerDetails playerDetails = null)
    {
        m_idSelectedPlayer = string.Empty;

        m_nameSelectedPlayer = string.Empty;

        _listConversation.Clear();

        if (rootConversationsList != null && rootConversationsList.transform != null)
        {
            foreach (Transform t in rootConversationsList.transform)
            {
                if (t != null && t.gameObject != null)
                {
                    t.gameObject.SetActive(false);
                }
            }
        }

        _ClearPersonalChat();
        _ClearTeamChat(true);

        _currentIndexPageConversationSelected = 0;

        m_toggleGroup.ForceSelection(0);

        _nbUnreadTeam = 0;
        UpdateNbTeamUnread(false);

        // init from gs
        if (Game.Instance && Game.Instance.GameSparksManager)
        {
            UpdateNbUnread();
        }
        // init from default message
        else
        {
            _nbUnreadPersonal = 0;
            LocalUpdateNbUnread(false);
        }

    }

    protected override IEnumerator _Show(System.Action callback, object data)
    {
        // Control network access
        if (GS.Authenticated == false)
        {
            Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", "vro.app.information.popupNoNetworkContent", "A network error occurred, please check you connection", true));
            yield break;
        }

        // Control calling from reduced mode
        Game game = Game.Instance;
        ReducedModeManager reducedModeManager = game != null ? game.ReducedModeManager : null;
        if (reducedModeManager != null && reducedModeManager.CurrentMode == ReducedModeManager.Mode.Reduced)
        {
            reducedModeManager.ShowInfoPopup();
            yield break;
        }

        _PullConversationList();
        _PullConversationTeam();

        _RefreshBtnOrderDisplay();

        m_toggleGroup.Init(false, false);

        if (_isInTeamChat)
        {
            _nbUnreadTeam = 0;
            UpdateNbTeamUnread(false);
        }

        yield return base._Show(callback, data);

        Canvas.ForceUpdateCanvases();
    }

    /*
        Get all conversations of player
    */

    private void _PullConversationList(bool force = false)
    {
        Debug.Log(StringExtension.ColorTo("[_PullConversationList] pull", "ffce00ff"));

        if (_listConversation.Count != 0 && !force)
            return;

        _ShowLoading();

        m_rootForArrow.SetActive(false);

        Game.Instance.GameSparksManager.ChatGetConversationList(_OnFinishedConversationGetList, _OnGetConversationListError, _OnGetConversationListError);
    }

    private void _OnFinishedConversationGetList(ResponseChatGetConversationList _data)
    {
        _HideLoading();

        _listConversation.Clear();

        foreach (var conversation in _data.res)
        {
            ConversationListInfo conv = new ConversationListInfo(conversation.displayName, conversation.unreadNb, conversation._id, conversation.gravatarHash, conversation.timestamp, null);
            _listConversation.Add(conv);
        }
       
        if (Singleton<CommunityMessagesManager>.Instance != null && Singleton<CommunityMessagesManager>.Instance.HasMessages)
        {
            ConversationListInfo conv = new ConversationListInfo(CHAT_COMMUNITY_NAME, Singleton<CommunityMessagesManager>.Instance.NumUnreadMessages, CHAT_COMMUNITY_ID, TimeUtils.UnixTimeStampNow, null);
            _listConversation.Add(conv);
        }
        
        if (TextNoConversations)
            TextNoConversations.SetActive(_listConversation.Count == 0);

        LocalUpdateNbUnread(false);

        SortListConversation();
    }

    private void NextPage(){
        if (_currentIndexPageConversationSelected < _listConversation.Count / _numberByRowMax)
        {
            _currentIndexPageConversationSelected++;

            DisplayPageOfConversation();
        }
    }

    private void PrevPage(){
        if (_currentIndexPageConversationSelected > 0)
        {
            _currentIndexPageConversationSelected--;

            DisplayPageOfConversation();
        }
    }

    private void SortListConversationByName()
    {
        if (currentOrderType == OrderType.OrderName)
            return;

        currentOrderType = OrderType.OrderName;

        _currentIndexPageConversationSelected = 0;

        SortListConversation();

        _RefreshBtnOrderDisplay();
    }

    private void SortListConversationByDate()
    {
        if (currentOrderType == OrderType.OrderDate)
            return;

        currentOrderType = OrderType.OrderDate;

        _currentIndexPageConversationSelected = 0;

        SortListConversation();
        
        _RefreshBtnOrderDisplay();
    }

    private void SortListConversationByUnread()
    {
        if (currentOrderType == OrderType.OrderUnread)
            return;

        currentOrderType = OrderType.OrderUnread;

        _currentIndexPageConversationSelected = 0;

        SortListConversation();
        
        _RefreshBtnOrderDisplay();
    }

    private void _RefreshBtnOrderDisplay(){
        m_scaleMouseBtnOrderUnread.IsEnabled = _nbUnreadPersonal > 0;

        m_rootBtnOrderUnread.GetComponent<Image>().color = currentOrderType != OrderType.OrderUnread ? new Color(0.68235296f, 0.68235296f, 0.68235296f) : new Color(0.050980393f, 0.5803922f, 0.28235295f);
        m_rootBtnOrderName.GetComponent<Image>().color = currentOrderType != OrderType.OrderName ? new Color(0.68235296f, 0.68235296f, 0.68235296f) : new Color(0.050980393f, 0.5803922f, 0.28235295f);
        m_rootBtnOrderDate.GetComponent<Image>().color = currentOrderType != OrderType.OrderDate ? new Color(0.68235296f, 0.68235296f, 0.68235296f) : new Color(0.050980393f, 0.5803922f, 0.28235295f);
    }

    private void SortListConversation(){

       if (currentOrderType == OrderType.OrderName)
            _listConversation.Sort(Comparer);
        else if (currentOrderType == OrderType.OrderDate)
            _listConversation.Sort(ComparerDate);
        else if (currentOrderType == OrderType.OrderUnread)
            _listConversation.Sort(ComparerUnread);

        DisplayPageOfConversation();
    }

    private void DisplayPageOfConversation(){
        foreach (Transform d in rootConversationsList.transform){
            d.gameObject.SetActive(false);
        }

        _nbUnreadPersonal = 0;

        for (int i = 0; i < _listConversation.Count; i++){
            _listConversation[i].ClearScript();

            if (_listConversation[i].unread > 0)
                _nbUnreadPersonal += _listConversation[i].unread;
        }

        bool isOddLine                  = false;
        int currentPool                 = 0;

        for (int i = _currentIndexPageConversationSelected * _numberByRowMax; i < ((_listConversation.Count < ((_currentIndexPageConversationSelected + 1) * _numberByRowMax)) ? _listConversation.Count : ((_currentIndexPageConversationSelected + 1) * _numberByRowMax)); i++)
        {
            ConversationListInfo temp = _listConversation[i];
            if (currentPool >= rootConversationsList.transform.childCount)
            {
                temp.chatButtonScript = Instantiate(playerInfosModelPrefab);
            }
            else// re using pool objects
            {
                temp.chatButtonScript = rootConversationsList.transform.GetChild(currentPool).GetComponent<ChatButtonSelectUser>();
                temp.chatButtonScript.gameObject.SetActive(true);
            }
            currentPool++;

            _listConversation[i] = temp;

            _listConversation[i].chatButtonScript.transform.SetParent(rootConversationsList.transform);
            _listConversation[i].chatButtonScript.transform.localScale = Vector3.one;

            _listConversation[i].chatButtonScript.SetUserId(_listConversation[i].id, _listConversation[i].playerName);
            _listConversation[i].chatButtonScript.OnClickEvent -= _SelectAnUserClick;
            _listConversation[i].chatButtonScript.OnClickEvent += _SelectAnUserClick;

            if (string.IsNullOrEmpty(_listConversation[i].avatarHash) && !string.IsNullOrEmpty(_listConversation[i].defaultAvatarImageUrl))
                _listConversation[i].chatButtonScript.GetComponentInChildren<AvatarMarker>().DisplayAvatarWithDefaultUrl(_listConversation[i].defaultAvatarImageUrl);
            else
                _listConversation[i].chatButtonScript.GetComponentInChildren<AvatarMarker>().DisplayAvatarWithHash(_listConversation[i].avatarHash, "default");

            _listConversation[i].chatButtonScript.UnreadGameobject.SetActive(_listConversation[i].unread > 0);

            _listConversation[i].chatButtonScript.ModelColorBg.enabled = isOddLine;
            
            if (i > 0 || _listConversation[i].id != CHAT_COMMUNITY_ID)
                isOddLine = !isOddLine;

            _RefreshArrowConversationDisplay();
        }
    }
    
    private void _RefreshArrowConversationDisplay(){
        m_arrowLeft.enabled     = _currentIndexPageConversationSelected > 0;
        m_arrowRight.enabled    = _currentIndexPageConversationSelected < (_listConversation.Count / _numberByRowMax);
        m_textNumPagesConv.text = (_currentIndexPageConversationSelected + 1).ToString() + "/" + Mathf.FloorToInt((_listConversation.Count / _numberByRowMax) + 1);

        m_rootForArrow.SetActive(false);
    }

    private void _OnGetConversationListError(ResponseChatGetConversationList response)
    {
        _HideLoading();

        Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", "gamesparks.errors." + response.RCError.Type.ToString(), response.ErrorMessageClean, true));
    }

    private void _SelectAnUserClick(string idUserSelected, string name)
    {
        _SelectAnUser(idUserSelected, name);
    }

    private void _SelectAnUser(string idUserSelected, string name = "", bool force = false)
    {
        if (m_idSelectedPlayer == idUserSelected && !force)
            return;

        _ShowLoading();

        m_idSelectedPlayer = idUserSelected;
        m_nameSelectedPlayer = name;

        ConversationListInfo conv = _listConversation.Find(item => item.id == m_idSelectedPlayer);

        if (_listConversation.FindIndex(item => item.id == m_idSelectedPlayer) >= 0)
        {
            conv.unread = 0;
            _listConversation[_listConversation.FindIndex(item => item.id == m_idSelectedPlayer)] = conv;
        }

        ViewFriendChatPlayerInfoModel.SetUserId(conv.id, conv.playerName);

        if (string.IsNullOrEmpty(conv.avatarHash) && !string.IsNullOrEmpty(conv.defaultAvatarImageUrl))
            ViewFriendChatPlayerInfoModel.GetComponentInChildren<AvatarMarker>().DisplayAvatarWithDefaultUrl(conv.defaultAvatarImageUrl);
        else
            ViewFriendChatPlayerInfoModel.GetComponentInChildren<AvatarMarker>().DisplayAvatarWithHash(conv.avatarHash, "default");

        if(idUserSelected == CHAT_COMMUNITY_ID && Singleton<CommunityMessagesManager>.Instance != null && Singleton<CommunityMessagesManager>.Instance.HasUnreadMessages) {
            Singleton<CommunityMessagesManager>.Instance.OnRead(true);
        }


        _PullConversationUser(m_idSelectedPlayer);
    }

    public void ClearUser()
    {
        m_idSelectedPlayer = string.Empty;
        m_nameSelectedPlayer = string.Empty;

        _ClearPersonalChat();

        ViewFriendGeneral.SetActive(true);
        ViewFriendChat.SetActive(false);
    }

    /*
        Get conversation with user
    */

    private void _PullConversationUser(string _id)
    {  
        if(_id == CHAT_COMMUNITY_ID) {
            m_personalMessageInputCanvasGroup.alpha = 0;
            m_personalMessageInputCanvasGroup.blocksRaycasts = false;
            m_personalMessageInputCanvasGroup.interactable   = false;
            if(Singleton<CommunityMessagesManager>.Instance != null) {
                ResponseSocialGetConversation converted = Singleton<CommunityMessagesManager>.Instance.ToSocialConversation();
                if(converted != null) {
                    _FinishedConversationGetUser(converted, CHAT_COMMUNITY_ID);
                    return;
                }
            }
        }
        else {
            m_personalMessageInputCanvasGroup.alpha = 1;
            m_personalMessageInputCanvasGroup.blocksRaycasts = true;
            m_personalMessageInputCanvasGroup.interactable   = true;
        }

        Game.Instance.GameSparksManager.SocialGetConversation(response => _FinishedConversationGetUser(response, _id), _id, _OnGetConversationError, _OnGetConversationError);
    }

        private void _OnGetConversationError(ResponseSocialGetConversation response) {
        _HideLoading();

        Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", "gamesparks.errors." + response.RCError.Type.ToString(), response.ErrorMessageClean, true));
    }

    private void _FinishedConversationGetUser(ResponseSocialGetConversation response, string idRequested) {
        if (idRequested != m_idSelectedPlayer) {
            Debug.LogWarningFormat("Recieved a chat history for an unselected user, expecting {0} and received {1}", m_idSelectedPlayer, idRequested);
            return;
        }

        ConversationListInfo conv = _listConversation.Find(x => x.id == idRequested);

        // set known conversation to read
        if (conv.id == idRequested)
        {
            conv.unread = 0;
            conv.chatButtonScript.UnreadGameobject.SetActive(false);

        }

        _HideLoading();

        ViewFriendGeneral.SetActive(false);
        ViewFriendChat.SetActive(true);

        if (response != null && response.res != null && response.res.Count > 0){

            foreach (SocialConversationStruct conversation in response.res){
                bool isFromUser;

                // message sent by the selected user
                if (m_idSelectedPlayer == conversation.sender)
                    isFromUser = true;

                // message sent by the player
                else
                    isFromUser = false;

                ChatMessageBloc chatMessageBlock = new ChatMessageBloc();
                chatMessageBlock.SystemMessage   = conversation.SystemMessage;
                chatMessageBlock.timestamp       = _FormatTimestampToDelayNow(conversation.ts);
                chatMessageBlock.userName        = isFromUser ? m_nameSelectedPlayer : Game.Instance.PlayerDetails.Name;

                if(chatMessageBlock.SystemMessage != null) {
                    chatMessageBlock.isFromUser      = chatMessageBlock.SystemMessage.IsLocalUserEmmitter;
                    chatMessageBlock.message         = conversation.SystemMessage.Message;
                } else {
                    chatMessageBlock.isFromUser      = !isFromUser;
                    chatMessageBlock.message         = conversation.text;
                }

                _listOfChatMessageBloc.Add(chatMessageBlock);
            }
        }

        UpdateNbUnread();

        StartCoroutine(_ChatViewportFill());
    }

    private void _ClearPersonalChat()
    {
        _listOfChatMessageBloc.Clear();

        int childCountIterator = (rootChatPersoList != null && rootChatPersoList.transform != null) ? rootChatPersoList.transform.childCount : 0;

        for (int i = 0; i < childCountIterator; i++)
        {
            rootChatPersoList.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    private IEnumerator _ChatViewportFill()
    {
        while (!rootChatPersoList.activeInHierarchy)
        {
            yield return new WaitForEndOfFrame();
        }
        SocialMessageBox[] potentialPool = rootChatPersoList.GetComponentsInChildren<SocialMessageBox>(true);

        List<SocialMessageBox> myTalk           = new List<SocialMessageBox>();
        List<SocialMessageBox> otherTalk        = new List<SocialMessageBox>();
        List<SocialMessageBox> systemPlayerTalk = new List<SocialMessageBox>();
        List<SocialMessageBox> systemOtherTalk  = new List<SocialMessageBox>();
        List<SocialMessageBox> systemInviteTalk = new List<SocialMessageBox>();
        List<GameObject> created                = new List<GameObject>();
        foreach (SocialMessageBox message in potentialPool)
        {
            if(message.IsSystem()) {
                if(message.IsOther()) {
                    systemOtherTalk.Add(message);
                } else if(message.IsInvite()) {
                    systemInviteTalk.Add(message);
                } else {
                    systemPlayerTalk.Add(message);
                }
            } else if (message.IsOther()){
                otherTalk.Add(message);
            }
            else{
                myTalk.Add(message);
            }
        }
        
        int childCountIterator = 0;
        int myTalkIterator      = 0;
        int otherTalkIterator   = 0;
        int systemPlayerTalkIterator = 0;
        int systemOtherTalkIterator = 0;
        int systemInviteTalkIterator = 0;

        foreach (ChatMessageBloc chatMessage in _listOfChatMessageBloc){
            GameObject newCard              = null;
            int inviteRaceId = 0;
            int inviteLegNum = 0;

            if (chatMessage.isFromUser)
            {
                if(chatMessage.SystemMessage == null) {
                    if (rootChatPersoList.transform.childCount > childCountIterator && myTalk.Count > myTalkIterator)
                    {
                        newCard = myTalk[myTalkIterator].gameObject;
                        myTalkIterator++;
                        newCard.SetActive(true);
                    }
                    else
                    {
                        newCard = Instantiate(chatPlayerModelPrefab);
                    }
                } else {
                    if (rootChatPersoList.transform.childCount > childCountIterator && systemPlayerTalk.Count > systemPlayerTalkIterator)
                    {
                        newCard = systemPlayerTalk[systemPlayerTalkIterator].gameObject;
                        systemPlayerTalkIterator++;
                        newCard.SetActive(true);
                    }
                    else
                    {
                        newCard = Instantiate(m_chatSystemPlayerPrefab);
                    }
                }
            }
            else{
                if(chatMessage.SystemMessage == null) {
                    if (rootChatPersoList.transform.childCount > childCountIterator && otherTalk.Count > otherTalkIterator)
                    {
                        newCard = otherTalk[otherTalkIterator].gameObject;
                        otherTalkIterator++;
                        newCard.SetActive(true);
                    }
                    else
                    {
                        newCard = Instantiate(chatOtherModelPrefab);
                    }
                } else {
                    if(chatMessage.SystemMessage.IsInvite && !chatMessage.SystemMessage.IsLocalUserEmmitter) {
                        if (rootChatPersoList.transform.childCount > childCountIterator && systemInviteTalk.Count > systemInviteTalkIterator)
                        {
                            newCard = systemInviteTalk[systemInviteTalkIterator].gameObject;
                            systemInviteTalkIterator++;
                            newCard.SetActive(true);
                        }
                        else
                        {
                            newCard = Instantiate(m_chatSystemModelInvitePrefab);
                        }
                        inviteRaceId = chatMessage.SystemMessage.RaceId;
                        inviteLegNum = chatMessage.SystemMessage.LegNum;
                    } else {
                        if (rootChatPersoList.transform.childCount > childCountIterator && systemOtherTalk.Count > systemOtherTalkIterator)
                        {
                            newCard = systemOtherTalk[systemOtherTalkIterator].gameObject;
                            systemOtherTalkIterator++;
                            newCard.SetActive(true);
                        }
                        else
                        {
                            newCard = Instantiate(m_chatSystemOtherPrefab);
                        }
                    }
                }
            }
            childCountIterator++;

            if (newCard == null)
                continue;

            SocialMessageBox talkCard = newCard.GetComponent<SocialMessageBox>();
            
            talkCard.SetTextChatTalk(chatMessage.message);
            talkCard.SetTimeChatTalk(chatMessage.timestamp);
            talkCard.SetNameChatTalk(string.Empty); // Not used for the moment
            talkCard.SetInvite(inviteRaceId, inviteLegNum);

            newCard.transform.SetParent(rootChatPersoList.transform, false);

            newCard.transform.SetSiblingIndex(childCountIterator);

            newCard.SetActive(true);

            created.Add(newCard);

        }
        Canvas.ForceUpdateCanvases();
        foreach(var card in created) {
            card.SetActive(false);
            card.SetActive(true);
        }

        StartCoroutine(_CoroutineScrollSet(ScrollFriendChat, 0.0f));
    }

    [Serializable]
    private struct ChatMessageBloc
    {
        public bool   isFromUser;
        public string userName;
        public string message;
        public string timestamp;
        public SystemMessage SystemMessage;
    }

    private void _ClearTeamChat(bool clearStoredList = true)
    {
        if (clearStoredList){
            isSetupForTeam = false;
            _listOfChatTeamBloc.Clear();
        }

        int childCountIterator = (rootChatTeamList != null && rootChatTeamList.transform != null) ? rootChatTeamList.transform.childCount : 0;

        for (int i = 0; i < childCountIterator; i++){
            rootChatTeamList.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    private IEnumerator _TeamViewportFill()
    {
        while (!rootChatTeamList.activeInHierarchy)
        {
            yield return new WaitForEndOfFrame();
        }

        SocialMessageBox[] potentialPool        = rootChatTeamList.GetComponentsInChildren<SocialMessageBox>(true);

        List<SocialMessageBox> otherTalk        = new List<SocialMessageBox>();
        List<SocialMessageBox> systemTalk       = new List<SocialMessageBox>();
        List<GameObject> created                = new List<GameObject>();

        foreach (SocialMessageBox message in potentialPool)
        {
            if (!message.IsSystem())
                otherTalk.Add(message);
            else
                systemTalk.Add(message);
        }
        
        int childCountIterator = 0;
        int otherTalkIterator = 0;
        int systemTalkIterator = 0;

        m_showTeamWhiteBG = true;

        foreach (ChatMessageTeam chatMessage in _listOfChatTeamBloc)
        {
            GameObject newCard = null;

            if (chatMessage.isFromUser)
            {
                if (rootChatTeamList.transform.childCount > childCountIterator && otherTalk.Count > otherTalkIterator){
                    newCard = otherTalk[otherTalkIterator].gameObject;
                    otherTalkIterator++;
                    newCard.SetActive(true);
                }
                else{
                    newCard = Instantiate(chatTeamModelPrefab);
                }

                newCard.GetComponent<SocialMessageBox>().SetTextChatTalk(chatMessage.message);
                newCard.GetComponent<SocialMessageBox>().SetTimeChatTalk(chatMessage.timestamp);
                newCard.GetComponent<SocialMessageBox>().SetNameChatTalk(chatMessage.userName);
                newCard.GetComponent<SocialMessageBox>().SetColorNameToOther(false);
                newCard.GetComponent<SocialMessageBox>().SetBgPresence(m_showTeamWhiteBG);

                m_showTeamWhiteBG = !m_showTeamWhiteBG;
            }
            else if (!chatMessage.isFromSystem){
                if (rootChatTeamList.transform.childCount > childCountIterator && otherTalk.Count > otherTalkIterator){
                    newCard = otherTalk[otherTalkIterator].gameObject;
                    otherTalkIterator++;
                    newCard.SetActive(true);
                }
                else{
                    newCard = Instantiate(chatTeamModelPrefab);
                }

                newCard.GetComponent<SocialMessageBox>().SetTextChatTalk(chatMessage.message);
                newCard.GetComponent<SocialMessageBox>().SetTimeChatTalk(chatMessage.timestamp);
                newCard.GetComponent<SocialMessageBox>().SetNameChatTalk(chatMessage.userName);
                newCard.GetComponent<SocialMessageBox>().SetColorNameToOther(true);
                newCard.GetComponent<SocialMessageBox>().SetBgPresence(m_showTeamWhiteBG);

                m_showTeamWhiteBG = !m_showTeamWhiteBG;
            }
            else{
                if (rootChatTeamList.transform.childCount > childCountIterator && systemTalk.Count > systemTalkIterator){
                    newCard = systemTalk[systemTalkIterator].gameObject;
                    systemTalkIterator++;
                    newCard.SetActive(true);
                }
                else{
                    newCard = Instantiate(chatSystemModelPrefab);
                }

                newCard.GetComponent<SocialMessageBox>().SetTextChatTalk(chatMessage.message);
                newCard.GetComponent<SocialMessageBox>().SetTimeChatTalk(chatMessage.timestamp);
                newCard.GetComponent<SocialMessageBox>().SetBgPresence(m_showTeamWhiteBG);

                m_showTeamWhiteBG = !m_showTeamWhiteBG;
            }

            newCard.transform.SetParent(rootChatTeamList.transform, false);

            newCard.transform.SetSiblingIndex(childCountIterator);

            childCountIterator++;

            created.Add(newCard);
        }

        isSetupForTeam = true;
        Canvas.ForceUpdateCanvases();
        foreach(var card in created) {
            card.SetActive(false);
            card.SetActive(true);
        }

        StartCoroutine(_CoroutineScrollSet(ScrollTeamChat, 0.0f));
    }

    private void _PullConversationTeam()
    {
        if (isSetupForTeam && _listOfChatTeamBloc.Count > 0)
            return;

        if(Game.Instance.PlayerDetails.team != null)
            Game.Instance.GameSparksManager.ChatGetTeamConversation(_FinishedConversationGetTeam, _OnGetConversationTeamError, _OnGetConversationTeamError);
    }

    private void _OnGetConversationTeamError(ResponseChatGetTeamConversation response)
    {
        Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", "gamesparks.errors." + response.RCError.Type.ToString(), response.ErrorMessageClean, true));
    }

    private void _FinishedConversationGetTeam(ResponseChatGetTeamConversation response)
    {
        string minDateSave = _listOfChatTeamBloc.Count > 0 ? _listOfChatTeamBloc[0].timestamp : string.Empty;
        string maxDateSave = _listOfChatTeamBloc.Count > 0 ? _listOfChatTeamBloc[_listOfChatTeamBloc.Count - 1].timestamp : string.Empty;

        _listOfChatTeamBloc.Clear();

        foreach (var conversation in response.res)
        {
            var chatMessage = new ChatMessageTeam();

            chatMessage.isFromSystem    = conversation.senderName != null ? false : true;

            if (!chatMessage.isFromSystem)
                chatMessage.isFromUser      = Game.Instance.PlayerDetails.Id == conversation.senderId ? true : false;

            chatMessage.userName        = conversation.senderName;
            chatMessage.message         = conversation.text;
            chatMessage.rawDateTime     = TimeUtils.UnixTimeToDateTime(conversation.ts);
            chatMessage.timestamp       = _FormatTimestampToDelayNow(conversation.ts);

            _listOfChatTeamBloc.Add(chatMessage);
        }

        SortListTeam();

        if (isSetupForTeam && (minDateSave == string.Empty || minDateSave == _listOfChatTeamBloc[0].timestamp) && (maxDateSave == string.Empty || maxDateSave == _listOfChatTeamBloc[_listOfChatTeamBloc.Count - 1].timestamp))
            return;

        _ClearTeamChat(false);
        StartCoroutine(_TeamViewportFill());
    }

    private void SortListTeam(){
        _listOfChatTeamBloc.Sort(ComparerDateTeam);
    }

    [Serializable]
    private struct ChatMessageTeam
    {
        public bool     isFromUser;
        public bool     isFromSystem;
        public string   id;
        public string   userName;
        public string   message;
        public string   timestamp;
        public DateTime rawDateTime;
    }

    /*
        Handle tab view
    */
    private void _OnTabSelected(int index){
        switch (_GetTypeFromTabIndex(index))
        {
        case ContentType.PersonnalChat:
            if (m_idSelectedPlayer != string.Empty)
            {
                ViewFriendGeneral.SetActive(false);
                ViewFriendChat.SetActive(true);
            }
            else
            {
                ViewFriendGeneral.SetActive(true);
                ViewFriendChat.SetActive(false);
            }

            ViewTeamChat.SetActive(false);
            ViewNoTeam.SetActive(false);

            _isInTeamChat = false;
            break;

        case ContentType.TeamChat:

            ViewFriendGeneral.SetActive(false);
            ViewFriendChat.SetActive(false);

            if (Game.Instance != null && Game.Instance.PlayerDetails != null && Game.Instance.PlayerDetails.team != null){
                ViewTeamChat.SetActive(true);
                ViewNoTeam.SetActive(false);

                _isInTeamChat = true;
                _nbUnreadTeam = 0;
                UpdateNbTeamUnread(false);
            }
            else{
                ViewTeamChat.SetActive(false);
                ViewNoTeam.SetActive(true);

                _isInTeamChat = false;
            }
            break;
        }
    }

    private ContentType _GetTypeFromTabIndex(int index){
        return (ContentType)index;
    }

    /*
        Handle loading object
    */

    private void _ShowLoading(){
        LoadingObject.SetActive(true);
    }

    private void _HideLoading(){
        LoadingObject.SetActive(false);
    }

    /*
        Handle submit in input
    */

    private void _ChatPersonalTalkMe(string data)
    {
        if(ChatContentCheck(data) == string.Empty) {
            m_inputFieldChatPersonnal.ClearField();
            return;
        }

        Game.Instance.GameSparksManager.SocialSendConversation(response => _OnSendConversationPersonalRetrieved(response, data), m_idSelectedPlayer, ChatContentCheck(data), _OnSendConversationPersonalError);

        m_inputFieldChatPersonnal.ClearField();
    }

    private void _ChatTeamTalkMe(string data)
    {
        if(ChatContentCheck(data) == string.Empty) {
            m_inputFieldChatTeam.ClearField();
            return;
        }

        Game.Instance.GameSparksManager.ChatSendTeamConversation(response => _OnSendConversationTeamRetrieved(response, data), ChatContentCheck(data), _OnSendConversationPersonalError);
        
        m_inputFieldChatTeam.ClearField();
    }

    public static string ChatContentCheck(string data){
        if (data.Trim().Length == 0)
            data = data.Trim();
        return data;
    }
    private void _OnSendConversationPersonalRetrieved(ResponseSocialSendConversation response, string data)
    {
        SocialMessageBox[] potential = rootChatPersoList.GetComponentsInChildren<SocialMessageBox>(true);
        List<SocialMessageBox> disponibles = new List<SocialMessageBox>();
        foreach(var message in potential) {
            if(!message.IsOther() && !message.IsSystem() && !message.IsInvite() && !message.gameObject.activeSelf) {
                disponibles.Add(message);
            }
        }

        GameObject newCard = null;
        if (disponibles.Count == 0){
            newCard = Instantiate(chatPlayerModelPrefab);
        }
        else{
            newCard = disponibles[0].gameObject;
        }

        newCard.SetActive(true);
        newCard.GetComponent<SocialMessageBox>().SetTextChatTalk(data);
        newCard.GetComponent<SocialMessageBox>().SetNameChatTalk(string.Empty);
        newCard.GetComponent<SocialMessageBox>().SetTimeChatTalk(_FormatNoneToDelayNow());

        newCard.transform.SetParent(rootChatPersoList.transform, false);

        newCard.SetActive(false);
        newCard.transform.SetSiblingIndex(((Component)rootChatPersoList.transform).GetComponentsInChildren<SocialMessageBox>().Count());

        newCard.SetActive(true);

        Canvas.ForceUpdateCanvases();

        StartCoroutine(_CoroutineScrollSet(ScrollFriendChat, 0.0f));
    }

    private void _OnSendConversationTeamRetrieved(ResponseSocialSendConversation response, string data)
    {
    }

    private void _OnSendConversationPersonalError(ResponseSocialSendConversation response)
    {
        Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", "gamesparks.errors." + response.RCError.Type.ToString(), response.ErrorMessageClean, true));
    }

    public void ChatPersonalTalkOther(string id, string displayName, string msg, SystemMessage systemMessage = null)
    {
        if (!IsOpen || id != m_idSelectedPlayer || _isInTeamChat){
            LocalUpdateNbUnread(true);


            int index = -1;

            if (_listConversation.Count != 0 && (index = _listConversation.IndexOf(new ConversationListInfo(id))) < 0)
            {
                _PullConversationList(true);
            }

            if (index >= 0 && _listConversation[index].chatButtonScript != null)
            {
                ConversationListInfo conv = _listConversation[index];
                conv.unread++;
                _listConversation[index] = conv;
                _listConversation[index].chatButtonScript.UnreadGameobject.SetActive(true);
            }

            return;
        }

        bool systemMessageExisted = systemMessage != null;
        bool isInvite = systemMessageExisted && systemMessage.IsInvite;

        SocialMessageBox[] potential = rootChatPersoList.GetComponentsInChildren<SocialMessageBox>(true);
        List<SocialMessageBox> disponibles = new List<SocialMessageBox>();
        foreach(var message in potential) {
            if(message.IsOther() && !message.gameObject.activeSelf && systemMessageExisted == message.IsSystem() && isInvite == message.IsInvite()) {
                disponibles.Add(message);
            }
        }

        GameObject newCard = null;
        if (disponibles.Count == 0){
            if(systemMessageExisted) {
                if(id == systemMessage.EmmitterId) {
                    newCard = Instantiate(m_chatSystemPlayerPrefab);
                }
                else {
                    newCard = Instantiate(m_chatSystemOtherPrefab);
                }
            }
            else {
                newCard = Instantiate(chatOtherModelPrefab);
            }
        }
        else{
            newCard = disponibles[0].gameObject;
        }

        newCard.SetActive(true);
        newCard.GetComponent<SocialMessageBox>().SetTextChatTalk(systemMessageExisted ? systemMessage.Message : msg);
        newCard.GetComponent<SocialMessageBox>().SetNameChatTalk(string.Empty);
        newCard.GetComponent<SocialMessageBox>().SetTimeChatTalk(_FormatNoneToDelayNow());

        newCard.transform.SetParent(rootChatPersoList.transform, false);

        newCard.SetActive(false);
        newCard.transform.SetSiblingIndex(((Component)rootChatPersoList.transform).GetComponentsInChildren<SocialMessageBox>().Count());
        newCard.SetActive(true);


        Canvas.ForceUpdateCanvases();

        StartCoroutine(_CoroutineScrollSet(ScrollFriendChat, 0.0f));
    }

    public void ChatTeamTalkOther(string id, string displayName, string msg)
    {
        if (!IsOpen || (IsOpen && !_isInTeamChat)){
            isSetupForTeam = false;

            UpdateNbTeamUnread(true);
            return;
        }

        float currentScroll = ScrollTeamChat.GetValueSlider();

        SocialMessageBox[] potential = rootChatTeamList.GetComponentsInChildren<SocialMessageBox>(true);
        List<SocialMessageBox> disponibles = new List<SocialMessageBox>();
        foreach(var message in potential) {
            if(message.IsOther() && !message.IsSystem() && !message.gameObject.activeSelf) {
                disponibles.Add(message);
            }
        }

        GameObject newCard = null;
        if (disponibles.Count == 0){
            newCard = Instantiate(chatTeamModelPrefab);
        }
        else{
            newCard = disponibles[0].gameObject;
        }

        newCard.SetActive(true);
        newCard.GetComponent<SocialMessageBox>().SetTextChatTalk(msg);
        newCard.GetComponent<SocialMessageBox>().SetNameChatTalk(displayName);
        newCard.GetComponent<SocialMessageBox>().SetColorNameToOther( id != Game.Instance.PlayerDetails.Id );
        newCard.GetComponent<SocialMessageBox>().SetTimeChatTalk(_FormatNoneToDelayNow());
        newCard.GetComponent<SocialMessageBox>().SetBgPresence(m_showTeamWhiteBG);

        m_showTeamWhiteBG = !m_showTeamWhiteBG;

        newCard.transform.SetParent(rootChatTeamList.transform, false);

        newCard.SetActive(false);
        newCard.transform.SetSiblingIndex(((Component)rootChatTeamList.transform).GetComponentsInChildren<SocialMessageBox>().Count());
        newCard.SetActive(true);

        Canvas.ForceUpdateCanvases();

        if (currentScroll <= 0.001f)
            StartCoroutine(_CoroutineScrollSet(ScrollTeamChat, 0.0f));
    }

    public void ChatTeamTalkSystem(string msg){
        SocialMessageBox[] potential = rootChatTeamList.GetComponentsInChildren<SocialMessageBox>(true);
        List<SocialMessageBox> disponibles = new List<SocialMessageBox>();
        foreach(var message in potential) {
            if(message.IsSystem() && !message.gameObject.activeSelf) {
                disponibles.Add(message);
            }
        }

        GameObject newCard = null;
        if (disponibles.Count == 0){
            newCard = Instantiate(chatSystemModelPrefab);
        }
        else{
            newCard = disponibles[0].gameObject;
        }

        newCard.SetActive(true);
        newCard.GetComponent<SocialMessageBox>().SetTextChatTalk(msg);
        newCard.GetComponent<SocialMessageBox>().SetTimeChatTalk(_FormatNoneToDelayNow());
        newCard.GetComponent<SocialMessageBox>().SetBgPresence(m_showTeamWhiteBG);

        m_showTeamWhiteBG = !m_showTeamWhiteBG;

        newCard.transform.SetParent(rootChatTeamList.transform, false);

        newCard.SetActive(false);
        newCard.transform.SetSiblingIndex(((Component)rootChatTeamList.transform).GetComponentsInChildren<SocialMessageBox>().Count());
        newCard.SetActive(true);

        Canvas.ForceUpdateCanvases();

        StartCoroutine(_CoroutineScrollSet(ScrollTeamChat, 0.0f));

    }

    // ==========================================

    private string _FormatNoneToDelayNow(){

        long valueTimestamp = TimeUtils.DateTimeToTimeUnixS(System.DateTime.UtcNow);

        return _FormatTimestampToDelayNow(valueTimestamp);
    }

    private string _FormatTimestampToDelayNow(long valueTimestamp)
    {
        Localizator localizator = Game.Instance != null ? Game.Instance.Localizator : null;

        System.TimeSpan delay = System.DateTime.UtcNow - TimeUtils.UnixTimeToDateTime(valueTimestamp);

        string valueForDisplay = string.Empty;

        if (delay.TotalMinutes < 1)
            valueForDisplay = "1 " + (localizator ? localizator.GetLoc("vro.app.general.Minute", "Minute").ToLower() : "minute");
        else if (delay.TotalHours < 1)
            valueForDisplay = delay.Minutes + (localizator ? localizator.GetLoc("vro.app.general.MinuteShort", "m").ToLower() : "m");
        else if (delay.TotalDays < 1)
            valueForDisplay = delay.Hours + (localizator ? localizator.GetLoc("vro.app.general.HourShort", "h").ToLower() : "h") + " " + delay.Minutes + (localizator ? localizator.GetLoc("vro.app.general.MinuteShort", "m").ToLower() : "m");
        else
            valueForDisplay = delay.Days + (localizator ? localizator.GetLoc("vro.app.general.DayShort", "d").ToLower() : "d") + " " + delay.Hours + (localizator ? localizator.GetLoc("vro.app.general.HourShort", "h").ToLower() : "h");

        return string.Format(localizator ? localizator.GetLoc("vro.app.information.SocialMainChatTimeSpan", "{0} ago") : "{0} ago", valueForDisplay);
    }

    private IEnumerator _CoroutineScrollSet(ScrollBehavior _scroll, float _target)
    {
        _scroll.ForceValue(_target);

        float timeMax = 0.25f;
        while (_scroll.GetValueSlider() == _target && timeMax > 0)
        {
            yield return new WaitForEndOfFrame();
            timeMax -= Time.deltaTime;
        }

        yield return new WaitForEndOfFrame();

        if (_scroll.GetValueSlider() != _target)
            _scroll.ForceValue(_target);

        while (timeMax > 0)
        {
            _scroll.ForceValue(_target);
            yield return new WaitForEndOfFrame();
            timeMax -= Time.deltaTime;
            if(_scroll.GetValueSlider() == _target)
            {
                break;
            }
            _scroll.ForceValue(_target);
        }

        if (timeMax > 0)
            _scroll.ForceValue(_target);
    }

    // ==========================================

    public void UpdateNbUnread()
    {
        Game.Instance.GameSparksManager.SocialGetNbUnread(_OnGetNbUnreadRetrieved);
    }

    private void UpdateNbTeamUnread(bool increment = false)
    {
        if(increment)
            _nbUnreadTeam++;

        if(m_unreadTeamSignal != null)
            m_unreadTeamSignal.SetActive(_nbUnreadTeam > 0);

        if (OnNbUnreadActualized != null)
            OnNbUnreadActualized(_nbUnreadPersonal + _nbUnreadTeam);
    }

    public void LocalUpdateNbUnread(bool increment = false)
    {
        if(increment)
            _nbUnreadPersonal++;

        if (OnNbUnreadActualized != null)
            OnNbUnreadActualized(_nbUnreadPersonal + _nbUnreadTeam);
    }

    private void _OnGetNbUnreadRetrieved(ResponseSocialGetNbUnread response)
    {
        if (response != null && response.IsValid)
        {
            _nbUnreadPersonal = response.NumMessage;

            _RefreshBtnOrderDisplay();

            if (OnNbUnreadActualized != null)
                OnNbUnreadActualized(_nbUnreadPersonal + _nbUnreadTeam);
        }
        else
        {
            if (OnNbUnreadActualized != null)
                OnNbUnreadActualized(0);
        }
    }

    // ==========================================

    private static int Comparer(ConversationListInfo x, ConversationListInfo y)
    {
        if (x.id == y.id)
            return 0;

        if (x.id == CHAT_COMMUNITY_ID)
            return -1;
        
        if (y.id == CHAT_COMMUNITY_ID)
            return 1;

        if (x.playerName == null && y.playerName == null)
            return 0;

        if (x.playerName == null)
            return -1;

        if (y.playerName == null)
            return 1;

        return (x.playerName.CompareTo (y.playerName));
    }

    private static int ComparerDate(ConversationListInfo x, ConversationListInfo y)
    {
        if (x.id == y.id)
            return 0;

        if (x.id == CHAT_COMMUNITY_ID)
            return -1;
        
        if (y.id == CHAT_COMMUNITY_ID)
            return 1;

        if (x.timestamp >= y.timestamp)
            return -1;

        return 1;
    }

    private static int ComparerUnread(ConversationListInfo x, ConversationListInfo y)
    {
        if(x.id == y.id) 
            return 0;
        
        if (x.id == CHAT_COMMUNITY_ID)
            return -1;
        
        if (y.id == CHAT_COMMUNITY_ID)
            return 1;

        if (x.unread > y.unread)
            return -1;
        else if (x.unread < y.unread)
            return 1;
        else
            return 0;
    }

    private static int ComparerDateTeam(ChatMessageTeam x, ChatMessageTeam y)
    {
        if(x.rawDateTime >= y.rawDateTime)
            return 1;

        return -1;
    }

}
