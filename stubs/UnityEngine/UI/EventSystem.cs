// Stand-in for the Unity engine: the UI event system (UIBehaviour, EventSystem and its selection).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        GameObject m_CurrentSelected;

        /// <summary>The event system enabled last that is still enabled, or null.</summary>
        public static EventSystem current
        {
            get { return enabledSystems.Count > 0 ? enabledSystems[enabledSystems.Count - 1] : null; }
        }

        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }

        /// <summary>
        /// Only stores the object, whereas Unity also sends deselect and select events to the old
        /// and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { m_CurrentSelected = selected; }

        protected virtual void OnEnable()
        {
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        protected virtual void OnDisable() { enabledSystems.Remove(this); }

        static void ResetStatics() { enabledSystems.Clear(); }
    }
}
