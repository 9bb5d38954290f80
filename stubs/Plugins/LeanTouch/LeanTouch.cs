// Stand-in for the Lean Touch plug-in, written from the project's callers: only the flag that turns
// touch input handling on and off.
using UnityEngine;

namespace Lean.Touch
{
    public class LeanTouch : MonoBehaviour
    {
        public bool UseTouch;
    }
}
