/*
 * Lays out the tutorial checkpoints on awake from a serialized position list, reusing pooled
 * objects and cloning the first one when more are needed. Validate and InValidateAll walk every
 * pooled object. They mark checkpoints up to an index as validated and enable arrows on at most
 * one checkpoint. GetPosition and GetAllPositions treat the start target as index -1, checkpoint
 * positions as the indices in between, and the finish target as the index after the last position.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialCheckpoints : Singleton<TutorialCheckpoints>
{
    public GameObject FinishTarget;
    public List<GameObject> GameObjects = new List<GameObject>();
    public GameObject StartTarget;

    /// <summary>
    /// Highest index ever passed to Validate. It stays -1 until the first call and is not lowered
    /// by InValidateAll.
    /// </summary>
    public int CurrentIndex = -1;

    /// <summary>
    /// One entry per checkpoint to show. Its length, not GameObjects.Count, decides how many
    /// checkpoints become active.
    /// </summary>
    [SerializeField] private Vector3[] m_positions;

    protected override void OnAwake()
    {
        base.OnAwake();

        // get number of checkpoints to display
        // do it before deactivating cps since `m_positions` is stored in scene
        int numPositions = m_positions != null ? m_positions.Length : 0;
        // Pooled objects beyond numPositions stay deactivated.
        int numGameObjects = GameObjects.Count;

        // deactivate all cps
        for (int i = 0; i < numGameObjects; i++)
        {
            GameObject cp = GameObjects[i];
            if (cp != null)
                cp.SetActive(false);
        }

        // activate checkpoints and update their positions
        if (numPositions == 0)
            return;

        GameObject cpInstance;
        Checkpoint cpComponent;
        CheckpointArrows arrowsComponent;
        for (int i = 0; i < numPositions; i++)
        {
            // Cloning uses GameObjects[0], so the pool needs at least one object whenever
            // positions outnumber it. For example, 3 pooled objects and 5 positions produce clones
            // at indices 3 and 4.
            if (i >= numGameObjects)
            {
                // instantiate new if necessary
                cpInstance = Object.Instantiate(GameObjects[0]);
                // Puts the clone under the same parent as the first checkpoint. Its world position
                // is then set below.
                cpInstance.transform.SetParent(GameObjects[0].transform.parent, false);
                GameObjects.Add(cpInstance);
                numGameObjects += 1;
            }
            else
            {
                // use existing if possible
                cpInstance = GameObjects[i];
            }

            // activate and set up cp game object
            cpInstance.SetActive(true);
            cpInstance.name = string.Format("CP_{0}", i);
            cpInstance.transform.position = m_positions[i];

            // set up cp component
            cpComponent = cpInstance.GetComponent<Checkpoint>();
            // The displayed number is 1-based, so index 0 shows "1".
            cpComponent.Number = (i + 1).ToString();
            cpComponent.IsValidated = false;

            // set up cp arrow target activation
            arrowsComponent = cpInstance.GetComponent<CheckpointArrows>();
            arrowsComponent.TargetGameObject.SetActive(true);
            // Arrow direction alternates, with even indices clockwise.
            arrowsComponent.IsClockwise = i % 2 == 0;
            // Only the first checkpoint starts with arrows enabled.
            arrowsComponent.SetEnabled(i == 0);
        }
    }

    /// <summary>
    /// For example, with index 2 and 5 pooled objects, indices 0–2 become validated, 3–4 do not,
    /// and only index 3 gets arrows. Passing the last index enables no arrows. Every pooled object,
    /// including inactive extras, must carry both components.
    /// </summary>
    public void Validate(int checkpointIndex, bool shouldAllowValidationObjects)
    {
        int nextCheckpointIndex = checkpointIndex + 1;
        int numGameObjects = GameObjects.Count;
        GameObject cpInstance;
        Checkpoint cpComponent;
        CheckpointArrows arrowsComponent;
        for (int i = 0; i < numGameObjects; i++)
        {
            cpInstance = GameObjects[i];
            cpComponent = cpInstance.GetComponent<Checkpoint>();
            arrowsComponent = cpInstance.GetComponent<CheckpointArrows>();
            cpComponent.SetValidation(i <= checkpointIndex, shouldAllowValidationObjects);
            arrowsComponent.SetEnabled(i == nextCheckpointIndex);
        }

        if (checkpointIndex > CurrentIndex)
            CurrentIndex = checkpointIndex;
    }

    /// <summary>
    /// The default of -1 matches no index, so all arrows end up disabled. CurrentIndex is left
    /// unchanged.
    /// </summary>
    public void InValidateAll(int nextCheckpointIndex = -1)
    {
        int numGameObjects = GameObjects.Count;
        GameObject cpInstance;
        Checkpoint cpComponent;
        CheckpointArrows arrowsComponent;
        for (int i = 0; i < numGameObjects; i++)
        {
            cpInstance = GameObjects[i];
            cpComponent = cpInstance.GetComponent<Checkpoint>();
            arrowsComponent = cpInstance.GetComponent<CheckpointArrows>();
            cpComponent.IsValidated = false;
            arrowsComponent.SetEnabled(i == nextCheckpointIndex);
        }
    }

    // Position of the start
    public Vector3 GetPosition()
    {
        return GetPosition(-1);
    }

    public Vector3 GetPosition(int checkpointIndex, bool local = false)
    {
        if (checkpointIndex < 0)
        {
            return local ? StartTarget.transform.localPosition : StartTarget.transform.position;
        }

        // The bound comes from the serialized positions, not the pool size, so any index past the
        // shown checkpoints maps to the finish.
        if (checkpointIndex >= (m_positions != null ? m_positions.Length : 0))
        {
            return local ? FinishTarget.transform.localPosition : FinishTarget.transform.position;
        }

        if (local)
            return GameObjects[checkpointIndex].transform.localPosition;

        return GameObjects[checkpointIndex].transform.position;
    }

    /// <summary>
    /// The list holds the start, each serialized position in order, then the finish, so it has
    /// positions + 2 entries. Checkpoints are read from m_positions rather than from their objects.
    /// </summary>
    public List<Vector3> GetAllPositions()
    {
        List<Vector3> positions = new List<Vector3>();
        positions.Add(StartTarget.transform.position);
        int numGameObjects = m_positions != null ? m_positions.Length : 0;
        for (int i = 0; i < numGameObjects; i++)
            positions.Add(m_positions[i]);
        positions.Add(FinishTarget.transform.position);

        return positions;
    }
}
