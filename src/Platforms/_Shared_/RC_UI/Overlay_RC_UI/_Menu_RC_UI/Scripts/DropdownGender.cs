/*
 * Wraps a Dropdown so it lists every Constants.GenderType and keeps the player's stored gender in
 * sync. Init adds options in Enum.GetValues order, and the getters cast the selected index
 * straight back to the enum. Writes through Selection or SelectionStr detach the change listener
 * while they move the index. Only user changes therefore reach _OnValueChanged, which raises
 * OnValueChangeEvent and updates the profile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class DropdownGender : MonoBehaviour
{
    private const string m_emptyField = "-";

    public Action<Constants.GenderType> OnValueChangeEvent;

    private Dropdown m_dropDrown;
    private Constants.GenderType[] m_genderValues;

    private Dropdown _Dropdown
    {
        get
        {
            if (this.m_dropDrown == null)
            {
                this.m_dropDrown = this.GetComponent<Dropdown>();
            }

            return this.m_dropDrown;
        }
    }

    public bool interactable
    {
        get { return this._Dropdown.interactable; }
        set
        {
            this._Dropdown.interactable = value;
        }
    }

    public Constants.GenderType Selection
    {
        // The cast holds only while the enum values run 0, 1, 2… without gaps, so that an option's
        // index equals its value.
        get { return (Constants.GenderType)this._Dropdown.value; }
        set { this.SelectionStr = value.ToString(); }
    }

    public string SelectionStr
    {
        get { return ((Constants.GenderType)this._Dropdown.value).ToString(); }
        set
        {
            // Empty input or the "-" placeholder selects index 0. Matching below is trimmed and
            // case-insensitive, so " nc " selects NC, and an unknown string also falls back to
            // index 0.
            if (string.IsNullOrEmpty(value) || value.Equals(m_emptyField))
            {
                // The listener is removed and re-added only while enabled, because it is attached
                // only between OnEnable and OnDisable.
                if (this.isActiveAndEnabled)
                {
                    this._Dropdown.onValueChanged.RemoveListener(this._OnValueChanged);
                }

                this._Dropdown.value = 0;

                if (this.isActiveAndEnabled)
                {
                    this._Dropdown.onValueChanged.AddListener(this._OnValueChanged);
                }

                return;
            }

            value = value.Trim().ToLower();
            var genderValues = this._GenderValues;
            for (int i = 0; i < genderValues.Length; i++)
            {
                if (genderValues[i].ToString().Trim().ToLower().Equals(value))
                {
                    if (this.isActiveAndEnabled)
                    {
                        this._Dropdown.onValueChanged.RemoveListener(this._OnValueChanged);
                    }

                    this._Dropdown.value = i;

                    if (this.isActiveAndEnabled)
                    {
                        this._Dropdown.onValueChanged.AddListener(this._OnValueChanged);
                    }

                    return;
                }
            }

            if (this.isActiveAndEnabled)
            {
                this._Dropdown.onValueChanged.RemoveListener(this._OnValueChanged);
            }

            this._Dropdown.value = 0;
            if (this.isActiveAndEnabled)
            {
                this._Dropdown.onValueChanged.AddListener(this._OnValueChanged);
            }
        }
    }

    public Constants.GenderType Value
    {
        get { return (Constants.GenderType)this._Dropdown.value; }
    }

    public bool IsInit
    {
        get;
        private set;
    }

    private Constants.GenderType[] _GenderValues
    {
        get
        {
            if (this.m_genderValues == null)
            {
                // Built once and reused by Init and the setters, so option positions and string
                // lookups follow the same order.
                Array arrays = Enum.GetValues(typeof(Constants.GenderType));
                this.m_genderValues = new Constants.GenderType[arrays.Length];
                Array.Copy(arrays, this.m_genderValues, arrays.Length);
            }

            return this.m_genderValues;
        }
    }

    /// <summary>
    /// Clearing first makes repeated calls rebuild the list instead of appending to it. Each label
    /// uses the key "vro.app.user.Gender" plus the enum name; NC falls back to "-" and the others
    /// to their name.
    /// </summary>
    public void Init()
    {
        this._Dropdown.ClearOptions();
        List<string> genders = new List<string>();

        Game game = Game.Instance;
        Localizator localizator = game != null ? game.Localizator : null;

        foreach (var gender in this._GenderValues)
        {
            var genderStr = gender.ToString();
            genders.Add(localizator != null ? localizator.GetLoc("vro.app.user.Gender" + genderStr, genderStr == Constants.GenderType.NC.ToString() ? m_emptyField : genderStr) : (genderStr == Constants.GenderType.NC.ToString() ? m_emptyField : genderStr));
        }

        this._Dropdown.AddOptions(genders);

        this.IsInit = true;
    }

    /// <summary>
    /// Before Init no listener is attached. If Init runs while the component is already enabled,
    /// the listener appears only after the next disable and enable.
    /// </summary>
    private void OnEnable()
    {
        if (!this.IsInit)
        {
            return;
        }
        this._Dropdown.onValueChanged.AddListener(this._OnValueChanged);
    }

    private void OnDisable()
    {
        this._Dropdown.onValueChanged.RemoveListener(this._OnValueChanged);
    }

    /// <summary>
    /// The event fires on every user change, but the profile is touched only when the text differs
    /// from the stored gender. NC is stored as null; if the stored value is already null or empty,
    /// the method returns without marking the profile dirty.
    /// </summary>
    private void _OnValueChanged(int index)
    {
        Constants.GenderType newGender = (Constants.GenderType)index;
        if (this.OnValueChangeEvent != null)
        {
            this.OnValueChangeEvent(newGender);
        }

        Game game = Game.Instance;
        PlayerManager pm = game != null ? game.PlayerManager : null;
        if (pm == null)
        {
            return;
        }

        string valueStr = this.SelectionStr;
        if (!valueStr.Equals(pm.UserInfos.personal.gender))
        {
            if (valueStr.Equals(Constants.GenderType.NC.ToString()))
            {
                valueStr = null;
                if (string.IsNullOrEmpty(pm.UserInfos.personal.gender))
                {
                    return;
                }
            }

            pm.UserInfos.personal.gender = valueStr;
            pm.UserInfos.IsDirty = true;
        }

        return;
    }
}
