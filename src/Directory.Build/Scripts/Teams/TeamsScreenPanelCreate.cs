/*
 * A Unity panel that either creates a new team or edits an existing one through the GameSparks
 * manager. Show first makes sure the static emblem tag list on TeamPopupEscutcheon is loaded, then
 * picks a random emblem. If a team id was given, it fetches that team, fills the inputs and stores
 * a snapshot in ModifyOrigData; otherwise it prepares for creation. When the validator fires,
 * _OnValidate sends either a create request or a modify request holding only the fields CheckDirty
 * found changed. The response handlers hide the loading view and report back to TeamsScreen.
 * OnEnable must run before Show's dropdown handling so the dropdown has its options and its change
 * listener.
 */
using Services.GameSparks;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TeamsScreenPanelCreate : TeamScreenPanel
{
    /// <summary>
    /// The values sent to the server are read from the Text labels, while Show writes loaded values
    /// into the InputFields.
    /// </summary>
    [Serializable]
    public class InputsData
    {
        public Text             LabelTeam;
        public Text             LabelDescription;
        public Text             LabelAccessKey;
        public InputField       InputFieldTeam;
        public InputField       InputFieldDescription;
        public InputField       InputFieldAccessKey;
        public UIValidator      Validator;
    }
    /// <summary>
    /// Holds the team's values as loaded by Show. After CheckDirty it holds only the changed
    /// fields, with null for each unchanged one, and is then passed field by field to ModifyTeam.
    /// Because CheckDirty overwrites the snapshot, Set or Clear must run again before another
    /// comparison.
    /// </summary>
    public class ModifyOrigData
    {
        public string           Name;
        public string           Description;
        public TeamAccessType?  AccessTypeNullable;
        public string           AccessKey;
        public string           Country;
        public int?             VSRLevelNullable;
        public string           EmblemTag;

        /// <summary>
        /// Clear goes through Set's defaults, so AccessTypeNullable ends up Restricted rather than
        /// null, and CheckDirty can read its Value.
        /// </summary>
        public void Clear()
        {            
                                        Set();
        }
        /// <summary>
        /// Every field is overwritten, including Country and the VSR level, which Show never passes
        /// and so stay null and 0.
        /// </summary>
        public void Set (string name = null, string description = null,
                        TeamAccessType accessType = TeamAccessType.Restricted,
                        string accessKey = null,
                        string emblemTag = null,
                        string country = null,
                        int vsrLevel = 0)
        {
                                        Name                    = name;
                                        Description             = description;
                                        AccessTypeNullable      = accessType;
                                        AccessKey               = accessKey;
                                        Country                 = country;
                                        VSRLevelNullable        = vsrLevel;
                                        EmblemTag               = emblemTag;
        }
        /// <summary>
        /// Compares each stored field with the current UI. A changed field takes the new value and
        /// marks the data dirty; an unchanged field is set to null so the request leaves it out.
        /// Example: loaded name "Wolves" with label "Wolves", and description "a" now "b", gives
        /// Name null, Description "b", and a return of true.
        /// </summary>
        public bool CheckDirty(InputsData panelInputData, string selectedEmblemTag)
        {
                                        bool isDirty = false;
                                        if (Name != panelInputData.LabelTeam.text)
                                        {
                                                                        Name            = panelInputData.LabelTeam.text;
                                                                        isDirty         = true;
                                        }
                                        else                            Name            = null;
                                        if(Description != panelInputData.LabelDescription.text)
                                        {
                                                                        Description     = panelInputData.LabelDescription.text;
                                                                        isDirty         = true;
                                        }
                                        else                            Description     = null;
                                        // The access type follows whether the access key field is
                                        // active, which _OnTypeDropdownValueChange controls
                                        // through its container. A hidden field gives Public.
                                        TeamAccessType accessType       = panelInputData.InputFieldAccessKey.isActiveAndEnabled ? TeamAccessType.Restricted : TeamAccessType.Public;
                                        if (AccessTypeNullable.Value != accessType)
                                        {
                                                                        AccessTypeNullable  = accessType;
                                                                        // A switch to Restricted sends the current key with
                                                                        // the new type. A switch to Public sends a null key.
                                                                        AccessKey = (accessType == TeamAccessType.Restricted ? 
                                                                                        panelInputData.LabelAccessKey.text : 
                                                                                            null);
                                                                        isDirty             = true;
                                        }
                                        else if (accessType == TeamAccessType.Restricted)
                                        {
                                            if (AccessKey != panelInputData.LabelAccessKey.text)
                                            {
                                                                        AccessKey           = panelInputData.LabelAccessKey.text;
                                                                        isDirty             = true;
                                            }
                                            else                        AccessKey           = null;
                                        }
                                        else                            AccessKey           = null;
                                        // selectedEmblemTag is the panel's SelectedTag, which Show
                                        // starts from the team's BadgeId.
                                        if (EmblemTag != selectedEmblemTag)
                                        {
                                                                        EmblemTag           = selectedEmblemTag;
                                                                        isDirty             = true;
                                        }
                                        else                            EmblemTag           = null;
                                        // This panel never edits country or VSR level, so these
                                        // are always null. _OnValidate then turns the null level
                                        // into 0.
                                        Country = null;
                                        VSRLevelNullable = null;
                                        return isDirty;
        }
    }

    [Header("Inputs")]
    [SerializeField] InputsData             m_inputsData;
    /// <summary>
    /// Option index 0 is Public and index 1 is Restricted, following the order in
    /// _InitTypeDropdown.
    /// </summary>
    [SerializeField] Dropdown               m_typeDropdown;
    /// <summary>
    /// Shown only for the Restricted option. Its active state is what CheckDirty reads as the
    /// access type.
    /// </summary>
    [SerializeField] GameObject             m_accessKeyContainer;
    
    [Header("Emblems")]
    [SerializeField] TeamEmblemLoader       m_emblemIcon;
    [SerializeField] TeamPopupEscutcheon    m_popupEmblems;
    /// <summary>
    /// Each non-null button opens the emblem popup. Listeners are set in OnEnable.
    /// </summary>
    [SerializeField] ButtonScaleOnMouse[]   m_buttonsShowPopupEmblems;

    [Header("Validate/Cancel")]
    [SerializeField] Text                   m_validationButtonLabel;
    [SerializeField] ButtonScaleOnMouse     m_buttonCancel;
    [SerializeField] GameObject             m_buttonCancelContainer;

    /// <summary>
    /// The emblem tag used for create and modify. Show, the emblem popup's choice and Reset set it.
    /// </summary>
    public string SelectedTag { get; private set; }

    /// <summary>
    /// The snapshot of the edited team, reused for every Show.
    /// </summary>
    ModifyOrigData m_modificationData = new ModifyOrigData();
    List<string> m_typeDropdownOptions = new List<string>();
    /// <summary> Loads the emblem tags from the list of emblem image urls, keeping the png ones </summary>
    public static IEnumerator FillEmblemsTagsCollection()
    {
        int numTags = TeamPopupEscutcheon.Tags != null ? TeamPopupEscutcheon.Tags.Count : 0;
        if(numTags != 0) yield break;
        WWW www = new WWW(TeamPopupEscutcheon.UrlEmblemsImagesBig);
        yield return www;
        string jsonStr = www.text;
        // A reply that is not a JSON array deserializes to null and is treated like an empty list.
        List<object> jsonList = !string.IsNullOrEmpty(jsonStr) ? MiniJSON.Json.Deserialize(jsonStr) as List<object> : null;
        int numUrls = jsonList != null ? jsonList.Count : 0;
        if(numUrls <= 0)
        {
            TeamPopupEscutcheon.Tags = null;
            yield break;
        }
        TeamPopupEscutcheon.Tags = new List<string>();
        // Spreads parsing over frames. The counter reaches 21 first at index 20, then yields and
        // restarts, so a frame passes about every 21 entries.
        int loadBatch = 20;
        int loadCounter = 0;
        for(int i = 0; i < numUrls; i++)
        {
            loadCounter++;
            if(loadCounter > loadBatch)
            {
                loadCounter = 0;
                yield return null;
            }
            string tag = jsonList[i] != null ? jsonList[i].ToString() : null;
            if (string.IsNullOrEmpty(tag)) continue;
            // Entries without ".png" are skipped. Anything after the last ".png" is dropped along
            // with it.
            int index = tag.LastIndexOf(".png");
            if (index < 0) continue;
            tag = tag.Substring(0, index);
            // With no slash, LastIndexOf gives -1, so index becomes 0 and the whole name is kept.
            // A name ending in "/" gives an index equal to the length and is skipped.
            index = tag.LastIndexOf("/") + 1;
            if (index < 0 || index >= tag.Length) continue;
            tag = tag.Substring(index);
            if (tag.Length <= 0) continue;
            TeamPopupEscutcheon.Tags.Add(tag);
        }
        // An all-invalid list is turned back into null, so callers can treat null as "no tags".
        numTags = TeamPopupEscutcheon.Tags.Count;
        if (numTags <= 0) TeamPopupEscutcheon.Tags = null;
    }
        
    /// <summary>
    /// Listeners are removed before being added, so enabling the panel again does not stack
    /// duplicate handlers.
    /// </summary>
    void OnEnable()
    {
                                            _InitTypeDropdown();
                                            m_inputsData.Validator.RemoveAllListeners();
                                            m_inputsData.Validator.AddValidationListener(_OnValidate);
                                            m_buttonCancel.RemoveAllClickListeners();
                                            m_buttonCancel.AddClickListener(_OnCancel);
        {
            int numButtons = m_buttonsShowPopupEmblems != null ? m_buttonsShowPopupEmblems.Length : 0;
            for(int i = 0; i < numButtons; i++)
            {
                ButtonScaleOnMouse button = m_buttonsShowPopupEmblems[i];
                if(button == null) continue;
                button.RemoveAllClickListeners();
                button.AddClickListener(_ShowEmblemsPopup);
            }
        }
    }

    // [TeamScreenPanel]
    public override void Reset()
    {
                                            // The container is also toggled directly, because
                                            // assigning the value it already has does not raise
                                            // onValueChanged.
                                            m_typeDropdown.value                = 0;
                                            m_inputsData.InputFieldAccessKey.text = null;
                                            _OnTypeDropdownValueChange(
                                                m_typeDropdown.value);
                                            // Clears the tag and the shown emblem. Show picks a
                                            // new tag the next time it runs.
                                            SelectedTag = null;
                                            m_emblemIcon.Clear();
    }
    /// <summary>
    /// Loads the tags, picks a random emblem, activates the panel, then fills it for edit or create
    /// mode. The callback always gets true, even when the team fetch returned nothing.
    /// </summary>
    public override IEnumerator Show(string teamId, Action<bool> callback = null)
    {
        TeamId = teamId;

        yield return FillEmblemsTagsCollection();
        int numTags = TeamPopupEscutcheon.Tags != null ? TeamPopupEscutcheon.Tags.Count : 0;
        // Random.Range with ints excludes the upper bound, so the index stays in 0..numTags-1. In
        // edit mode a loaded team replaces this choice with its BadgeId.
        SelectedTag = numTags > 0 ? TeamPopupEscutcheon.Tags[UnityEngine.Random.Range(0, numTags)] : null;
        
        // Activating here triggers OnEnable if the panel was inactive, so dropdown options and
        // listeners exist before the value is set below.
        gameObject.SetActive(true);

        Localizator localizator = Game.Instance != null ? Game.Instance.Localizator : null;

        if (teamId != null)
        {
                                        m_buttonCancelContainer.SetActive(true);
                                        m_validationButtonLabel.text    = localizator != null ? localizator.GetLoc("vro.app.teams.PanelModifyButtonLabelConfirm", "Modify") : "Modify";
            // Send request to get team details
            bool isDataLoaded               = false;
            TeamExtendedData data           = null;
            // The callback only records the result. The coroutine waits on the flag, and a null or
            // invalid response leaves data null, which clears the snapshot.
            Game.Instance.GameSparksManager.GetTeam(response =>
            {
                                        data                                = response != null && response.IsValid ? response.Data : null;
                                        isDataLoaded                        = true;
            }, teamId);
            yield return new WaitUntil(() => isDataLoaded);
            
            if (data != null)
            {
                                        m_inputsData.InputFieldTeam.text    = data.Definition.Name;
                                        m_inputsData.InputFieldDescription.text = data.Definition.Description;
                if(data.Definition.AccessType == TeamAccessType.Restricted)
                {
                                        m_typeDropdown.value                    = 1;
                    // When the panel is not active and enabled, the container is toggled directly
                    // so the access key field still matches the loaded type.
                    if(!isActiveAndEnabled) _OnTypeDropdownValueChange(m_typeDropdown.value);
                                        m_inputsData.InputFieldAccessKey.text   = data.Definition.Password;
                }
                else
                {
                                        m_typeDropdown.value                    = 0;
                    if(!isActiveAndEnabled) _OnTypeDropdownValueChange(m_typeDropdown.value);
                                        // The chained assignment also clears Definition.Password,
                                        // so the snapshot gets a null key for a public team. This
                                        // matches what CheckDirty compares against.
                                        m_inputsData.InputFieldAccessKey.text   = data.Definition.Password = null;
                }
                                        SelectedTag                             = data.Definition.BadgeId;
                                        // The snapshot is taken after the inputs are filled, so it
                                        // matches what the UI shows until the user edits it.
                                        m_modificationData.Set(data.Definition.Name,
                                                               data.Definition.Description,
                                                               data.Definition.AccessType,
                                                               data.Definition.Password,
                                                               SelectedTag);
            }
            else                        m_modificationData.Clear();
        }
        else
        {
                                        m_validationButtonLabel.text    = localizator != null ? localizator.GetLoc("vro.app.teams.PanelCreateButtonLabelConfirm", "Create") : "Create";
                                        m_modificationData.Clear();
                                        m_buttonCancelContainer.SetActive(false);
        }
        // Loads the icon and stores the tag. The tag may be null when no emblem tags could be
        // loaded.
        _OnEmblemTagSelected(SelectedTag);

        if (callback != null) callback(true);
    }
    
    /// <summary>
    /// Both lists are cleared first, because OnEnable runs this each time and would otherwise add
    /// duplicate options. The add order fixes index 0 as Public and index 1 as Restricted.
    /// </summary>
    void _InitTypeDropdown()
    {
                                        m_typeDropdownOptions.Clear();
                                        m_typeDropdown.options.Clear();
                                        m_typeDropdownOptions.Add(TeamUtils.AccessTypeToString(TeamAccessType.Public));
                                        m_typeDropdownOptions.Add(TeamUtils.AccessTypeToString(TeamAccessType.Restricted));
                                        m_typeDropdown.AddOptions(m_typeDropdownOptions);
                                        m_typeDropdown.onValueChanged.RemoveAllListeners();
                                        m_typeDropdown.onValueChanged.AddListener(_OnTypeDropdownValueChange);
    }
    void _OnTypeDropdownValueChange(int index)
    {
                                        if (index == 0)             m_accessKeyContainer.SetActive(false);
                                        else                        m_accessKeyContainer.SetActive(true);
    }

    /// <summary>
    /// In edit mode an unchanged form just leaves edit mode without a request. Creation sends
    /// "public" with no key for option 0, or "private" with the access key label's text.
    /// </summary>
    void _OnValidate()
    {
                                        if (Game.Instance == null || Game.Instance.GameSparksManager == null)
                                        {
                                            Debug.LogError(string.Format("Could not {0} team as GameSparks manager could not be found".ColorTo("ff4000ff"), TeamId != null?"modify":"create"));
                                            return;
                                        }
        if (TeamId != null)
        {
            if(!m_modificationData.CheckDirty(m_inputsData, SelectedTag))
            {
                _OnCancel();
                return;
            }
                                        // The loading view shown here is hidden again in
                                        // _OnModifyTeamResponse.
                                        Singleton<TeamsScreen>.Instance.ShowLoading();
                                        Game.Instance.GameSparksManager.ModifyTeam(_OnModifyTeamResponse,
                                                                                   m_modificationData.Name,
                                                                                   m_modificationData.Description,
                                                                                   m_modificationData.EmblemTag,
                                                                                   m_modificationData.AccessTypeNullable,
                                                                                   m_modificationData.AccessKey,
                                                                                   m_modificationData.Country,
                                                                                   m_modificationData.VSRLevelNullable.HasValue ? m_modificationData.VSRLevelNullable.Value : 0);
        }
        else
        {
                                        // The loading view shown here is hidden again in
                                        // _OnCreateTeamResponse.
                                        Singleton<TeamsScreen>.Instance.ShowLoading();
            if(m_typeDropdown.value == 0)
            {
                                        Game.Instance.GameSparksManager.CreateTeam(_OnCreateTeamResponse,
                                                                                   m_inputsData.LabelTeam.text,
                                                                                   SelectedTag, m_inputsData.LabelDescription.text,
                                                                                   "public",
                                                                                   null);
            }
            else
            {
                                        Game.Instance.GameSparksManager.CreateTeam(_OnCreateTeamResponse,
                                                                                   m_inputsData.LabelTeam.text,
                                                                                   SelectedTag, m_inputsData.LabelDescription.text,
                                                                                   "private",
                                                                                   m_inputsData.LabelAccessKey.text);
            }
        }
    }
    /// <summary>
    /// Leaves edit mode on the TeamsScreen singleton without saving.
    /// </summary>
    void _OnCancel()
    {
                                        Singleton<TeamsScreen>.Instance.EditMode = false;
    }
    /// <summary>
    /// Hides loading first on both outcomes. A failure is only logged, and the panel stays as it
    /// is.
    /// </summary>
    void _OnCreateTeamResponse(ResponseCreateTeam response)
    {
                                        Singleton<TeamsScreen>.Instance.HideLoading();
                                        if (response != null && response.IsValid)
                                        {
                                            Singleton<TeamsScreen>.Instance.OnTeamCreated(response.TeamData);
                                        }
                                        else
                                        {
                                            Debug.LogFormat("Team creation failure".ColorTo("ee0000ff"));
                                        }
    }
    void _OnModifyTeamResponse(ResponseModifyTeam response)
    {
                                        Singleton<TeamsScreen>.Instance.HideLoading();
                                        // Reset on every response, successful or not, before the
                                        // outcome is checked.
                                        RequestGetTeam.CallRateS        = 0;
                                        // Only a valid response leaves edit mode. A failure is
                                        // logged and the form stays open.
                                        if (response != null && response.IsValid)
                                        {
                                            Singleton<TeamsScreen>.Instance.EditMode = false;
                                        }
                                        else
                                        {
                                            Debug.LogFormat("Team modification failure".ColorTo("ee0000ff"));
                                        }
    }
    void _OnEmblemTagSelected(string tag)
    {
                                        // The assignment inside the call both stores the tag and
                                        // loads its icon, so SelectedTag and the shown emblem stay
                                        // in step.
                                        m_emblemIcon.Load(SelectedTag = tag);
    }
    void _ShowEmblemsPopup()
    {
                                        // The popup gets the current tag and _OnEmblemTagSelected
                                        // as its callback.
                                        m_popupEmblems.Show(_OnEmblemTagSelected, SelectedTag);
    }
}
