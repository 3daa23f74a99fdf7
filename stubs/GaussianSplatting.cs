// 가우시안 스플랫 렌더러의 대역: GaussianSplatting.Runtime의 GaussianSplatRenderer.
// 그리지 않고, 점 크기와 불투명도 배율만 갖고 있다.
using UnityEngine;

namespace GaussianSplatting.Runtime
{
    public class GaussianSplatRenderer : MonoBehaviour
    {
        public float m_SplatScale = 1f;
        public float m_OpacityScale = 1f;
    }
}
