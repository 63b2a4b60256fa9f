// Stand-in for Unity's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems): texts, toggles in
// groups, sliders and the selected object; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Plain-field UI controls: turning a toggle on clears its group's others; an enabled event
    /// system becomes current.
    /// </summary>
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// Unlike Unity's Slider, value here is not clamped to maxValue.
        /// </summary>
        public float value, maxValue;
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle))
                toggles.Add(toggle);
            toggle.group = this;
        }
    }

    public class Toggle : MonoBehaviour
    {
        public ToggleGroup group;
        [SerializeField] bool m_IsOn;

        // Turning one on turns the rest of its group off.
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                m_IsOn = value;
                if (value && group)
                    foreach (var other in group.toggles)
                        if (other != this)
                            other.m_IsOn = false;
            }
        }

        protected virtual void Start() { }

        void OnEnable()
        {
            if (group)
                group.RegisterToggle(this);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        void OnEnable() => current = this;
    }
}
