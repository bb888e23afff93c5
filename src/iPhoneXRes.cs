/*
 * On iPhone players whose screen is at least twice as tall as wide, moves the assigned
 * RectTransform down by nudgeDownBy once at Start.
 */
using UnityEngine;

public class iPhoneXRes : MonoBehaviour
{
    [SerializeField] private RectTransform rect;
    [SerializeField] private float nudgeDownBy;

    void Start()
    {
        // For example, 1125x2436 gives about 0.46 and passes; 750x1334 gives about 0.56 and leaves
        // the position unchanged.
        var isOn = Application.platform == RuntimePlatform.IPhonePlayer &&
                   ((float) Screen.width / Screen.height) <= 0.5f;
        if (isOn)
        {
            var pos = rect.anchoredPosition;
            pos.y -= nudgeDownBy;
            rect.anchoredPosition = pos;
        }
    }
}
