/*
 * Runs a horizontal paged strip with one indicator point per page. Each active point adds a
 * 210-unit page, and next and previous selection wrap around. Update eases the strip toward the
 * selected page's offset unless a drag is in progress. During a drag, OnDrag moves the strip
 * directly, and on release the nearest page is chosen. A click advances one page.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RectSliderManager : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    [SerializeField]
    private RectTransform slider;

    [SerializeField]
    private float slidingSpeed = 2.0f;

    [SerializeField]
    private ToggleScaleWithIcon[] sliderPoints;

    /// <summary>
    /// m_currentPos is the strip's current leftward offset from its start position. m_targetPos is
    /// the selected page's offset, and m_scalePos is the page width.
    /// </summary>
    private int m_currentSlideIndex;
    private float m_targetPos;
    private float m_currentPos;
    private float m_scalePos;
    private Vector3 m_sliderStartPosition;
    private bool isDragging;
    private int slidersNb;


    private void SetSlidersNb(int nb)
    {
        slidersNb = nb;

        // The width is 210 per page, so m_scalePos works out to 210. For example, 3 pages give a
        // 630-unit strip.
        slider.sizeDelta = new Vector2(210 * slidersNb, slider.sizeDelta.y);

        m_scalePos = slider.sizeDelta.x / slidersNb;
        m_targetPos = 0.0f;
        m_currentPos = 0.0f;
        m_currentSlideIndex = 0;
        // All points are reset to Idle, including inactive ones, before page 0 is selected.
        for(int i = 0; i < sliderPoints.Length; ++i)
        {
            sliderPoints[i].SetPhase(TogglePhase.Idle);
        }

        SwitchToSlide(0);
    }

    public void ActiveAllPoints()
    {
        for(int i = 0; i < sliderPoints.Length; ++i)
        {
            sliderPoints[i].gameObject.SetActive(true);
        }
        SetSlidersNb(sliderPoints.Length);
    }

    public void DesactivateLastPoint()
    {
        // Scans from the end, hides the last active point and shrinks the page count by one. If no
        // point is active, it does nothing.
        for(int i = sliderPoints.Length - 1; i >= 0; --i)
        {
            if(sliderPoints[i].gameObject.activeSelf)
            {
                sliderPoints[i].gameObject.SetActive(false);
                SetSlidersNb(slidersNb - 1);
                break;
            }
        }
    }

    void Awake()
    {
        if(slider == null && GetComponent<RectTransform>() != null)
            slider = GetComponent<RectTransform>();

        // Captured once. Every offset is measured from this position.
        m_sliderStartPosition = slider.transform.localPosition;
    }

    public void NextSlide() 
    {
        SwitchToSlide(m_currentSlideIndex + 1);
    }

    public void PreviousSlide()
    {
        SwitchToSlide(m_currentSlideIndex - 1);
    }

    public void SwitchToSlide(int index)
    {
        // Wraps at both ends. With 3 pages, index -1 becomes 2 and index 3 becomes 0.
        if(index < 0)
            index = slidersNb - 1;
        if(index >= slidersNb)
            index = 0;

        // The previous index can be out of range after the page count shrinks.
        if(m_currentSlideIndex >= 0 && m_currentSlideIndex < slidersNb)
        {
            sliderPoints[m_currentSlideIndex].SetPhase(TogglePhase.Idle);
        }

        m_currentSlideIndex = index;
        sliderPoints[m_currentSlideIndex].SetPhase(TogglePhase.Phase1);
        m_targetPos = m_currentSlideIndex * m_scalePos;
    }

    void Update()
    {
        if(!isDragging)
        {
            // Compares the actual displacement with the target, using a 0.05 tolerance. With speed
            // 2 at 60 fps, each frame covers about 3.3% of the remaining distance.
            if(Mathf.Abs((m_sliderStartPosition.x - slider.localPosition.x) - m_targetPos) > 0.05f)
            {
                m_currentPos = Mathf.Lerp(m_currentPos, m_targetPos, Time.deltaTime * this.slidingSpeed);
                slider.localPosition = new Vector3(m_sliderStartPosition.x - m_currentPos, slider.localPosition.y, slider.localPosition.z);
            }
        }
    }
    
    public void OnDrag(PointerEventData eventData)
    {
        // Dividing by the lossy scale turns the screen delta into local units. A pointer moving
        // right lowers the offset, so the strip follows the pointer.
        m_currentPos -= eventData.delta.x / slider.transform.lossyScale.x;
        slider.localPosition = new Vector3(m_sliderStartPosition.x - m_currentPos, slider.localPosition.y, slider.localPosition.z);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        // Rounds to the nearest page by adding half a page and truncating. With a 210 width, an
        // offset of 320 gives 425/210 = 2.02, so page 2. Overshoot past either end is caught by
        // the clamp.
        int index = (int)((m_currentPos + m_scalePos*0.5f) / m_scalePos);
        index = Mathf.Clamp(index, 0, slidersNb - 1);
        this.SwitchToSlide(index);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        NextSlide();
    }
}
