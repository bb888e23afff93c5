/*
 * Shows level progress as "passed/required"; for example, 3 levels passed of 5 required reads
 * "3/5".
 */
using UnityEngine;
using TMPro;

public class RequirementsUpdater : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI reqText;

    public void UpdateInfo(LevelData.GroupData data, int levelPassed)
    {
        reqText.text = levelPassed + "/" + data.requiredLevels;
    }
}
