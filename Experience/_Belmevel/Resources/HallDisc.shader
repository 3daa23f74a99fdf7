// 홀의 바닥과 천장 (ProjectionWall). 반지름 1 원판: _Color 바탕에 _Ring(반지름, 두께, 세기, 바탕 불투명도)의 빛나는 고리
Shader "Belmevel/Hall Disc"
{
    Properties
    {
        _Color ("Color", Color) = (1, 1, 1, 1)
        _GlowColor ("Glow Color", Color) = (1, 1, 1, 1)
        _Ring ("Ring", Vector) = (0.5, 0.02, 1, 0.5)
        _Alpha ("Alpha", Range(0, 1)) = 0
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
            fixed4 _Color, _GlowColor;
            float4 _Ring;
            float _Alpha;
            struct v2f { float4 pos : SV_POSITION; float2 local : TEXCOORD0; };
            v2f vert (float4 vertex : POSITION) { v2f o; o.pos = UnityObjectToClipPos(vertex); o.local = vertex.xz; return o; }
            fixed4 frag (v2f i) : SV_Target
            {
                float d = (length(i.local) - _Ring.x) / max(_Ring.y, 0.001);
                float ring = exp(-d * d) * _Ring.z;
                return fixed4(_Color.rgb + _GlowColor.rgb * ring, saturate(_Ring.w + ring) * _Alpha);
            }
            ENDCG
        }
    }
}
