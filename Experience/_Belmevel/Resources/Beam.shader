// 프로젝터의 빛줄기 (ProjectionWall). uv.y = 렌즈(0)에서 벽(1)까지, 더하기로 그리는 부드러운 원뿔
Shader "Belmevel/Beam"
{
    Properties
    {
        _Intensity ("Intensity", Range(0, 1)) = 0
    }
    SubShader
    {
        Tags { "Queue"="Transparent" "RenderType"="Transparent" }
        Cull Off ZWrite Off
        Blend One One
        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "UnityCG.cginc"
            float _Intensity;
            struct appdata { float4 vertex : POSITION; float2 uv : TEXCOORD0; };
            struct v2f { float4 pos : SV_POSITION; float2 uv : TEXCOORD0; };
            v2f vert (appdata v) { v2f o; o.pos = UnityObjectToClipPos(v.vertex); o.uv = v.uv; return o; }
            fixed4 frag (v2f i) : SV_Target
            {
                // 렌즈에서 바로 밝아졌다가 벽 쪽으로 옅어진다
                float soft = smoothstep(0.0, 0.08, i.uv.y) * (1.0 - i.uv.y);
                return fixed4(float3(1.0, 0.85, 0.6) * soft * 0.35 * _Intensity, 1.0);
            }
            ENDCG
        }
    }
}
