using UnityEngine;

/// <summary>
/// Runs in edit mode too, so the texture shows in the editor.
/// </summary>
[ExecuteInEditMode]
public class Illustration : MonoBehaviour
{
    public Texture image;

    [SerializeField] private Color imageColor = Color.white;
    [SerializeField] private Color imageEmision = Color.white;

    Material mat;

    bool ignoreAwake;

    /// <summary>
    /// In play, hides itself on load unless Activate turned it on, which sets the flag before SetActive
    /// runs Awake.
    /// </summary>
    void Awake()
    {
        if (!ignoreAwake && Application.isPlaying)
            gameObject.SetActive(false);
    }

    public void Start()
    {
        mat = GetComponent<UnityEngine.UI.Image>().material;
        // The sprite rect is fixed at 1024 by 1024, so the texture must be at least that size.
        GetComponent<UnityEngine.UI.Image>().sprite = Sprite.Create((Texture2D) image
            , new Rect(new Vector2(0, 0), new Vector2(1024, 1024)), Vector2.zero);
    }

    private void OnEnable()
    {
        mat = GetComponent<UnityEngine.UI.Image>().material;
        mat.mainTexture = image;
    }

    void Update()
    {
        if (!Application.isPlaying)
            return;
    }

    public void Activate()
    {
        ignoreAwake = true;
        gameObject.SetActive(true);
    }
}
