/*
 * Makes a sphere that bobs around a stored home point, tints its renderer from its color toward
 * white, and plays its note through Chime and raises Touched with itself each time its HandTouch
 * reports a fingertip entering. Awake takes home from the current position, so later moves go
 * through SetHome, or bobbing pulls the sphere back. Update copies touchable and a radius derived
 * from the x scale into HandTouch every frame.
 */
using UnityEngine;

/// <summary>
/// 미래 공간의 빛나는 구체 (FutureStage가 만들고 배치한다).
/// 손끝이 닿으면 Touched를 알리고 제 음을 울린다. 손끝 감지는 HandTouch가 한다.
/// </summary>
[RequireComponent(typeof(HandTouch))]
public class Orb : MonoBehaviour
{
    [Tooltip("구체 색")]
    public Color color = new Color(1f, 0.48f, 0.08f);
    [Tooltip("기본 밝기 (0 = 색 그대로, 3 = 흰색)")]
    public float glow = 0.2f;
    [Tooltip("잠깐 더하는 밝기 (맥박, 넘어갈 때 하얘짐)")]
    public float extraGlow;
    [Tooltip("닿으면 울릴 음 높이(Hz)")]
    public float note = 523.25f;
    [Tooltip("제자리에서 위아래로 떠다니기")]
    public bool bob = true;
    [Tooltip("떠다니는 높이(m)")]
    public float bobHeight = 0.02f;
    [Tooltip("떠다니는 빠르기 (1초에 몇 번)")]
    public float bobSpeed = 0.3f;
    [Tooltip("손끝으로 만질 수 있음")]
    public bool touchable = true;
    [Tooltip("반지름보다 이만큼(m) 떨어져도 닿은 것으로 본다")]
    public float touchPadding = 0.02f;

    public event System.Action<Orb> Touched;

    /// <summary>지름 (m)</summary>
    public float Diameter => transform.localScale.x;

    static readonly int ColorId = Shader.PropertyToID("_BaseColor");

    HandTouch touch;
    Renderer rend;
    MaterialPropertyBlock block;
    Vector3 home;
    float flash;

    void Awake()
    {
        home = transform.position;
        rend = GetComponent<Renderer>();
        block = new MaterialPropertyBlock();
        touch = GetComponent<HandTouch>();
        touch.onlyOnce = false;      // 손끝이 들어올 때마다 한 번씩
        touch.Touched += OnTouch;
    }

    public void SetHome(Vector3 p)
    {
        home = p;
        transform.position = p;
    }

    public void SetSize(float diameter) => transform.localScale = Vector3.one * diameter;

    public void Flash() => flash = 1f;

    void Update()
    {
        touch.enabled = touchable;
        // A diameter of 0.1 with padding 0.02 gives a touch radius of 0.07 m.
        touch.radius = Diameter * 0.5f + touchPadding;
        if (bob) transform.position = home + Vector3.up * (Mathf.Sin(Time.time * bobSpeed * 2f * Mathf.PI) * bobHeight);

        // 반짝임은 0.5초에 걸쳐 가라앉는다
        flash = Mathf.MoveTowards(flash, 0f, Time.deltaTime * 2f);
        if (!rend) return;
        rend.GetPropertyBlock(block);
        // The summed brightness is divided by 3 and clamped: glow 0.2 plus a fresh flash of 1
        // moves the color 0.4 of the way to white.
        block.SetColor(ColorId, Color.Lerp(color, Color.white, Mathf.Clamp01((glow + extraGlow + flash) / 3f)));
        rend.SetPropertyBlock(block);
    }

    void OnTouch()
    {
        Chime.Play(Chime.Note(note), transform.position);
        Touched?.Invoke(this);
    }
}
