using UnityEngine;

/// <summary>
/// 책상의 폴라로이드 세 장과 작품 제목.
/// FutureStage가 이야기 줄마다 보여 줄 폴라로이드와 마지막 제목을 여기서 읽는다.
/// </summary>
public class DeskSequence : MonoBehaviour
{
    [Header("책상의 폴라로이드")]
    [Tooltip("42서울 폴라로이드")]
    public BringToFace photo42;
    [Tooltip("전시관 폴라로이드")]
    public BringToFace photoExhibit;
    [Tooltip("대학원(지금) 폴라로이드")]
    public BringToFace photoNow;

    [Tooltip("끝에 어둠 속에 남는 작품 제목")]
    public string workTitle = "A Gift for My Future Self";
}
