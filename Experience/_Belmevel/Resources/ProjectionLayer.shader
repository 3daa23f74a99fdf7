// 하늘 도시의 층 그림 하나 (ProjectionWall). 벽 메시 uv: x = 둘레(0.5 = 정면), y = 아래에서 위
// _TexArc 각도에 그림을 펼치고, _Wrap이 아니면 _ArcDeg 안만 보인다. _Scan ≥ 0이면 그 높이에 밝은 훑는 선
Shader "Belmevel/Projection Layer"
{
    Properties
    {
        _MainTex ("Texture", 2D) = "white" {}
        _Size ("Circumference, Height (m)", Vector) = (16, 3.2, 0, 0)
        _TexArc ("Texture Arc", Float) = 270
        _ArcDeg ("Visible Arc", Float) = 270
        _Wrap ("Wrap", Float) = 0
        _ScrollX ("Scroll X", Float) = 0
        _Scan ("Scan", Float) = -1
        _Reveal ("Reveal", Range(0, 1)) = 0
        _Brightness ("Brightness", Float) = 1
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
            sampler2D _MainTex;
            float4 _Size;
            float _TexArc, _ArcDeg, _Wrap, _ScrollX, _Scan, _Reveal, _Brightness, _Alpha;
            struct appdata { float4 vertex : POSITION; float2 uv : TEXCOORD0; };
            struct v2f { float4 pos : SV_POSITION; float2 uv : TEXCOORD0; };
            v2f vert (appdata v) { v2f o; o.pos = UnityObjectToClipPos(v.vertex); o.uv = v.uv; return o; }
            fixed4 frag (v2f i) : SV_Target
            {
                float deg = (i.uv.x - 0.5) * 360.0;
                float u = deg / max(_TexArc, 1.0) + 0.5 + _ScrollX;
                float keep = _Wrap > 0.5 ? 1.0 : step(abs(deg), _ArcDeg * 0.5) * step(0.0, u) * step(u, 1.0);
                fixed4 c = tex2D(_MainTex, float2(_Wrap > 0.5 ? frac(u) : u, i.uv.y));
                c.rgb *= _Brightness;
                // 훑는 선: 두께 3cm
                if (_Scan >= 0.0) c.rgb += (1.0 - saturate(abs(i.uv.y - _Scan) * _Size.y / 0.03)) * 1.5;
                c.a *= keep * _Reveal * _Alpha;
                return c;
            }
            ENDCG
        }
    }
}
