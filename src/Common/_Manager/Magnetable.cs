/*
 * A short-lived object that, once initialised, moves from its parent's layer to its target's
 * destination layer after a delay. It deactivates itself after its lifetime and forwards trigger
 * contacts to that target.
 */
using UnityEngine;

public class Magnetable : MonoBehaviour
{
      [SerializeField]
      private MagnetableAttributes attributes;
      
      public MagnetableAttributes Attributes  { get { return attributes; } }

      public void Init(MagnetableAttributes a, int parentLayer, float activationDelay = 0.1f, float lifetime = 3f)
      {
            attributes = a;

            gameObject.layer = parentLayer;
            // Invoke looks methods up by name, so renaming AssignTargetLayer or Disable breaks
            // these calls without a compile error.
            Invoke("AssignTargetLayer", activationDelay);
            Invoke("Disable", lifetime);
      }

      private void AssignTargetLayer()
      {
            gameObject.layer = attributes.target.DestinationLayer;
      }

      private void Disable()
      {
            gameObject.SetActive(false);
      }

      private void OnTriggerEnter2D(Collider2D other)
      {
            if (attributes.target != null)
                  attributes.target.MagnetCollision(this, other);
      }

      private void OnDisable()
      {
            // Cancels the pending layer switch and deactivation so they cannot fire after the
            // object is turned off; Init must run again to restart them.
            CancelInvoke();
      }
}
