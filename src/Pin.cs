/*
 * A peg that ropes snap to. Each PullRope that activates it is recorded, and the pin stays lit
 * until DeactivatePin removes the last of them. Awake instantiates the saved pin skin and stores
 * its material colors so deactivation can restore them; without a GameManager it shows its own
 * sprite instead. It also shows a range marker while a "Player"-tagged collider overlaps it,
 * delays re-enabling its colliders, and holds a hint particle that HintSystem switches on and that
 * moves to a hidden layer while the pin is lit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class Pin : MonoBehaviour
{
    /// <summary>
    /// Acts as a set: ActivatePin adds a rope only if absent, and the pin stays lit while any entry
    /// remains.
    /// </summary>
    [SerializeField] private List<PullRope> ropesSnapped = new List<PullRope>();

    [SerializeField] private Collider2D[] _colliders;
    [SerializeField] private GameObject m_range;
    [SerializeField] private SpriteRenderer m_spriterender;
    [SerializeField] private ParticleSystem hintParticle;
    [SerializeField] private GameObject pinGlow;
    [SerializeField] private ParticleSystem floorParticle;
    public PinEvent OnActivatePin;
    public BoolEvent OnRange;
    public bool IsOn { get; private set; }

    Coroutine m_enableCollidersCoroutine;

    Color m_defaultColor;
    Color m_defaultEmission;
    Renderer m_renderer;
    bool m_hintActive;

    public bool GetRopesSnapped()
    {
        if (ropesSnapped.Count > 0)
            return true;
        return false;
    }

    void Awake()
    {
        if (GameManager.Instance != null)
        {
            // The skin prefab is chosen by the saved "PinSkin" index, defaulting to 0.
            var skin = Instantiate(GameManager.Instance.pinSkins.GetSkin(PlayerPrefs.GetInt("PinSkin", 0)).prefab
                , transform, false);

            skin.transform.localEulerAngles = new Vector3(0f, -90f, 90);
            m_renderer = skin.GetComponentInChildren<Renderer>();
            m_defaultColor = m_renderer.material.color;
            m_defaultEmission = m_renderer.material.GetColor("_EmissionColor");
            // Pins with a range marker get a flattened skin (Y scale 1) at Z 0.15; others get a
            // uniform 2.5 scale at Z 0.55.
            if (m_range != null)
            {
                m_range.GetComponent<SpriteRenderer>().color = Color.white;
                skin.transform.localScale = new Vector3(2.5f, 1, 2.5f);
                skin.transform.localPosition = new Vector3(0, -0.65f, 0.15F);
            }
            else
            {
                skin.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
                skin.transform.localPosition = new Vector3(0, -0.65f, 0.55f);
            }

            var boardSkin = GameManager.Instance.boardSkins.GetSkin(PlayerPrefs.GetInt("BoardSkin", 0));
            m_spriterender.enabled = false;
        }
        else
            m_spriterender.enabled = true;
    }


    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") && m_range)
        {
            m_range.SetActive(true);
            OnRange?.Invoke(true);
        }
    }

    /// <summary>
    /// Hides the range marker on any exit, whereas entering requires the "Player" tag.
    /// </summary>
    public void OnTriggerExit2D(Collider2D collision)
    {
        if (m_range)
        {
            m_range.SetActive(false);
            OnRange?.Invoke(false);
        }
    }

    System.Collections.IEnumerator EnableCollidersCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < _colliders.Length; i++)
        {
            _colliders[i].enabled = true;
        }
    }

    /// <summary>
    /// Stops a pending enable first, so a disable cannot be undone 0.1 s later by an earlier enable
    /// request; enabling always waits 0.1 s.
    /// </summary>
    public void ChangeColliders(bool state)
    {
        if (m_enableCollidersCoroutine != null)
            StopCoroutine(m_enableCollidersCoroutine);

        if (state == true)
        {
            m_enableCollidersCoroutine = StartCoroutine(EnableCollidersCoroutine());
        }
        else
        {
            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = false;
            }
        }
    }

    public void ActivateHint()
    {
        hintParticle.gameObject.SetActive(true);
        m_hintActive = true;
    }


    public void ActivatePin(PullRope rope)
    {
        if (!ropesSnapped.Contains(rope))
            ropesSnapped.Add(rope);

        if (m_renderer)
        {
            m_renderer.material.color = Color.white;
            // Lit pins use a grey emission of 145/255 per channel.
            m_renderer.material.SetColor("_EmissionColor", new Color32(145, 145, 145, 255));
        }

        // Vibrates only on the off-to-on change, so a second rope on a lit pin gives no vibration.
        if (this.IsOn == false)
            Vibrations.LightVibration();

        IsOn = true;
        if (m_hintActive)
        {
            // Moves the hint particle to a hidden layer while the pin is lit, if a hint was shown.
            hintParticle.gameObject.layer = LayerMask.NameToLayer("HideLayer");
        }

        OnActivatePin?.Invoke(this);
        pinGlow.SetActive(true);
    }

    public void DeactivatePin(PullRope rope)
    {
        // Calls on an unlit pin return at once, so StopHints can safely hit pins that were never
        // lit.
        if (IsOn == false)
        {
            return;
        }

        // Removing a rope that was never recorded changes nothing, and the pin stays lit while
        // another rope remains.
        ropesSnapped.Remove(rope);
        if (ropesSnapped.Count == 0)
        {
            if (m_renderer)
            {
                m_renderer.material.color = m_defaultColor;
                m_renderer.material.SetColor("_EmissionColor", m_defaultEmission);
            }

            IsOn = false;
            pinGlow.SetActive(false);
        }

        // The hint particle returns to the Default layer only once the pin has fully switched off.
        if (m_hintActive && IsOn == false)
        {
            hintParticle.gameObject.layer = LayerMask.NameToLayer("Default");
        }
    }

    /// <summary>
    /// Concrete non-generic subclasses let Unity serialize these events and show them in the
    /// inspector.
    /// </summary>
    [Serializable]
    public class PinEvent : UnityEvent<Pin>
    {
    }

    [Serializable]
    public class BoolEvent : UnityEvent<bool>
    {
    }
}
