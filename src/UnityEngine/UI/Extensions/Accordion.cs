/*
 * Holds the transition mode and duration for an accordion group. The required components stack the
 * children vertically, size the group to its content and let the children's toggles share one
 * toggle group.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(VerticalLayoutGroup))]
    [RequireComponent(typeof(ContentSizeFitter))]
    [RequireComponent(typeof(ToggleGroup))]
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
    public class Accordion : MonoBehaviour
    {

        public enum Transition
        {
            Instant,
            Tween
        }

        [SerializeField]
        private Transition m_Transition;

        [SerializeField]
        private float m_TransitionDuration = 0.30f;

        /// <summary>
        /// Plain accessors over the serialized fields.
        /// </summary>
        public Transition transition { get { return m_Transition;} set {this.m_Transition = value;}}

        public float transitionDuration { get { return m_TransitionDuration; } set { this.m_TransitionDuration = value; } }
    }
}
