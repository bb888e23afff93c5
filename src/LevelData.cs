using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset listing the level groups; a group opens once requiredLevels levels are passed.
/// </summary>
[CreateAssetMenu(menuName = "Configs/Level Config")]
public class LevelData : ScriptableObject
{
    public List<GroupData> AllGroups = new List<GroupData>();

    [Serializable]
    public class GroupData
    {
        public int requiredLevels;
        public List<LevelConfig> AllLevels = new List<LevelConfig>();

        [Serializable]
        public class LevelConfig
        {
            public SceneField scene;
        }
    }
}
