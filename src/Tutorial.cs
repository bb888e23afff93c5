/*
 * Plays a looping drag demo for a rope puzzle. The handle moves from the start point to the
 * snapping point while a LineRenderer traces the rope and wraps it around colliders on the Pins
 * layer. FixedUpdate adds a vertex when a raycast from the last anchor hits a pin and removes it
 * when the rope swings free. Once the handle snaps, the Wait coroutine pauses for m_seconds and
 * Reset restarts the demo. A real rope click hides the tutorial, and the rope's return shows it
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    [SerializeField] private Transform m_startPoint = null;
    [SerializeField] private Transform m_handle = null;
    [SerializeField] private Transform m_snappingPoint = null;
    [SerializeField] private Transform m_arrow = null;
    [SerializeField] private Animator m_fingerAnimator = null;
    /// <summary>
    /// Pause after the handle snaps, before the demo resets.
    /// </summary>
    [SerializeField] private float m_seconds = 1f;

    private PullRope[] m_ropes = null;
    private Pin[] m_pins = null;
    private LayerMask m_collisionMask = default;
    private bool m_released = false;
    private bool m_wait = false;
    private Animator m_animator = null;
    /// <summary>
    /// Finger pose captured in Awake and restored by Reset, because the finger animation moves it.
    /// </summary>
    private Vector3 m_position = default;
    private Vector3 m_euler = default;
    private Vector3 m_scale = default;

    /// <summary>
    /// Rope vertices: index 0 is the start anchor, the middle entries are wrap points, and the last
    /// entry sits near the handle. The array is replaced, not resized, when points are added or
    /// removed.
    /// </summary>
    public Vector3[] ConnectedPoints { get; private set; } = new Vector3[2];
    public LineRenderer LineRenderer { get; private set; } = null;

    private void Awake()
    {
        m_position = m_fingerAnimator.transform.localPosition;
        m_euler = m_fingerAnimator.transform.localEulerAngles;
        m_scale = m_fingerAnimator.transform.localScale;
        m_animator = GetComponent<Animator>();
        LineRenderer = GetComponent<LineRenderer>();
        m_collisionMask = LayerMask.GetMask("Pins");
        m_ropes = FindObjectsOfType<PullRope>();
        m_pins = FindObjectsOfType<Pin>();

        foreach (var rope in m_ropes)
        {
            // Each rope's own child pin is activated for that rope; ropes without a child pin are
            // skipped.
            rope.GetComponentInChildren<Pin>()?.ActivatePin(rope);

            rope.OnMouseClick.AddListener(() =>
            {
                // Clicking a real rope stops the demo loop, restores the start state and hides the
                // tutorial.
                StopAllCoroutines();
                Reset();
                gameObject.SetActive(false);
            });

            rope.OnReturned.AddListener(() =>
            {
                // The object is activated before StartCoroutine because Unity cannot start
                // coroutines on an inactive object.
                gameObject.SetActive(true);
                StartCoroutine(Wait());
            });
        }
    }

    private void Start()
    {
        StartCoroutine(Wait());
    }

    private void FixedUpdate()
    {
        // Within 0.01 units the handle is snapped exactly, and m_wait lets the Wait coroutine
        // schedule a reset.
        if (Vector3.Distance(m_handle.position, m_snappingPoint.position) < 0.01f)
        {
            m_handle.position = m_snappingPoint.position;
            m_wait = true;
        }
        else
        {
            if (m_released)
            {
                // Each step covers a 10·deltaTime share of the remaining gap; for example, at 0.02
                // s it closes a fifth of the distance.
                m_handle.position = Vector3.Lerp(m_handle.position, m_snappingPoint.position, Time.deltaTime * 10f);
            }

            ConnectedPoints[0] = m_startPoint.position + Vector3.forward * 0.1f;
            ConnectedPoints[ConnectedPoints.Length - 1] = m_handle.position - Vector3.forward * 0.1f;
            ConnectedPoints[0] = m_startPoint.position + Vector3.forward * 0.1f;
            // The end vertex is pulled back toward the previous anchor by CalculateOffset. The
            // ±0.1 z offsets place the start and end vertices slightly apart in depth.
            ConnectedPoints[ConnectedPoints.Length - 1] = CalculateOffset(m_handle.position) - Vector3.forward * 0.1f;
            // The ray starts at the last fixed anchor: the start point, or the newest wrap point.
            var currentPos = ConnectedPoints[ConnectedPoints.Length - 2];
            var dir = (m_handle.position - currentPos).normalized;
            // Shortened by 0.17 so that the ray stops before reaching the handle itself.
            var dis = Vector2.Distance(currentPos, m_handle.position) - 0.17f;

            LineRenderer.positionCount = ConnectedPoints.Length;
            LineRenderer.SetPositions(ConnectedPoints);

            var hit = Physics2D.Raycast(currentPos, dir, dis, m_collisionMask);
            Debug.DrawRay(currentPos, dir * dis, Color.red, 0f);
            if (hit.collider != null)
            {
                var temp = new Vector3(hit.point.x, hit.point.y, 0);
                var outward = (temp - hit.transform.position).normalized;
                var moveAmount = 0.02f;
                // The wrap point is pushed 0.02 away from the hit object's centre, so the line
                // bends just outside the pin.
                temp = new Vector3(temp.x + outward.x * moveAmount, temp.y + outward.y * moveAmount, 0);
                AddPoint(temp);
                var pin = hit.collider.GetComponent<Pin>();
                if (pin != null)
                {
                    // A pin the rope wraps around is activated for every rope.
                    foreach (var rope in m_ropes)
                    {
                        pin.ActivatePin(rope);
                    }
                }
            }

            // Unwrapping needs a wrap point, so it runs only when the line has more than its two
            // endpoints.
            if (ConnectedPoints.Length > 2)
            {
                var a = ConnectedPoints[ConnectedPoints.Length - 1] - ConnectedPoints[ConnectedPoints.Length - 2];
                var b = ConnectedPoints[ConnectedPoints.Length - 3] - ConnectedPoints[ConnectedPoints.Length - 2];
                // Signed angle at the newest wrap point between the segment to the end and the
                // segment back to the previous anchor, from -180 to 180.
                float angle = Mathf.DeltaAngle(Mathf.Atan2(a.y, a.x) * Mathf.Rad2Deg, Mathf.Atan2(b.y, b.x) * Mathf.Rad2Deg);
                // The cast runs back from the handle toward the midpoint of the previous segment,
                // reaching 0.1 beyond it.
                dir = ConnectedPoints[ConnectedPoints.Length - 1] - Vector3.Lerp(ConnectedPoints[ConnectedPoints.Length - 3], ConnectedPoints[ConnectedPoints.Length - 2], 0.5f);
                dis = dir.magnitude + 0.1f;
                dir.Normalize();
                
                Debug.DrawRay(m_handle.position, -dir * dis, Color.green);

                var hit2 = Physics2D.CircleCast(m_handle.position, 0.02f, -dir, dis, m_collisionMask);
                if (hit2.collider == null || hit2.collider.GetComponent<Pin>() == null)
                {
                    // A wrap point is dropped when no pin blocks that path and the angle is below
                    // 179.5.
                    if (angle < 179.5f)
                    {
                        PopPoint();
                    }
                }
            }
        }
    }

    public void Release()
    {
        // m_released makes FixedUpdate start pulling the handle toward the snapping point. The
        // snapping point's pin, if any, is activated for every rope.
        m_released = true;
        m_animator.enabled = false;
        m_fingerAnimator.SetTrigger("Start");

        var pin = m_snappingPoint.GetComponent<Pin>();

        if (pin != null)
        {
            foreach (var rope in m_ropes)
            {
                pin.ActivatePin(rope);
            }
        }
    }

    /// <summary>
    /// Moves a point 0.25 × handle scale.x toward the second-to-last vertex; for example, with
    /// scale 2 the end sits 0.5 units from the handle.
    /// </summary>
    private Vector3 CalculateOffset(Vector3 pos)
    {
        var direction = (ConnectedPoints[ConnectedPoints.Length - 2] - pos).normalized;
        direction *= 0.25f;
        var scale = m_handle.localScale;
        return pos + (direction * scale.x);
    }

    /// <summary>
    /// Inserts pos just before the end vertex and recomputes the end; for example, [S, E] becomes
    /// [S, pos, E'].
    /// </summary>
    private void AddPoint(Vector3 pos)
    {
        var dotLength = ConnectedPoints.Length;

        dotLength++;

        var olds = ConnectedPoints;

        ConnectedPoints = new Vector3[dotLength];

        for (int i = 0; i < (olds.Length - 1); i++)
        {
            ConnectedPoints[i] = olds[i];
        }

        ConnectedPoints[dotLength - 2] = pos;

        ConnectedPoints[ConnectedPoints.Length - 1] = CalculateOffset(m_handle.position) - Vector3.forward * 0.1f;

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
    }

    /// <summary>
    /// Drops the newest wrap point and recomputes the end; for example, [S, P, E] becomes [S, E'].
    /// The copy fills the shorter array, and its last slot is then overwritten.
    /// </summary>
    private void PopPoint()
    {
        var dotLength = ConnectedPoints.Length;

        dotLength--;

        var olds = ConnectedPoints;

        ConnectedPoints = new Vector3[dotLength];

        for (int i = 0; i < (olds.Length - 1); i++)
        {
            ConnectedPoints[i] = olds[i];
        }

        ConnectedPoints[ConnectedPoints.Length - 1] = CalculateOffset(m_handle.position) - Vector3.forward * 0.1f;

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
    }

    private IEnumerator Wait()
    {
        // Checks the flag every frame. After a snap it waits m_seconds and then resets, and the
        // loop keeps running for the next cycle.
        while (true)
        {
            if (m_wait)
            {
                yield return new WaitForSeconds(m_seconds);
                Reset();
            }

            yield return null;
        }
    }

    private void Reset()
    {
        m_fingerAnimator.SetTrigger("Reset");
        m_fingerAnimator.transform.localPosition = m_position;
        m_fingerAnimator.transform.localEulerAngles = m_euler;
        m_fingerAnimator.transform.localScale = m_scale;
        m_wait = false;
        m_animator.enabled = true;
        // Update(0f) applies the animator's pose at once instead of on the next frame.
        m_animator.Update(0f);
        // Both vertices are equal, which collapses the line until FixedUpdate recomputes the
        // endpoints.
        ConnectedPoints = new Vector3[2];
        m_released = false;
        m_handle.position = m_startPoint.position;
        ConnectedPoints[1] = ConnectedPoints[0];
        LineRenderer.positionCount = 2;
        LineRenderer.SetPositions(ConnectedPoints);

        // Every pin is first deactivated for every rope and sent a trigger exit.
        foreach (var pin in m_pins)
        {
            foreach (var rope in m_ropes)
            {
                pin.DeactivatePin(rope);
                pin.OnTriggerExit2D(null);
            }
        }

        // This must follow the loop above, so that each rope's own pin ends up active again.
        foreach(var rope in m_ropes)
        {
            rope.GetComponentInChildren<Pin>()?.ActivatePin(rope);
        }
    }
}
