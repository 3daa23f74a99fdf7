using UnityEngine;

// 달린(붙은) 오브젝트가 항상 카메라를 바라보게.
public class FaceCamera : MonoBehaviour
{
    [Tooltip("좌우로만 돌기 (위아래로 기울지 않음)")]
    public bool yawOnly = true;
    Transform head;

    void LateUpdate()
    {
        // 처음 한 번 메인 카메라를 찾아 둔다.
        if (!head)
        {
            if (!Camera.main) return;
            head = Camera.main.transform;
        }
        // Using the panel-minus-head direction makes the front face point away from the viewer,
        // which keeps text readable rather than mirrored.
        Vector3 to = transform.position - head.position;
        if (yawOnly) to.y = 0f;
        // Skips the turn when the viewer is nearly on top of the panel, or directly above it with
        // yawOnly, because LookRotation has no valid direction there.
        if (to.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(to);
    }
}
