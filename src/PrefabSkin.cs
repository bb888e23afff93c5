using System;
using UnityEngine;

/// <summary>
/// Asset holding a list of pin skins, each a prefab, picked by saved index.
/// </summary>
[CreateAssetMenu(menuName = "Configs/Prefab Config")]
public class PrefabSkin : ScriptableObject
{
    [SerializeField] private SkinData[] m_skins;

    public SkinData[] Skins => m_skins;

    public SkinData GetSkin(int index)
    {
        return m_skins[index];
    }

    [Serializable]
    public struct SkinData
    {
        public GameObject prefab;
        public Color color;
        public int price;
    }
}
