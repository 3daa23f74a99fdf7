// 프로젝터의 원형 벽 (ProjectionWall). 벽 메시 uv: x = 둘레(0.5 = 정면), y = 아래에서 위, _Size = 둘레와 높이(m)
// _ArcDeg 안에 구체 그림(_Sphere: y = 중심 높이, z = 반지름)이 _Reveal·_Brightness만큼 드러나고,
// 홀이 되면 _HallColor가 가운데에서 퍼지며(_Hall, _HallSpread) 문 셋(_Portal: 간격, 폭, 높이, 아래 끝)에 세계 그림이 보인다
Shader "Belmevel/Projection Wall"
{
    Properties
    {
        _Size ("Circumference, Height (m)", Vector) = (16, 3.2, 0, 0)
        _Sphere ("Sphere (y height, z radius)", Vector) = (0, 1.55, 0.7, 0)
        _SphereColor ("Sphere Color", Color) = (1, 0.48, 0.08, 1)
        _SphereAlpha ("Sphere Alpha", Range(0, 1)) = 1
        _Reveal ("Reveal", Range(0, 1)) = 0
        _Brightness ("Brightness", Float) = 1
        _ArcDeg ("Arc", Float) = 270
        _Hall ("Hall", Range(0, 1)) = 0
        _HallSpread ("Hall Spread", Range(0, 1)) = 0
        _HallColor ("Hall Color", Color) = (0.88, 0.86, 0.82, 1)
        _GlowColor ("Glow Color", Color) = (1, 0.86, 0.66, 1)
        _Portal ("Portal (spacing, width, height, bottom)", Vector) = (3, 1.5, 2.5, 0.55)
        _Portal0 ("Portal 0", 2D) = "gray" {}
        _Portal1 ("Portal 1", 2D) = "gray" {}
        _Portal2 ("Portal 2", 2D) = "gray" {}
        _PortalGlow ("Portal Glow", Vector) = (0, 0, 0, 0)
        _Alpha ("Alpha", Range(0, 1)) = 1
    }
    SubShader
    {
        Tags { "Queue"="Transparent" "RenderType"="Transparent" }
        Cull Off ZWrite Off
        Blend SrcAlpha OneMinusSrcAlpha
        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"
            sampler2D _Portal0, _Portal1, _Portal2;
            float4 _Size, _Sphere, _Portal, _PortalGlow;
            fixed4 _SphereColor, _HallColor, _GlowColor;
            float _SphereAlpha, _Reveal, _Brightness, _ArcDeg, _Hall, _HallSpread, _Alpha;
            struct appdata { float4 vertex : POSITION; float2 uv : TEXCOORD0; };
            struct v2f { float4 pos : SV_POSITION; float2 uv : TEXCOORD0; };
            v2f vert (appdata v) { v2f o; o.pos = UnityObjectToClipPos(v.vertex); o.uv = v.uv; return o; }

            // 문 k(0 왼쪽, 1 정면, 2 오른쪽) 안의 uv
            float2 PortalUV(float2 p, float k) { return float2((p.x - (k - 1.0) * _Portal.x) / _Portal.y + 0.5, (p.y - _Portal.w) / _Portal.z); }
            float Inside(float2 q) { return step(0.0, q.x) * step(q.x, 1.0) * step(0.0, q.y) * step(q.y, 1.0); }

            fixed4 frag (v2f i) : SV_Target
            {
                float deg = (i.uv.x - 0.5) * 360.0;
                float2 p = float2((i.uv.x - 0.5) * _Size.x, i.uv.y * _Size.y);

                // 구체 그림
                float disc = 1.0 - smoothstep(_Sphere.z - 0.02, _Sphere.z, length(p - float2(0.0, _Sphere.y)));
                float3 col = _SphereColor.rgb * disc * _SphereAlpha * _Reveal * _Brightness;
                float a = step(abs(deg), _ArcDeg * 0.5) * _Reveal;

                // 홀의 색과 문 세 개
                float hall = _Hall * step(abs(deg), _HallSpread * 180.0);
                col = lerp(col, _HallColor.rgb * _Brightness, hall);
                float2 q0 = PortalUV(p, 0.0), q1 = PortalUV(p, 1.0), q2 = PortalUV(p, 2.0);
                float3 pic = tex2D(_Portal0, q0).rgb * Inside(q0) + tex2D(_Portal1, q1).rgb * Inside(q1) + tex2D(_Portal2, q2).rgb * Inside(q2);
                float glow = _PortalGlow.x * Inside(q0) + _PortalGlow.y * Inside(q1) + _PortalGlow.z * Inside(q2);
                float door = Inside(q0) + Inside(q1) + Inside(q2);
                col = lerp(col, pic + _GlowColor.rgb * glow, hall * door);

                return fixed4(col, max(a, hall) * _Alpha);
            }
            ENDCG
        }
    }
}
