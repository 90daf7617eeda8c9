/*
 * Moves the boat toward a checkpoint with a tween that lasts as long as the step's UI move
 * animations combined, hiding the wind prediction and running tutorial time during the move. Each
 * frame the last trajectory point follows the boat. When the tween finishes, the checkpoint is
 * validated, prediction can come back, and tutorial time stops.
 */
using System.Collections;
using UnityEngine;

public class TutorialStepCheckpointValidation0 : TutorialStepBase
{
    [SerializeField] private MoveUIElementTo[] m_moveAnims;

    [SerializeField] private int m_targetCheckPointIndex;
    [SerializeField] private float m_checkpointTargetYOffset = -10.0f;

    [SerializeField] private Transitions.Type m_animTransitions;

    [SerializeField] bool m_shouldEnablePrediction;

    private Vector3 m_targetPosition = Vector3.zero;

    private float m_animTimeS;
    private Tween m_tween;

    // TutorialStep implementation

    public override IEnumerator Begin()
    {
        IsRunning = false;

        gameObject.SetActive(true);

        if (m_displayGameObject != null)
        {
            FadeInOnEnable fadeIn = m_displayGameObject.GetComponent<FadeInOnEnable>();
            if (fadeIn != null)
            {
                yield return new WaitForSeconds(fadeIn.TotalTimeS);
            }
        }

        // get total time before tween
        m_animTimeS = 0.0f;
        // With an empty array the tween duration is 0.
        foreach (var anim in m_moveAnims)
        {
            m_animTimeS += anim.TotalAnimationTimeS;
        }

        // setup target pos
        m_targetPosition = TutorialCheckpoints.Instance.GetPosition(m_targetCheckPointIndex);
        m_targetPosition.y += m_checkpointTargetYOffset;
        // The z coordinate is copied from the boat, so the tween moves it only in x and y.
        m_targetPosition.z = TutorialBoat.Instance.Position.z;

        // run tween
        m_tween = new Tween(TutorialBoat.Instance);
        m_tween.TweenPos(m_targetPosition, m_animTransitions, m_animTimeS);

        // disable wind prediction
        TutorialWind.Instance.ShoulDisplayPrediction = false;

        // next trajectory point
        TutorialTrajectory.Instance.AddPoint(TutorialBoat.Instance.Position);

        // run
        IsRunning = true;
        TutorialTime.Instance.ShouldRun = true;
    }

    void Update()
    {
        // IsRunning is raised only after m_tween is built in Begin, so this return keeps Update
        // away from it until then.
        if (IsRunning == false)
            return;

        // A false result ends the move; otherwise the trajectory point added in Begin is moved to
        // the boat.
        bool isRunning = m_tween.Update();
        if (isRunning == false)
        {
            // validate cp
            TutorialCheckpoints.Instance.Validate(m_targetCheckPointIndex, false);

            // enable wind prediction
            if (m_shouldEnablePrediction)
                TutorialWind.Instance.ShoulDisplayPrediction = true;

            // end tween and this step of tuto
            IsRunning = false;
            TutorialTime.Instance.ShouldRun = false;
        }
        else
        {
            TutorialTrajectory.Instance.ReplaceLastPoint(TutorialBoat.Instance.Position);
        }
    }
}
