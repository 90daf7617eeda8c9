using System;
using UnityEngine;
using UnityEngine.UI;

namespace TalriRia
{
	/// <summary>
	/// One member on the team panel: avatar, name, flag, role and VSR level.
	/// The member's button stands on the same object: a click gives the panel this displayer (UserId).
	/// </summary>
	[RequireComponent(typeof(ButtonScaleOnMouse))]
	public class TeamMemberDisplayer : MonoBehaviour
	{
		[SerializeField]
		private Text m_labelName = null;
		[SerializeField]
		private Text m_labelRole = null;
		[SerializeField]
		private Text m_labelVSRLevel = null;
		[SerializeField]
		private FlagDisplayer m_flag = null;
		[SerializeField]
		private AvatarMarker m_avatar = null;

		private ButtonScaleOnMouse m_button = null;
		private bool m_isClickable = false;

		public string UserId { get; private set; }

		public ButtonScaleOnMouse Button
		{
			get
			{
				if (m_button == null)
				{
					m_button = GetComponent<ButtonScaleOnMouse>();
				}
				return m_button;
			}
		}

		/// <summary> Only a clickable member opens the coach/ban bubble </summary>
		public bool IsClickable
		{
			get
			{
				return m_isClickable;
			}
			set
			{
				m_isClickable = value;
				Button.IsEnabled = value;
			}
		}

		/// <summary> Side of the member's box the bubble opens from </summary>
		public Vector2 Pivot
		{
			get
			{
				return GetComponent<RectTransform>().pivot;
			}
			set
			{
				GetComponent<RectTransform>().pivot = value;
			}
		}

		public void Load(string id, string name, TeamRole role, int vsrLevel, string country, string avatarHash, string avatarPict, Action callback = null)
		{
			UserId = id;
			m_labelName.text = name;
			m_labelRole.text = TeamUtils.RoleToString(role);
			m_labelVSRLevel.text = vsrLevel > 0 ? vsrLevel.ToString() : "-";

			m_flag.gameObject.SetActive(!string.IsNullOrEmpty(country));
			if (!string.IsNullOrEmpty(country))
			{
				m_flag.Load(country);
			}

			m_avatar.DisplayAvatarWithHash(avatarHash, string.IsNullOrEmpty(avatarPict) ? "default" : avatarPict);

			if (callback != null)
			{
				callback();
			}
		}

		public void Clear()
		{
			UserId = null;
			m_labelName.text = null;
			m_labelRole.text = null;
			m_labelVSRLevel.text = null;
			m_avatar.Clear();
		}
	}
}
