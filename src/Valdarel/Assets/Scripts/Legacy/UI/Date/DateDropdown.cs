/*
 * Wraps a Unity Dropdown so it can pick the day, month or year of a date, depending on the
 * serialized type. Init fills the options, with index 0 as a "-" placeholder, and then resets the
 * selection to it. User changes arrive through the onValueChanged listener, which updates the
 * stored value and raises OnValueChangeEvent. The Value and SetToDefault setters detach that
 * listener while they set the index, so setting a value from code raises no event. The listener is
 * attached only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Dropdown))]
public class DateDropdown : MonoBehaviour
{
    /// <summary>
    /// Year options cover the current year and the 100 years before it, 101 entries after the
    /// placeholder.
    /// </summary>
    public const int YearRange = 100;

    /// <summary>
    /// Receives the new value and the dropdown type: day or month index, full year, or 0 for the
    /// placeholder.
    /// </summary>
    public Action<int, FillType> OnValueChangeEvent;
    
    private Dropdown m_dropDown;
    
    [SerializeField]
    private FillType m_type;
    
    private bool m_isInit;
    /// <summary>
    /// -1 means no value set since the last reset.
    /// </summary>
    private int m_value = -1;
    
    public int Value
    {
        get
        {
            // With no value set, the getter reports today's day, month or year instead of the
            // placeholder.
            if (m_value == -1)
            {
                if (m_type == FillType.Days)
                {
                    return DateTime.Today.Day;
                }
                else if (m_type == FillType.Months)
                {
                    return DateTime.Today.Month;
                }
                else if (m_type == FillType.Year)
                {
                    return DateTime.Today.Year;
                }
                
                return 0;
            }
            return m_value;
        }
        set
        {
            // Value may be set before Awake has run, so the options are built first.
            if (!m_isInit)
                Init();
            
            if (m_type == FillType.Days)
            {
                if (value <= 0 || value > 31)
                    return;

                m_value = value;
                
                // The listener is attached only while enabled, so it is detached only in that
                // state, which keeps OnEnable and OnDisable balanced.
                if (isActiveAndEnabled)
                    _Dropdown.onValueChanged.RemoveListener(_OnValueChange);
                
                // Day and month options sit at their own number, so day 7 is index 7.
                _Dropdown.value = value;
                
                if (isActiveAndEnabled)
                    _Dropdown.onValueChanged.AddListener(_OnValueChange);
            }

            if (m_type == FillType.Months)
            {
                if (value <= 0 || value > 12)
                    return;
                
                m_value = value;
                
                if (isActiveAndEnabled)
                    _Dropdown.onValueChanged.RemoveListener(_OnValueChange);
                
                _Dropdown.value = value;
                
                if (isActiveAndEnabled)
                    _Dropdown.onValueChanged.AddListener(_OnValueChange);
            }
            
            if (m_type == FillType.Year)
            {
                // This is the offset back from the current year; only 0 to 100 have an option.
                int year = DateTime.Today.Year - value;
                
                if (year < 0 || year > YearRange)
                    return;
                
                m_value = value;
                
                if (isActiveAndEnabled)
                    _Dropdown.onValueChanged.RemoveListener(_OnValueChange);
                
                // If the current year is Y, value Y-5 gives an offset of 5 and index 6. Index 1
                // holds Y, so index 6 holds Y-5.
                _Dropdown.value = year + 1;
                
                if (isActiveAndEnabled)
                    _Dropdown.onValueChanged.AddListener(_OnValueChange);
            }
        }
    }

    public int DropdownValue
    {
        get
        {
            return _Dropdown.value;
        }
        set
        {
            if (!m_isInit)
                Init();
            
            _Dropdown.value = value;

            // When disabled, no listener is attached, so the handler is called directly to update
            // the value and raise the event.
            if (!isActiveAndEnabled)
            {
                _OnValueChange(value);
            }
        }
    }
    
    public FillType Type
    {
        get
        {
            return m_type;
        }
    }
    
    public enum FillType
    {
        Days,
        Months,
        Year
    }

    private Dropdown _Dropdown
    {
        get
        {
            if (m_dropDown == null)
            {
                m_dropDown = GetComponent<Dropdown>();
            }

            return m_dropDown;
        }
    }
    
    public bool interactable
    {
        get
        {
            return _Dropdown.interactable;
        }
        set
        {
            _Dropdown.interactable = value;
        }
    }

    private void Awake()
    {
        if (!m_isInit)
            Init();
    }
    
    public void Init()
    {
        // Options are rebuilt from scratch, so calling Init again does not duplicate them.
        _Dropdown.ClearOptions();

        List<string> data = new List<string>();
        
        data.Add("-");
        
        if (m_type == FillType.Days)
        {
            for (int j = 1; j <= 31; j++)
            {
                StringBuilder builder = new StringBuilder(j.ToString());

                // Days below 10 get a leading zero, so 7 becomes "07".
                if (j < 10)
                {
                    builder.Insert(0, "0");
                }
                
                data.Add(builder.ToString());
            }
            
            _Dropdown.AddOptions(data);
        }
        else if (m_type == FillType.Months)
        {
            for (int j = 1; j <= 12; j++)
            {
                data.Add(TimeUtils._GetMonthNameByIndex(j));
            }
            
            _Dropdown.AddOptions(data);
        }
        else if (m_type == FillType.Year)
        {
            int currentYear = DateTime.Now.Year;
                                
            // Years are listed newest first, from the current year down to 100 years back.
            for (int j = currentYear; j >= currentYear - YearRange; j--)
            {
                data.Add(j.ToString());
            }
            
            _Dropdown.AddOptions(data);
        }
        
        m_isInit = true;

        SetToDefault();
    }

    public void SetToDefault()
    {
        // Init ends by calling SetToDefault, so returning here avoids resetting twice.
        if (!m_isInit)
        {
            Init();
            return;
        }
        
        m_value = -1;
        
        if (isActiveAndEnabled)
            _Dropdown.onValueChanged.RemoveListener(_OnValueChange);
                        
        if (m_type == FillType.Days)
        {
            _Dropdown.value = 0;
        }
        else if (m_type == FillType.Months)
        {
            _Dropdown.value = 0;
        }
        else if (m_type == FillType.Year)
        {
            _Dropdown.value = 0;
        }
        

        if (isActiveAndEnabled)
            _Dropdown.onValueChanged.AddListener(_OnValueChange);
    }

    private void OnEnable()
    {
        _Dropdown.onValueChanged.AddListener(_OnValueChange);
    }
    
    private void OnDisable()
    {
        _Dropdown.onValueChanged.RemoveListener(_OnValueChange);
    }
    
    /// <summary>
    /// Turns a dropdown index into the stored value and raises OnValueChangeEvent.
    /// </summary>
    private void _OnValueChange(int index)
    {
        if (m_type == FillType.Days || m_type == FillType.Months)
        {
            // Day and month indices equal the value, and index 0 stores 0.
            m_value = index;

            if (OnValueChangeEvent != null)
                OnValueChangeEvent.Invoke(m_value, m_type);
        }
        
        if (m_type == FillType.Year)
        {
            int year = DateTime.Today.Year - YearRange;

            // This reverses the setter's mapping. If the current year is Y, index 1 gives
            // Y-100+99+1 = Y, index 6 gives Y-5, and index 0 gives 0.
            m_value = index == 0 ? 0 : year + (YearRange - index) + 1;
            
            if (OnValueChangeEvent != null)
                OnValueChangeEvent.Invoke(m_value, m_type);
        }
    }
}
