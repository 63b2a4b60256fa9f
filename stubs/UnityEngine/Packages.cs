// Stand-in for the Unity packages that the scripts call: the Input System's callback context, Timeline's
// PlayableDirector, the UnityEvents namespace, Cinemachine's free-look camera and the Collections package's
// ReadOnly attribute.
using System;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext
        {
            readonly object value;

            // The host's call: the value that the action reads, a float or a Vector2.
            public CallbackContext(object value) => this.value = value;

            public TValue ReadValue<TValue>() where TValue : struct => (TValue)value;
        }
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        // Raised by Play; a field, so that a prefab's copy keeps what its timeline calls.
        public Action<PlayableDirector> played;

        public void Play() => played?.Invoke(this);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace Cinemachine
{
    public class CinemachineFreeLook : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Transform Follow, LookAt;
    }
}

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute { }
}
