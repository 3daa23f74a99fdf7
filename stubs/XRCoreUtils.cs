// XR Core Utils 패키지의 대역: Unity.XR.CoreUtils의 XROrigin.
// 헤드셋이 없으니 머리는 리그 아래 카메라 오브젝트이고, 호스트가 옮긴다.
using UnityEngine;

namespace Unity.XR.CoreUtils
{
    public class XROrigin : MonoBehaviour
    {
        Camera head;

        // 리그 아래의 머리 카메라
        public Camera Camera => head ? head : head = GetComponentInChildren<Camera>(true);

        // 카메라를 축으로 리그를 돌려 카메라가 destinationForward를 보게 한다
        public bool MatchOriginUpCameraForward(Vector3 destinationUp, Vector3 destinationForward)
        {
            var cam = Camera;
            if (!cam) return false;
            Vector3 look = Vector3.ProjectOnPlane(cam.transform.forward, destinationUp);
            if (look.sqrMagnitude < 1e-8f) return false;
            var turn = Quaternion.AngleAxis(Vector3.SignedAngle(look, Vector3.ProjectOnPlane(destinationForward, destinationUp), destinationUp), destinationUp);
            Vector3 pivot = cam.transform.position;
            transform.SetPositionAndRotation(pivot + turn * (transform.position - pivot), turn * transform.rotation);
            return true;
        }
    }
}
