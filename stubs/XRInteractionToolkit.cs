// XR Interaction Toolkit 패키지의 대역: UnityEngine.XR.Interaction.Toolkit (+ .Interactables, .Interactors).
// 손이 없으니 잡기·놓기는 호스트가 Grab과 Release로 한다.
// UnityEngine.XR.Interaction.Toolkit/의 파일 하나는 제자리에서 함께 빌드된다.
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class SelectEnterEventArgs { }

    public class SelectEnterEvent : UnityEvent<SelectEnterEventArgs> { }

    public class XRInteractionManager : MonoBehaviour
    {
        // 잡고 있던 손을 놓게 한다
        public void CancelInteractableSelection(XRBaseInteractable interactable) => interactable.Release();
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    public interface IXRInteractable { }

    public abstract class XRBaseInteractable : MonoBehaviour, IXRInteractable
    {
        XRInteractionManager manager;
        public SelectEnterEvent selectEntered = new SelectEnterEvent();
        public bool isSelected { get; private set; }

        // 장면의 것을 쓴다
        public XRInteractionManager interactionManager => manager ? manager : manager = FindAnyObjectByType<XRInteractionManager>();

        /// <summary>호스트: 손이 잡는다</summary>
        public void Grab()
        {
            if (isSelected) return;
            isSelected = true;
            selectEntered.Invoke(new SelectEnterEventArgs());
        }

        /// <summary>호스트: 손이 놓는다</summary>
        public void Release() => isSelected = false;
    }

    public class XRGrabInteractable : XRBaseInteractable { }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    // 손가락 끝. attachTransform(없으면 자기 Transform)이 끝의 자리
    public class XRPokeInteractor : MonoBehaviour
    {
        public Transform attachTransform { get; set; }
    }
}
