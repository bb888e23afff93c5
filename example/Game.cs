using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TabTale;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: starts build index 0, runs frames and turns typed commands into input.
/// </summary>
public static class Game
{
    static float s_demoClip;

    public static void Start()
    {
        Host.Reset();
        Scenes.Register();
        SceneManager.LoadScene(0);
    }

    /// <summary>One frame; the host also stands in for the demo's animation clip, which ends in Release one second after the demo shows or resets.</summary>
    public static void Frame()
    {
        Host.Frame();
        var demo = UnityEngine.Object.FindObjectOfType<Tutorial>();
        s_demoClip = demo != null && demo.GetComponent<Animator>().enabled ? s_demoClip + Time.deltaTime : 0;
        if (s_demoClip >= 1 - 1e-4f)
        {
            demo.Release();
            s_demoClip = 0;
        }
    }

    public static void Wait(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++)
            Frame();
    }

    /// <summary>Puts the pointer at a world point, held or not, for one frame.</summary>
    public static void Pointer(float x, float y, bool held)
    {
        Input.Set(held ? Camera.main.WorldToScreenPoint(new Vector3(x, y)) : Input.mousePosition, held);
        Frame();
    }

    /// <summary>The active buttons whose name (a clone's too) or label is the given one, in scene order.</summary>
    public static Button[] Buttons(string name) => UnityEngine.Object.FindObjectsOfType<Button>()
        .Where(b => b.name == name || b.name == name + "(Clone)" || Label(b) == name).ToArray();

    static string Label(Component c) => c.GetComponentInChildren<Text>()?.text;

    public static string Do(string line)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = string.Join(" ", words.Skip(1));
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            case null:
                return "";
            case "wait":
                Wait(Number(1));
                return "";
            case "tap":
                var matches = Buttons(rest);
                int n = 1;
                if (matches.Length == 0 && words.Length > 2 && int.TryParse(words.Last(), out n))
                    matches = Buttons(string.Join(" ", words.Skip(1).SkipLast(1)));
                var button = matches.Skip(n - 1).FirstOrDefault();
                if (button == null)
                    return "no active button " + rest;
                if (!button.IsInteractable())
                    return rest + " is not interactable";
                button.onClick.Invoke();
                return "tapped " + rest;
            case "press":
            case "move":
                Pointer(Number(1), Number(2), true);
                return "";
            case "release":
                Pointer(0, 0, false);
                return "";
            case "back":
                return BackButtonService.Press() ? "back handled" : "back not handled";
            case "state":
                return State();
            default:
                return "unknown command: " + line.Trim();
        }
    }

    /// <summary>The scene, the active buttons with their texts, the other visible texts, the ropes, the lit pins and the prefs.</summary>
    public static string State()
    {
        var text = new StringBuilder("scene: " + SceneManager.GetActiveScene().name + "\n");
        var buttons = UnityEngine.Object.FindObjectsOfType<Button>();
        text.AppendLine("buttons: " + string.Join(", ", buttons.Select(b =>
            b.name + Texts(b.gameObject, null) + (b.IsInteractable() ? "" : " (not interactable)"))));
        text.AppendLine("texts: " + Texts(null, b => b.GetComponentInParent<Button>() == null));
        foreach (var rope in UnityEngine.Object.FindObjectsOfType<PullRope>())
            text.AppendLine($"rope {rope.name}: docked={rope.IsDocked} points=" + Points(rope.ConnectedPoints)
                + $" gauge={rope.GetComponentInChildren<Image>().fillAmount:F2} limit={(rope.GetComponentsInChildren<Transform>(true).First(t => t.name == "Limit").gameObject.activeSelf ? "shown" : "hidden")}");
        var demo = UnityEngine.Object.FindObjectOfType<Tutorial>();
        if (demo != null)
            text.AppendLine("demo: points=" + Points(demo.ConnectedPoints));
        text.AppendLine("lit pins: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Pin>().Where(p => p.IsOn).Select(p => p.name)));
        if (UnityEngine.Object.FindObjectOfType<Illustration>() != null)
            text.AppendLine("picture: shown");
        text.AppendLine("prefs: " + string.Join(", ", PlayerPrefs.Stored.Select(p => p.Key + "=" + p.Value)));
        return text.ToString();
    }

    /// <summary>The rope's points to one decimal, a run of points that round alike shown once.</summary>
    static string Points(Vector3[] points)
    {
        var shown = points.Select(p => $"({p.x:F1}, {p.y:F1})").ToList();
        return string.Join(" ", shown.Where((p, i) => i == 0 || p != shown[i - 1]));
    }

    static string Texts(GameObject under, Func<Component, bool> keep)
    {
        var texts = (under == null ? UnityEngine.Object.FindObjectsOfType<Component>() : under.GetComponentsInChildren<Component>())
            .Select(c => (c, c is Text t ? t.text : c is TextMeshProUGUI m ? m.text : null))
            .Where(p => !string.IsNullOrEmpty(p.Item2) && (keep == null || keep(p.c))).Select(p => p.Item2);
        return under == null ? string.Join(" | ", texts) : " [" + string.Join(", ", texts) + "]";
    }
}
