/*
 * A singleton that shows or hides one container object and records the state in m_isShown.
 */
using UnityEngine;

public class GlobalBlocker : Singleton<GlobalBlocker>
{
      [SerializeField] private GameObject m_container;
      [SerializeField] private bool m_isShown;

      /// <summary>
      /// Applies the serialized m_isShown at startup so the container matches it.
      /// </summary>
      protected override void OnAwake()
      {
            if (m_isShown)
                  Show();
            else
                  Hide();
      }

      public void Show()
      {
            m_container.SetActive(true);
            m_isShown = true;
      }

      public void Hide()
      {
            m_container.SetActive(false);
            m_isShown = false;
      }
}
