/*
 * Hides four arm parts by zero scale while the root's ContinuesPunchs is punching. Once stopped,
 * it restores their scale and places this transform so its offset from relativeTo mirrors target's
 * offset to relativeTarget.
 */
using UnityEngine;
using SLMAcore;
namespace OBNETO
{
    public class CopyPositionRelativeTo : MonoBehaviour
    {
        public Transform target;
        public Transform relativeTarget;
        public Transform relativeTo;

        private void Update()
        {
            if (!transform.root.GetComponent<ContinuesPunchs>().Stoppunchs)
            {
                if (transform.name == "M_Arm_Left" || transform.name == "M_Elbow_Left" || transform.name == "M_Elbow_Right" || transform.name == "M_Arm_Right")
                {
                    transform.localScale = Vector3.zero;
                }
            }
            else
            {
                if (transform.name == "M_Arm_Left" || transform.name == "M_Elbow_Left" || transform.name == "M_Elbow_Right" || transform.name == "M_Arm_Right")
                {
                    transform.localScale = Vector3.one;
                }
                // Scale is restored before this check, so the arms reappear even when a reference
                // is missing.
                if (target == null || relativeTarget == null || relativeTo == null) { return; }
                Vector3 targetRelativeToCopy = relativeTarget.position - target.position;
                // If relativeTarget is 1 unit right of target, this transform lands 1 unit left of
                // relativeTo and takes target's rotation.
                transform.position = relativeTo.position - targetRelativeToCopy;
                transform.rotation = target.rotation;
            }
        }
    }
}
