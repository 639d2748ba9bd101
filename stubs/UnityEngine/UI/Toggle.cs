// Stand-in for Unity UI's Toggle and ToggleGroup: isOn notifies its listeners when it changes; a group
// keeps at most one toggle on, and keeps its last one on.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.Toggles.Remove(this);
                m_Group = value;
                if (m_Group != null && isActiveAndEnabled) Join();
            }
        }

        void OnEnable() { if (m_Group != null) Join(); }
        void OnDisable() { if (m_Group != null) m_Group.Toggles.Remove(this); }

        void Join()
        {
            if (!m_Group.Toggles.Contains(this)) m_Group.Toggles.Add(this);
            if (m_IsOn) m_Group.NotifyToggleOn(this, true);
        }

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // There is no allowSwitchOff here: a group's last toggle always turns back on, as in
            // Unity with allowSwitchOff false.
            if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled && (m_IsOn || !m_Group.AnyTogglesOn()))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, notify);
            }
            if (notify) onValueChanged.Invoke(m_IsOn);
        }
    }

    public class ToggleGroup : EventSystems.UIBehaviour
    {
        internal readonly List<Toggle> Toggles = new List<Toggle>();

        public bool AnyTogglesOn() { return Toggles.Exists(t => t.isOn); }

        /// <summary>
        /// Unlike Unity, which throws ArgumentException for a toggle outside the group, this stub
        /// doesn't check.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle, bool notify)
        {
            foreach (Toggle t in Toggles.ToArray())
                if (t != toggle)
                {
                    if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false);
                }
        }
    }
}
