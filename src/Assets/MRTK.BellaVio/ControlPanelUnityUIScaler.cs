/*
 * In the editor, resizes a RectTransform uniformly by scale and derives its bottom anchor from
 * that same value.
 */
using UnityEngine;

public class ControlPanelUnityUIScaler : MonoBehaviour
{
    private void OnValidate()
    {
        // Only a lower bound of 0.1 applies, which keeps the 1f / scale below positive and finite.
        scale = Mathf.Clamp(scale, 0.1f, scale);
        RectTransform rect = GetComponent<RectTransform>();
        Vector2 anchorMin = rect.anchorMin;
        // Scale 2 gives anchorMin.y 0.5; scale 1 gives 0.
        anchorMin.y = 1f - 1f / scale;
        rect.anchorMin = anchorMin;
        rect.localScale = Vector3.one * scale;
    }

    public float scale = 1f;
}
