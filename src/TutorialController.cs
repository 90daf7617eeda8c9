/*
 * Runs the tutorial as an ordered sequence of step components found under a container, advancing
 * through one coroutine. Start toggles configured scene objects, sizes the camera, hides the
 * tutorial boat, collects the steps, resets, and optionally starts the first step. Each Next call
 * launches _Next, which ends the current step or, on the first step, waits the start delay. _Next
 * then increments the index and begins the next step, or clears IsRunning after the last one.
 * Disabling the object stops coroutines and deactivates every step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialController : Singleton<TutorialController>
{
    [SerializeField] private GameObject m_stepsGameObjectsContainer;
    /// <summary>
    /// Replaced in Start by the steps found under the container.
    /// </summary>
    [SerializeField] private List<TutorialStepBase> m_steps;

    [SerializeField] private GameObject[] m_toDeactivateOnStart;
    [SerializeField] private GameObject[] m_toActivateOnStart;

    private int m_numSteps;

    [SerializeField] private bool m_autoPlay = true;
    [SerializeField] private float m_startDelayS = 0.5f;
    /// <summary>
    /// -1 means no step has been entered, and _Reset restores it.
    /// </summary>
    [SerializeField] private int m_currentStepIndex = -1;

    public bool IsRunning { get; private set; }

    KeyCode quitKeyCode = KeyCode.Q;

    // unity

    void Start()
    {
        GameObject go;

        // objects to switch on in tuto
        int numGameObjects = m_toActivateOnStart != null ? m_toActivateOnStart.Length : 0;
        for (int i = 0; i < numGameObjects; i++)
        {
            go = m_toActivateOnStart[i];
            if (go != null)
                go.SetActive(true);
        }

        // objects to switch off in tuto
        numGameObjects = m_toDeactivateOnStart != null ? m_toDeactivateOnStart.Length : 0;
        for (int i = 0; i < numGameObjects; i++)
        {
            go = m_toDeactivateOnStart[i];
            if (go != null)
                go.SetActive(false);
        }

        _UpdateCameraSize();

        TutorialBoat.Instance.gameObject.SetActive(false);

        // get steps list
        if (m_stepsGameObjectsContainer == null)
            m_stepsGameObjectsContainer = gameObject;
        // Passing true includes inactive children, which is needed because every step is kept
        // deactivated until it begins.
        m_steps = new List<TutorialStepBase>(m_stepsGameObjectsContainer.GetComponentsInChildren<TutorialStepBase>(true));
        m_numSteps = m_steps.Count;

        // reset
        _Reset();

        // autostart
        if (m_autoPlay)
        {
            Next();
        }
    }
    void OnDisable()
    {
        _Reset();
    }

    public void Next()
    {
        if (m_numSteps <= 0)
            return;

        // IsRunning is raised only when no step has been entered yet.
        if (m_currentStepIndex < 0)
            IsRunning = true;

        // _Next is addressed by its string name, so renaming that method must be mirrored here.
        GameObjectExtensions.StopAndStartCoroutine(this, "_Next");
    }

    public void Quit()
    {
        Debug.Log("Quitting tutorial");

        IsRunning = false;

        // go to main state
        if (Game.Instance != null && Game.Instance.FSM != null)
            Game.Instance.FSM.ChangeState("StateInLobby", null, true);
    }

    void _Reset()
    {
        // Stopping coroutines first keeps a pending _Next from beginning a step after the steps
        // are deactivated.
        StopAllCoroutines();

        for (int i = 0; i < m_numSteps; i++)
            m_steps[i].gameObject.SetActive(false);

        m_currentStepIndex = -1;
    }

    IEnumerator _Next()
    {
        // leave current step
        if (m_currentStepIndex > -1)
        {
            // Yielding End makes the old step finish before the index moves on.
            yield return m_steps[m_currentStepIndex].End();
        }
        else if (m_startDelayS > 0)
        {
            yield return new WaitForSeconds(m_startDelayS);
        }

        // next step
        m_currentStepIndex++;

        // enter new step
        if (m_currentStepIndex < m_numSteps)
        {
            yield return m_steps[m_currentStepIndex].Begin();
        }
        else
        {
            IsRunning = false;
        }
    }

    void _UpdateCameraSize()
    {
        float width = Screen.width;
        float height = Screen.height;

        float aspect = width / height;

        float targetAspect = 16f / 9f;
        float targetOrthographicSize = 73f;
        // A 16:9 screen gives 73. A 4:3 screen gives 1.778 / 1.333 × 73 ≈ 97.3, which keeps the
        // horizontal extent equal to the 16:9 one.
        float orthographicSize = targetAspect / aspect * targetOrthographicSize;

        Camera.main.orthographicSize = orthographicSize;
    }
}
