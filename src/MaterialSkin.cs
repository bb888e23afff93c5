/*
 * Asset holding a list of board skins, each bundling a material, price, colors and sprites.
 * GetSkin returns one by index, or a random one for the default -1; LevelManager and Pin read the
 * entry chosen by the saved "BoardSkin" index.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Configs/Material Config")]
public class MaterialSkin : ScriptableObject
{
    [SerializeField] private SkinData[] m_skins;

    public SkinData[] Skins => m_skins;

    public SkinData GetSkin(int index = -1)
    {
        if (index == -1)
        {
            // Random.Range with int bounds excludes the upper bound, so any index from 0 to Length
            // - 1 can come back.
            return m_skins[UnityEngine.Random.Range(0, m_skins.Length)];
        }

        return m_skins[index];
    }

    [Serializable]
    public struct SkinData
    {
        public Material material;
        public int price;
        public Color skinColor;
        public Color shadowColor;
        [FormerlySerializedAs("stringShadow")] public Color ropeShadow;
        [FormerlySerializedAs("floorGlowColor")] public Color floorGlow;
        public Color topShadow;
        public Sprite background;
        public Sprite image;
    }
}
