/*
 * Serializable wrapper around a scene name that converts implicitly to string. Equality and
 * hashing both use m_SceneName, so two fields naming the same scene compare equal. A null
 * SceneField converts to an empty string.
 */
using System;
using UnityEngine;



[Serializable]
public class SceneField
{
    [SerializeField]
    [HideInInspector]
    private string m_SceneName = string.Empty;

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The exact type check means an instance of a derived type never equals a SceneField.
        if (obj.GetType() != typeof(SceneField)) return false;
        return Equals((SceneField)obj);
    }

    public bool Equals(SceneField other)
    {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;
        return other.m_SceneName == m_SceneName;
    }

    public override int GetHashCode()
    {
        return m_SceneName.GetHashCode();
    }

    public static implicit operator string(SceneField sceneField)
    {
        if (sceneField == null)
            return string.Empty;
        return sceneField.m_SceneName;
    }
}
