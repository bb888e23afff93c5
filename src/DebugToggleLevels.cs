using UnityEngine;

/// <summary>
/// Debug switch that opens every group of the level grid. Off unless set.
/// </summary>
public class DebugToggleLevels : MonoBehaviour
{
    public static bool showAllLevels;
}
