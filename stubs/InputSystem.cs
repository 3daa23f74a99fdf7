// Input System 패키지의 대역: UnityEngine.InputSystem의 Keyboard.current와 n, r, p 키.
// 호스트가 Keyboard.Connect로 키보드를 꽂고, 키의 Press로 누른다.
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public sealed class KeyControl
    {
        int pressedFrame = -1;

        // 누른 다음 프레임에만 참
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;

        /// <summary>호스트: 키를 누른다</summary>
        public void Press() => pressedFrame = Time.frameCount + 1;
    }

    public sealed class Keyboard
    {
        // 키보드가 없으면 null
        public static Keyboard current { get; internal set; }

        public KeyControl nKey { get; } = new KeyControl();
        public KeyControl rKey { get; } = new KeyControl();
        public KeyControl pKey { get; } = new KeyControl();

        /// <summary>호스트: 키보드를 꽂는다</summary>
        public static Keyboard Connect() => current = new Keyboard();
    }
}
