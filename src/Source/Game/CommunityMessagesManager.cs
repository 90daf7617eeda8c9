using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Services.GameSparks;
using UnityEngine.Events;

/// <summary>
/// Retrieves a list of community news from the backend
/// </summary>
public class CommunityMessagesManager : Singleton<CommunityMessagesManager> 
{
	//------------------------------------------------------------------------//
	// GENERIC MEMBERS														  //
	//------------------------------------------------------------------------//
	public const string FakeId = "_communityMessages";
	public const string FakeConversationDisplayName = "Harbour News";
	
	// Content
	public List<CommunityMessage> Messages = new List<CommunityMessage>();

	// Signals
	public UnityEvent OnMessageRetreived = new UnityEvent();

	//------------------------------------------------------------------------//
	// GETTERS																  //
	//------------------------------------------------------------------------//
	public bool HasMessages { get { return Messages.Count > 0; } }
	public bool HasUnreadMessages { get { return NumUnreadMessages > 0; }}
	public int NumUnreadMessages
	{
		get
		{
			int numMsgs = Messages.Count;
			int count = 0;
			for (int i = 0; i < numMsgs; i++)
			{
				if (Messages[i].ShouldBeRead)
					++count;
			}
			return count;
		}
	}

	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	protected override void OnAwake()
	{
		base.OnAwake();

		// Never destroy our manager
		GameObject.DontDestroyOnLoad(this);
	}

	private void Start()
	{
		RetrieveMessages();

		// Whenever localization finishes loading, it should auto-retrieve messages.. to ensure the correct language version is loaded
		Localizator.OnLocalizationLoaded += RetrieveMessages;
	}

	//------------------------------------------------------------------------//
	// OTHER METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Retreive CMs in the current language
	/// </summary>
	public void RetrieveMessages()
	{
		GameObjectExtensions.StopAndStartCoroutine(this, "_RetreiveMessages");
	}

	/// <summary>
	/// Called when a CM has been read/viewed by the player
	/// </summary>
	public void OnRead(bool shouldFireRetreivalEvent = true)
	{
		CommunityMessage.OnRead();

		// Fire off events
		if (shouldFireRetreivalEvent && OnMessageRetreived != null)
		{
			OnMessageRetreived.Invoke();
		}
	}

	/// <summary>
	/// Generates a social conversation equivalent of the CMs we have
	/// </summary>
	public ResponseSocialGetConversation ToSocialConversation()
	{
		int numMessages = Messages.Count;
		if (numMessages == 0)
		{
			return null;
		}

		ResponseSocialGetConversation response = new ResponseSocialGetConversation();
		response.IsValid = true;
		response.res = new List<SocialConversationStruct>();
		for (int i = 0; i < numMessages; i++)
		{
			response.res.Add(
				new SocialConversationStruct
				{
					sender = CommunityMessagesManager.FakeId,
					ts = Messages[i].SendTS,
					text = Messages[i].Message
				}
			);
		}
		return response;
	}

	//------------------------------------------------------------------------//
	// COROUTINES															  //
	//------------------------------------------------------------------------//
	private IEnumerator _RetreiveMessages()
	{
		yield return new WaitUntil(() => { return GameSparks.Core.GS.Available && GameSparks.Core.GS.Authenticated; });
		if (Game.Instance == null || Game.Instance.GameSparksManager == null || Game.Instance.Localizator == null) yield break;
		yield return new WaitUntil(() => { return Game.Instance.Localizator.IsCurrentLanguageLoaded; });

		// Clear out
		Messages.Clear();
		bool isDone = false;
		Game.Instance.GameSparksManager.GetCommunityMessages(
			(response) => {

				if (response != null && response.IsValid && !response.HasError)
				{
					Messages = response.Messages;
				}

				// Finish
				isDone = true;
			},
			(Game.Instance.Localizator != null) ? Game.Instance.Localizator.CurrentLanguage.ToUpper() : null
		);

		yield return new WaitUntil(() => { return isDone; });

		Debug.LogFormat("{0} CM messages retrieved".ColorTo("7a92ffff"), Messages.Count.ToString().ColorTo("ffce00ff"));

		// Signal
		if (OnMessageRetreived != null) OnMessageRetreived.Invoke();
	}
}
