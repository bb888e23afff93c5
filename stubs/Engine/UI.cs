// Stand-in for the Unity engine's UnityEngine.Events, UnityEngine.UI, TMPro (TextMeshPro),
// UnityEngine.SceneManagement and UnityEngine.Serialization parts that the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        public void RemoveAllListeners() => listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) call(arg0); }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        Material m_material;
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        /// <summary>
        /// With none set, this stub makes a fresh material named after the object, unlike Unity,
        /// where a Graphic with no material of its own returns the shared default material.
        /// </summary>
        public Material material { get => m_material ?? (m_material = new Material(name)); set => m_material = value; }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;

        /// <summary>Interactable itself and under no CanvasGroup that is not.</summary>
        public bool IsInteractable()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && !group.interactable) return false;
            return interactable && enabled;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.Behaviour
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public string text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public enum LoadSceneMode { Single }

    /// <summary>The host registers scenes by build index and name, each a method that builds its objects.</summary>
    public static class SceneManager
    {
        static readonly List<Scene> scenes = new List<Scene>();
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static readonly List<(AsyncOperation op, int index)> pending = new List<(AsyncOperation, int)>();
        static Scene active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void Register(int buildIndex, string name, Action build)
        {
            scenes.Add(new Scene { name = name, buildIndex = buildIndex });
            builders[buildIndex] = build;
        }

        internal static void Reset()
        {
            scenes.Clear();
            builders.Clear();
            pending.Clear();
            active = default;
            sceneLoaded = null;
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string name) => LoadScene(scenes.First(s => s.name == name).buildIndex);

        /// <summary>
        /// Builds the scene and raises sceneLoaded before returning in this stub, unlike Unity,
        /// where LoadScene finishes on the next frame.
        /// </summary>
        public static void LoadScene(int buildIndex)
        {
            active = scenes.First(s => s.buildIndex == buildIndex);
            Host.Load(buildIndex, builders[buildIndex]);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        /// <summary>Loads on the first frame on which allowSceneActivation is true.</summary>
        public static AsyncOperation LoadSceneAsync(int buildIndex)
        {
            var op = new AsyncOperation();
            pending.Add((op, buildIndex));
            return op;
        }

        internal static void Activate()
        {
            foreach (var load in pending.Where(p => p.op.allowSceneActivation).ToList())
            {
                pending.Remove(load);
                LoadScene(load.index);
            }
        }
    }
}
