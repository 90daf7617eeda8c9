/*
 * Ties three DateDropdown controls (day, month, year) to a birthdate held as a Unix-seconds
 * string. Writing either timestamp property fills the dropdowns from the local date while the
 * listeners are detached. A user change to any dropdown runs UpdateTimeStamp, which rebuilds the
 * seconds value and stores its milliseconds form in the player's profile, marking it dirty.
 */
using System;
using System.Text;
using UnityEngine;

public class DropdownsDate : MonoBehaviour
{
    [SerializeField]
    private DateDropdown m_dropdownDay = null;

    [SerializeField]
    private DateDropdown m_dropdownMonth = null;

    [SerializeField]
    private DateDropdown m_dropdownYear = null;

    /// <summary>
    /// Seconds since the Unix epoch as text, or null when no full date is set.
    /// </summary>
    private string m_timeStampValueSStr;

    public bool interactable
    {
        get { return this.m_dropdownDay.interactable && this.m_dropdownMonth.interactable && this.m_dropdownYear.interactable; }
        set
        {
            this.m_dropdownYear.interactable = this.m_dropdownMonth.interactable = this.m_dropdownDay.interactable = value;
        }
    }

    public string TimeStampStrSeconds
    {
        get { return this.m_timeStampValueSStr; }
        set
        {
            // Empty or non-numeric input clears the value and resets all three dropdowns to their
            // defaults.
            if (string.IsNullOrEmpty(value))
            {
                this.m_timeStampValueSStr = null;
                this.m_dropdownDay.SetToDefault();
                this.m_dropdownMonth.SetToDefault();
                this.m_dropdownYear.SetToDefault();
                return;
            }

            long tss;
            if (!long.TryParse(value, out tss))
            {
                this.m_timeStampValueSStr = null;
                this.m_dropdownDay.SetToDefault();
                this.m_dropdownMonth.SetToDefault();
                this.m_dropdownYear.SetToDefault();
                return;
            }

            // gameSparks get distributes timestamp value by the seconds
            this.m_timeStampValueSStr = value;
            // Listeners are detached only while enabled, since only then are they attached, so the
            // Value assignments below do not reach UpdateTimeStamp.
            if (this.isActiveAndEnabled)
            {
                this._ClearListeners();
            }

            DateTime birthDate = TimeUtils.UnixTimeToDateTime(tss).ToLocalTime();

            this.m_dropdownDay.Value = birthDate.Day;
            this.m_dropdownMonth.Value = birthDate.Month;
            this.m_dropdownYear.Value = birthDate.Year;

            if (this.isActiveAndEnabled)
            {
                this._InitListeners();
            }
        }
    }
    
    public string TimeStampStrMilliseconds
    {
        // The milliseconds form is the seconds text with "000" appended, so "1000000000" becomes
        // "1000000000000".
        get
        {
            if (string.IsNullOrEmpty(this.m_timeStampValueSStr))
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(this.m_timeStampValueSStr);
            return sb.Append("000").ToString();
        }
        set
        {
            // Drops the last three digits, so "1000000000000" becomes "1000000000"; strings under
            // four characters reset the dropdowns.
            if (string.IsNullOrEmpty(value) || value.Length < 4)
            {
                this.m_timeStampValueSStr = null;
                this.m_dropdownDay.SetToDefault();
                this.m_dropdownMonth.SetToDefault();
                this.m_dropdownYear.SetToDefault();
                return;
            }

            this.TimeStampStrSeconds = value.Substring(0, value.Length - 3);
        }
    }

    private void OnEnable()
    {
        this._InitListeners();
    }

    private void OnDisable()
    {
        this._ClearListeners();
    }

    /// <summary>
    /// The parameters are not read; all three dropdowns are read again. Any part below 1 leaves the
    /// value null. A null value skips the equality check, so the stored birthdate is cleared and
    /// marked dirty, while an unchanged non-null value returns early.
    /// </summary>
    private void UpdateTimeStamp(int value, DateDropdown.FillType type)
    {
        int day = this.m_dropdownDay.Value;
        int month = this.m_dropdownMonth.Value;
        int year = this.m_dropdownYear.Value;

        if (day < 1 || month < 1 || year < 1)
        {
            this.m_timeStampValueSStr = null;
        }
        else
        {
            // here, timestamp value distributed with gameSparks get are distributed by seconds AND NOT milliseconds
            this.m_timeStampValueSStr = TimeUtils.DateTimeToTimeUnixS(new DateTime(year, month, day)).ToString();
        }

        Game game = Game.Instance;
        PlayerManager pm = game != null ? game.PlayerManager : null;
        if (pm == null)
        {
            return;
        }

        string valueStr = this.TimeStampStrMilliseconds;
        if (valueStr != null && valueStr.Equals(pm.UserInfos.personal.birthdate))
        {
            return;
        }

        pm.UserInfos.personal.birthdate = valueStr;
        pm.UserInfos.IsDirty = true;
    }
    
    private void _InitListeners()
    {
        this.m_dropdownDay.OnValueChangeEvent += this.UpdateTimeStamp;
        this.m_dropdownMonth.OnValueChangeEvent += this.UpdateTimeStamp;
        this.m_dropdownYear.OnValueChangeEvent += this.UpdateTimeStamp;
    }

    private void _ClearListeners()
    {
        this.m_dropdownDay.OnValueChangeEvent -= this.UpdateTimeStamp;
        this.m_dropdownMonth.OnValueChangeEvent -= this.UpdateTimeStamp;
        this.m_dropdownYear.OnValueChangeEvent -= this.UpdateTimeStamp;
    }
}
