using UnityEngine;
using UnityEngine.UI;

// Enables the change-password button when every field is filled
// and the new password matches its confirmation
public class ChangePasswordValidator : AllFieldsFilledValidator
{
    [SerializeField] private InputField m_newPassword;
    [SerializeField] private InputField m_passwordConfirmation;

    protected override void Update()
    {
        base.Update();

        if (!m_btnValidation.IsEnabled || m_newPassword == null || m_passwordConfirmation == null)
        {
            return;
        }

        string newPassword = (m_newPassword.text ?? string.Empty).Trim();
        string confirmation = (m_passwordConfirmation.text ?? string.Empty).Trim();
        if (!newPassword.Equals(confirmation))
        {
            m_btnValidation.IsEnabled = false;
        }
    }
}
