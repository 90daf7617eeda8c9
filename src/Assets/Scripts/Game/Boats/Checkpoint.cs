using GameSparks.Core;
using TMPro;
using UnityEngine;

/// <summary>
/// Manages a single checkpoint
/// @ingroup Game
/// </summary>
public class Checkpoint : MonoBehaviour
{
    /// <summary>
    /// Checkpoint label current lap
    /// </summary>
    [SerializeField]
    private TextMeshPro m_labelNumber;

    /// <summary>
    /// Mesh for the checkpoint
    /// </summary>
    [SerializeField]
    private MeshRenderer m_meshRenderer;

    /// <summary>
    /// Objects to hide/show depending on validation
    /// </summary>
    [SerializeField]
    private GameObject[] m_validationObjects;

    /// <summary>
    /// If true validation objects are "allowed" : validation toggle material, visible for user
    /// </summary>
    [SerializeField]
    private bool m_shouldAllowValidationObjects;

    /// <summary>
    /// If true the checkpoint has been validated
    /// </summary>
    private bool m_isValidated;

    /// <summary>
    /// Validated texture offset
    /// </summary>
    [SerializeField]
    private Vector2 m_validatedTextureOffset = new Vector2(0.0f, 0.725f);

    /// <summary>
    /// Regular texture offset
    /// </summary>
    [SerializeField]
    private Vector2 m_regularTextureOffset = Vector2.zero;

    /// <summary>
    /// Set if the validation of checkpoint is allowed or not
    /// Can be changed during the race
    /// </summary>
    /// <remark>
    /// I'm not a fan of the way this works, but I'm not better.
    /// I can't think a way to toggle the checkpoint count without doing it like this.
    /// It would be possible if checkpoint are toggled in the race info directly.
    /// But we don't want to use race info and game logic into script like this.
    /// So that's what I came up with for now. I'll have a think about it later.
    /// </remark>
    public bool ShouldAllowValidationObjects
    {
        get { return m_shouldAllowValidationObjects; }
        set
        {
            m_shouldAllowValidationObjects = value;
            m_isValidated = !m_isValidated;
            IsValidated = !m_isValidated;
        }
    }

    /// <summary>
    /// Number to display on checkpoint
    /// </summary>
    public string Number
    {
        get { return m_labelNumber.text; }
        set
        {
            if (value == null)
            {
                m_labelNumber.text = string.Empty;
                return;
            }

            m_labelNumber.text = value;
        }
    }

    /// <summary>
    /// Checkpoint integration
    /// </summary>
    private void Awake()
    {
        m_labelNumber.text = string.Empty;
    }

    /// <summary>
    /// State of the checkpoint : validated or not
    /// </summary>
    /// <remarks>
    /// Use SetValidation() to set this property, because it needs an extra parameter
    /// It is needed to waited that everything is correctly initialized to have the checkpoint set in the "allowed" state
    /// </remarks>
    public bool IsValidated
    {
        get { return m_isValidated; }
        set
        {
            if (m_isValidated == value)
            {
                return;
            }

            m_isValidated = value;

            m_meshRenderer.material.SetTextureOffset(
                "_MainTex",
                value
                    ? m_validatedTextureOffset
                    : m_regularTextureOffset);

            var count = m_validationObjects != null ? m_validationObjects.Length : 0;
            for (var i = 0; i < count; i++)
            {
                var validationObject = m_validationObjects[i];
                if (validationObject != null)
                {
                    validationObject.SetActive(m_shouldAllowValidationObjects && value);
                }
            }
        }
    }

    /// <summary>
    /// Set the validation of checkpoint, and if its allowed or not, to prevent undesired objects to be shown to the user
    /// </summary>
    /// <param name="value">Validated or not</param>
    /// <param name="shouldAllowValidationObjects">If true validation objects are allowed (visible for user)</param>
    public void SetValidation(bool value, bool shouldAllowValidationObjects)
    {
        m_isValidated = value; // Set directly to false or true, to cancel the done reversing of booleans
        ShouldAllowValidationObjects = shouldAllowValidationObjects;
        // Because "ShouldAllowValidationObjects" reverse booleans and redo the job of the game, so we don't change previous settings
    }

} // Checkpoint
