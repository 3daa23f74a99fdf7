/*
 * Makes a UI Graphic render on top of other content by changing what it draws with. Plain graphics
 * all get one shared overlay material that is created on first use. TextMeshPro text keeps its own
 * font material, but that material's shader is swapped for an overlay variant. The shader and
 * material lookups are cached in static fields, and a failed lookup is tried again on the next
 * call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class DrawOnTop
{
    static Material uiMaterial;
    static Shader tmpOverlay;
    static Shader tmpMobileOverlay;
    public static void Apply(Graphic g)
    {
        if (!g) return;
        // TMP_Text is itself a Graphic, so it must be routed off here before the shared material
        // could replace its font material.
        if (g is TMP_Text txt) { ApplyText(txt); return; }
    
        if (!uiMaterial)
        {
            var sh = Shader.Find("Belmevel/UI Overlay");
            if (sh) uiMaterial = new Material(sh) { name = "UI_DrawOnTop" };
            else { Debug.LogWarning("[DrawOnTop] Belmevel/UI Overlay 셰이더를 찾지 못했어요. _Belmevel/Resources/UIOverlay.shader가 있는지 확인해 주세요."); return; }
        }
        // Every plain graphic shares this one instance, so any change to it shows on all of them.
        g.material = uiMaterial;
    }

    // TMP — 글자가 항상 읽히도록 Overlay 셰이더로 바꾼다
    static void ApplyText(TMP_Text text)
    {
        if (!tmpOverlay)
        {
            var mat = Resources.Load<Material>("TMP_Overlay"); if (mat) tmpOverlay = mat.shader;
            else tmpOverlay = Shader.Find("TextMeshPro/Distance Field Overlay");
        }
        if (!tmpMobileOverlay)
        {
            var mob = Resources.Load<Material>("TMP_Mobile_Overlay"); if (mob) tmpMobileOverlay = mob.shader;
            else tmpMobileOverlay = Shader.Find("TextMeshPro/Mobile/Distance Field Overlay");
        }
        var fm = text.fontMaterial;
        // For example, a shader named "TextMeshPro/Mobile/Distance Field" picks the mobile
        // overlay, and a font material with no shader counts as non-mobile.
        bool mobile = fm.shader && fm.shader.name.Contains("Mobile");
        Shader target = mobile ? tmpMobileOverlay : tmpOverlay;
        // If the matching variant could not be loaded, the other variant is used.
        if (!target) target = mobile ? tmpOverlay : tmpMobileOverlay; // 혹시 하나가 비었으면 다른 쪽이라도
        if (target) { fm.shader = target; text.SetMaterialDirty(); return; }
        Debug.LogWarning("[DrawOnTop] TextMeshPro Overlay 셰이더를 찾지 못했어요.");
    }
}
