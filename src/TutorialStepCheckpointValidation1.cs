using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStepCheckpointValidation1 : TutorialStepBase
{
    [SerializeField] private int m_targetCheckPointIndex;

    [SerializeField] private float m_delayToNextStepS = 3.0f;

    // TutorialStep implementation

    public override IEnumerator Begin()
    {
        gameObject.SetActive(true);

        IsRunning = true;

        // start applying changes to cp validation
        if (TutorialCheckpoints.Instance != null)
        {
            TutorialCheckpoints.Instance.Validate(m_targetCheckPointIndex, true);
        }

        // wait a bit
        yield return new WaitForSeconds(m_delayToNextStepS);

        // start reverting changes to cp validation
        if (TutorialCheckpoints.Instance != null)
        {
            TutorialCheckpoints.Instance.Validate(m_targetCheckPointIndex, false);
        }

        // enable compass to go to next step
        TutorialCompassController.Instance.IsEnabled = true;

        // enable wind prediction
        TutorialWind.Instance.ShoulDisplayPrediction = true;

        // go to next tuto step
        if (TutorialController.Instance != null)
            TutorialController.Instance.Next();
    }
}
