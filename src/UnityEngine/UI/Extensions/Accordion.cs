/*
 * Holds the settings for an accordion container: whether sections open instantly or with a tween,
 * and how long the tween takes. The required components on the same GameObject supply the vertical
 * layout, the size fitting and the grouping of section toggles. The two serialized fields are set
 * in the Inspector and are read and written through the matching public properties.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    //-------------------------------------------------------------------
    /// @brief Extension for Accordion container layout
    ///
    /// requires GameObject with VerticalLayoutGroup component and ToggleGroup
    //-------------------------------------------------------------------

    [RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
    public class Accordion : MonoBehaviour
    {
        /// <summary>
        /// Serialized so that the Inspector can set it; the transition property reads and writes
        /// this field directly.
        /// </summary>
        [SerializeField]
        Transition m_Transition;
        /// <summary>
        /// Length of the tween in seconds; it has no effect when the transition is Instant.
        /// </summary>
        [SerializeField]
        float m_TransitionDuration = 0.3f;

        public Accordion()
        {
            
        }

        /// <summary>
        /// Instant changes a section's state in one step; Tween animates it over
        /// transitionDuration.
        /// </summary>
        public enum Transition
        {
            Instant,
            Tween
        }

        public Transition transition
        {
            get
            {
                return this.m_Transition;
            }
            set
            {
                this.m_Transition = value;
            }
        }

        public float transitionDuration
        {
            get
            {
                return this.m_TransitionDuration;
            }
            set
            {
                this.m_TransitionDuration = value;
            }
        }

    }
}
