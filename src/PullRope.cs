/*
 * Lets the player drag a rope handle out from a fixed start point, wrapping the rope around pin
 * colliders, then either docking it on a dock collider or letting it retract. OnMouseDown undocks
 * and starts a drag, and OnMouseDrag sets the target m_cursorPosition. While m_checking and
 * m_pulling are set, FixedUpdate moves the handle toward that target, limits it to m_ropeLength,
 * adds a bend point when a raycast from the last bend hits a pin, and pops a bend when the rope
 * swings free. OnMouseUp docks if the handle overlaps a dock; FinishMouseUp then either rebuilds
 * the pin list for the docked rope or starts ReturnRope, which walks the handle back along
 * ConnectedPoints one segment at a time. An optional linked m_pullRope shares the length budget
 * through CalculateDistToCursor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class PullRope : MonoBehaviour
{
    /// <summary>
    /// Upper limit for the combined length of this rope and its partner. FixedUpdate pulls the
    /// cursor back when the limit is passed, and OnValidate copies the value to the partner.
    /// </summary>
    [Range(1f, 30f)]
    [SerializeField] private float m_ropeLength = 30f;
    /// <summary>
    /// Used both as the radius of m_range2D and as the search radius for docks in OnMouseUp.
    /// </summary>
    [SerializeField] private float m_radius = .2f;
    /// <summary>
    /// Base handle speed, scaled by m_movementCurve in FixedUpdate. At runtime it can be replaced
    /// by the SpeedModifier input field.
    /// </summary>
    [SerializeField] private float m_movementSpeed = 8;

    public List<Transform> requiredPins;

    private Vector3 m_startingPoint = Vector3.zero;
    private Vector3 m_startingOffset = Vector3.zero;
    private Vector3 m_cursorPosition = Vector3.zero;

    private Vector3[] m_prevPos = new Vector3[18];

    public LineRenderer LineRenderer{ get; private set; }
    /// <summary>
    /// Built fresh on every access and so allocates each time. It collapses only consecutive
    /// repeats of the same pin: [A, A, B, A] gives [A, B, A]. An entry can be null when a transform
    /// has no Pin.
    /// </summary>
    public List<Pin> PinList{ get{ List<Pin> pins = new List<Pin>(); foreach(Transform tr in FullPinList){ Pin pin = tr.GetComponent<Pin>(); if(pins.Count > 0 && pins[pins.Count-1] == pin) continue; pins.Add(pin); } return pins;}}
    /// <summary>
    /// One transform per pin the rope wraps, in wrapping order. FixedUpdate and ReturnRope add or
    /// remove an entry together with a ConnectedPoints bend.
    /// </summary>
    public List<Transform> FullPinList{ get; } = new List<Transform>();

    public bool IsDocked{ get; private set; }

    public UnityEvent OnMouseClick;
    public UnityEvent OnMouseRelease;
    public UnityEvent OnMouseDraging;
    public UnityEvent OnReturned;

    [SerializeField] private Transform m_startPoint;
    [SerializeField] private Image m_lengthIndicator;
    [SerializeField] private GameObject m_limitReached;
    [SerializeField] private GameObject m_handle;
    /// <summary>
    /// Optional partner rope. Its length is added to this one's, and this rope toggles its
    /// m_checking flag and limit marker.
    /// </summary>
    [SerializeField] private PullRope m_pullRope;
    [SerializeField] public Color m_ropeColor;
    [SerializeField] private LineRenderer m_shadowsRenderer;
    [SerializeField] private AnimationCurve m_physicsCurve, m_movementCurve;
    /// <summary>
    /// Guide transforms for the trailing tail drawn during ReturnRope. Their count sets the number
    /// of tail points.
    /// </summary>
    [SerializeField] private Transform[] m_physics;
    /// <summary>
    /// m_circleCol is a trigger during a drag so the handle passes through colliders; m_range2D is
    /// sized to m_radius in Awake.
    /// </summary>
    [SerializeField] CircleCollider2D m_circleCol, m_range2D;
    private LevelManager m_levelManager;

    // Last pulled pin
    private Transform m_lastPin;
    private LayerMask m_collisionMask;
    /// <summary>
    /// m_checking lets FixedUpdate run at all, and m_pulling lets it move the handle. m_wasDocked
    /// blocks length clamping and re-docking until UnDockCoroutine clears it. m_clicked means the
    /// press landed on the handle. m_returning makes ReturnRope runs wait for each other.
    /// </summary>
    private bool m_pulling, m_wasDocked, m_checking, m_clicked, m_returning;
    /// <summary>
    /// m_return is non-null while a retraction runs, and input handlers ignore the mouse during
    /// that time.
    /// </summary>
    private Coroutine m_unDock, m_return;
    /// <summary>
    /// Position the handle jumps to in UnDock. FinishMouseUp sets it near the docked pin after
    /// docking, and ReturnRope resets it to the start.
    /// </summary>
    private Vector3 enterPoint;
    private GUIStyle m_style;
    private Rigidbody2D m_handleRigidbody;
    private void Awake()
    {
        // Scale collider
        m_range2D.radius = m_radius;

        // Cached so the body can be destroyed on press and release and added again in UnDock or
        // OnMouseDrag.
        m_handleRigidbody = m_handle.GetComponent<Rigidbody2D>();
        // Raycasts and overlap checks for wrapping only see objects on the "Pins" layer.
        m_collisionMask = LayerMask.GetMask("Pins");

        // The rope line lives on the handle object, not on this one.
        LineRenderer = m_handle.GetComponent<LineRenderer>();
        
        SpriteRenderer startPointSprite = m_startPoint.GetComponent<SpriteRenderer>();
        Color ropeColor = m_ropeColor;
        LineRenderer.startColor = ropeColor;
        LineRenderer.endColor = ropeColor;
        startPointSprite.color = ropeColor;

        m_lengthIndicator.color = Color.white;

        // Gives the indicator background the indicator's RGB at alpha 0.15, which is translucent
        // white because the indicator was just set to white.
        var lengthIndicatorBackground = m_lengthIndicator.transform.GetComponentInParent<SpriteRenderer>();
        lengthIndicatorBackground.color = new Color(m_lengthIndicator.color.r, m_lengthIndicator.color.g, m_lengthIndicator.color.b, 0.15f);

        LineRenderer.enabled = false;
        m_lengthIndicator.fillAmount = 1;

        // A LevelManager must exist in the scene, because it is used here and on every press and
        // undock.
        m_levelManager = FindObjectOfType<LevelManager>();
        m_levelManager.UpdatePullCount(0);

        // The skin material is applied only when a GameManager instance exists. Its index comes
        // from the "StringSkin" preference and defaults to 0.
        if (GameManager.Instance != null)
        {
            LineRenderer.material = GameManager.Instance.stringSkins.GetSkin(PlayerPrefs.GetInt("StringSkin", 0)).material;
        }

        enterPoint = m_handle.transform.position;

        m_shadowsRenderer.transform.position = new Vector3(-0.1046868f, -0.1481808f, 0);
        m_shadowsRenderer.transform.rotation = Quaternion.identity;

        m_shadowsRenderer.material.color = new Color32(50,20,10,119);

        // Optional debug input field. Text that is not an integer, such as "8.5", fails TryParse
        // and leaves the speed unchanged.
        GameObject speedModifier = GameObject.Find("SpeedModifier");

        if (speedModifier != null)
        {
            speedModifier.GetComponent<TMP_InputField>().text = m_movementSpeed.ToString();
            speedModifier.GetComponent<TMP_InputField>().onValueChanged.AddListener(delegate(string val) {
                if (int.TryParse(val, out int speed))
                {
                    m_movementSpeed = speed;
                }
            });
        }

        Tabtale.Analytics.SendDeltaEvent.AnnounceRope();

        m_limitReached.SetActive(false);
       
        if (m_pullRope)
        {
            m_pullRope.m_limitReached.SetActive(false);
        }
    }

    /// <summary>
    /// Editor hook that pushes length and colour to the partner rope, but only when the colour's
    /// alpha is non-zero.
    /// </summary>
    void OnValidate()
    {
        if (m_pullRope && m_ropeColor.a != 0)
        {
            m_pullRope.m_ropeLength = m_ropeLength;
            m_pullRope.m_ropeColor = m_ropeColor;
        }
    }

    public void OnMouseDown()
    {
        // Presses are ignored while the rope is retracting or while the tutorial object is active.
        if (m_return != null || m_levelManager.tutorial.activeSelf) return;

        var centerPoint = Camera.main.WorldToScreenPoint(m_handle.transform.position);
        centerPoint.z = 0;

        var mousePos = new Vector3();
        // Off Android the mouse position counts only on the frame the button went down; otherwise
        // it is the zero vector. On Android the first touch is used.
        if (Application.platform != RuntimePlatform.Android)
            mousePos = Input.GetMouseButtonDown(0) ? Input.mousePosition : new Vector3();
        else
            mousePos = Input.GetTouch(0).position;

        mousePos.z = 0;

        var distanceToCenter = Vector2.Distance(centerPoint, mousePos);

        // Hit test in screen pixels. For example, a handle at (500,300) and a touch at (600,400)
        // are about 141 px apart, so the press is accepted.
        if (distanceToCenter <= 160)
        {
            Destroy(m_handleRigidbody);

            m_clicked = true;

            // UnDock moves the handle to enterPoint, clears the docked state and starts pulling.
            UnDock();
            LineRenderer.enabled = true;
            
            m_startingPoint = centerPoint;
            // Grab offset between the handle and the pointer in world space, added to every drag
            // position so the handle does not jump under the finger.
            m_startingOffset = m_handle.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, m_startingPoint.z));
            m_cursorPosition = m_handle.transform.position;

            m_circleCol.isTrigger = true;
            
            OnMouseClick?.Invoke();

            // Activates the Pin on this object or its children, if any, for this rope.
            GetComponentInChildren<Pin>()?.ActivatePin(this);
        }
    }

    public void OnMouseDrag()
    {
        // Only drags that began with an accepted press count, and none are handled during a
        // retraction.
        if (!m_clicked || m_return != null) return;
        
        if(!m_handleRigidbody)
        {
            // Restores the body removed on press, with gravity off so it does not fall.
            m_handleRigidbody = m_handle.AddComponent<Rigidbody2D>();
        }

        m_handleRigidbody.gravityScale = 0;
        OnMouseDraging?.Invoke();

        var mousePos = new Vector3();
        if (Application.platform != RuntimePlatform.Android)
            mousePos = Input.GetMouseButton(0) ? Input.mousePosition : new Vector3();
        else
            mousePos = Input.GetTouch(0).position;

        // The start point's z is used as the depth for the screen-to-world conversion.
        mousePos.z = m_startPoint.position.z;
        
        var cursorPosition = Camera.main.ScreenToWorldPoint(mousePos) + m_startingOffset;
        // While docked, small drags under 0.4 units are ignored; a larger drag undocks the rope.
        if (IsDocked)
        {
            var dist = Vector2.Distance(cursorPosition, m_handle.transform.position);

            if (dist < .4f) 
                return;

            UnDock();
        }

        // The target sits half a unit above the pointer.
        m_cursorPosition = cursorPosition + Vector3.up * 0.5f;
    }

    public void OnMouseUp()
    {
        if (!m_clicked) return;

        m_clicked = false;

        // Dock candidates are gathered around the handle before its body is destroyed.
        Collider2D[] cols = Physics2D.OverlapCircleAll(m_handle.transform.position, m_radius);
        Destroy(m_handleRigidbody);

        foreach (Collider2D col in cols)
        {
            // A candidate needs "dock" in its name, ignoring case, or must be named exactly
            // "Handle". It then needs the Dock tag, and the rope must be pulling and not already
            // docked. The first match docks.
            if (!col.name.ToLower().Contains("dock") && col.name != "Handle")
                continue;

            if (col.gameObject.CompareTag("Dock") && !IsDocked && !m_wasDocked && m_pulling)
            {
                Dock(col.transform);
                break;
            }
        }

        // The rest runs as a coroutine because the docked case waits for the handle to arrive.
        StartCoroutine(FinishMouseUp());
    }

    IEnumerator FinishMouseUp()
    {
        ResetPoints();

        if (m_return != null)
            yield break;

        // Dock set m_cursorPosition to the dock. FixedUpdate keeps moving the handle until it is
        // within 0.01, and the next line then snaps it exactly.
        if (IsDocked)
            yield return new WaitWhile(() => Vector3.Distance(m_handle.transform.position, m_cursorPosition) > 0.01f);

        m_handle.transform.position = m_cursorPosition;

        m_pulling = false;
        m_checking = false;

        // The partner stops updating, and its limit marker shows whether the combined length
        // passes m_ropeLength.
        if (m_pullRope)
        {
            m_pullRope.m_checking = false;

            float distanceToCursor = CalculateDistToCursor();
            m_pullRope.m_limitReached.SetActive((distanceToCursor > m_ropeLength));
        }

        // For a docked rope, FullPinList is rebuilt by probing every connected point, ends
        // included, with radius 0.15 on the Pins layer. m_lastPin is appended last.
        if (IsDocked)
        {
            foreach(Transform tr in FullPinList)
            {
                tr.GetComponent<Pin>()?.DeactivatePin(this);
            }

            FullPinList.Clear();

            for (int i = 0; i < ConnectedPoints.Length; i++)
            {
                Collider2D col = Physics2D.OverlapCircle(ConnectedPoints[i], 0.15f, m_collisionMask);
                if (col != null)
                {
                    FullPinList.Add(col.transform);
                    col.transform.GetComponent<Pin>()?.ActivatePin(this);
                }
            }
            FullPinList.Add(m_lastPin);
        }

        m_circleCol.isTrigger = false;
        
        OnMouseRelease?.Invoke();

        if (IsDocked)
        {
            // Removes bend points that crowd around the dock pin before enterPoint is derived from
            // the remaining points.
            RemoveForDocking();

            Vector3 direction = ConnectedPoints[ConnectedPoints.Length-2] - m_lastPin.transform.position;
            // Sets enterPoint 20% of the way from the pin toward the previous bend. With the bend
            // at (0,5) and the pin at (0,0), direction is (0,5) and enterPoint is (0,5)-(0,4) =
            // (0,1).
            enterPoint = ConnectedPoints[ConnectedPoints.Length-2] - direction.normalized * (direction.magnitude * .8f);
        }
        else
        {
            // An undocked release updates the limit marker from the final length, then starts
            // retraction.
            float distanceToCursor = CalculateDistToCursor();
            m_limitReached.SetActive((distanceToCursor > m_ropeLength));
            m_return = StartCoroutine(ReturnRope());
        }
    }

    void FixedUpdate()
    {
        if (!m_checking) return;

        // The start point is pushed +0.1 in z and the end point −0.1.
        ConnectedPoints[0] = m_startPoint.position + Vector3.forward * .1f;
        ConnectedPoints[ConnectedPoints.Length - 1] = m_cursorPosition - Vector3.forward * .1f;

        // Calculate distance to cursor, by adding the previous ropes lenghts
        float dist = CalculateDistToCursor();

        // Check whether to display the indicator
        if (dist >= m_ropeLength - .1f)
        {
            m_lengthIndicator.fillAmount = 0;
            m_limitReached.SetActive(true);
        }
        else
        {
            m_lengthIndicator.fillAmount = 1 - dist / m_ropeLength;
            m_limitReached.SetActive(false);
        }

        if (!m_pulling) return;

        // Reset length limitation
        if (dist >= m_ropeLength && !IsDocked && !m_wasDocked)
        {
            // Set cursor position to part of the rope
            float invalidDist = dist - m_ropeLength;
            Vector3 moveTo = (m_cursorPosition - ConnectedPoints[ConnectedPoints.Length - 2]).normalized * invalidDist;
            m_cursorPosition = new Vector3(m_cursorPosition.x - moveTo.x, m_cursorPosition.y - moveTo.y, m_cursorPosition.z);
        }

        // Set 3D position
        if (m_cursorPosition != Vector3.zero)
        {
            // The per-second step is m_movementSpeed times the curve at half the remaining gap. A
            // 2-unit gap at speed 8 moves at 8·curve(1).
            m_handle.transform.position = Vector3.MoveTowards(m_handle.transform.position, m_cursorPosition, Time.deltaTime * (m_movementSpeed * m_movementCurve.Evaluate(Vector3.Distance(m_handle.transform.position, m_cursorPosition)/2)));
        }
        else if (Vector3.Distance(m_handle.transform.position, m_cursorPosition) < 0.01f && IsDocked)
        {
            m_checking = false;
            m_pulling = false;
        }

        ConnectedPoints[0] = m_startPoint.position + Vector3.forward * .1f;
        // Unlike the target-based end set above, the drawn end follows the handle's actual
        // position, offset toward the previous point.
        ConnectedPoints[ConnectedPoints.Length - 1] = CalculateOffset(m_handle.transform.position) - Vector3.forward * .1f;
        
        Vector3 initialPoint = ConnectedPoints[ConnectedPoints.Length - 2], direction = (m_handle.transform.position - initialPoint).normalized;
        // The ray stops 0.17 short of the handle.
        float distance = Vector2.Distance(initialPoint, m_handle.transform.position) - .17f;

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        m_shadowsRenderer.SetPositions(ConnectedPoints);

        // Check if pin was passed
        RaycastHit2D hit = Physics2D.Raycast(initialPoint, direction, distance, m_collisionMask);
        Debug.DrawRay(initialPoint, direction*distance, Color.red);
        if (hit.collider != null)
        {
            Vector3 hitPositionOffset = new Vector3(hit.point.x, hit.point.y, 0);
            Vector3 hitPositionDirection = (hitPositionOffset - hit.transform.position).normalized;
            float hitPositionOffsetMultiplier = 0.02f;
            // The new bend sits 0.02 outward from the pin centre along the hit-point direction, so
            // later rays from it start outside the collider.
            hitPositionOffset = new Vector3(hitPositionOffset.x + hitPositionDirection.x * hitPositionOffsetMultiplier, hitPositionOffset.y + hitPositionDirection.y * hitPositionOffsetMultiplier, 0);

            // The pin list and the bend points grow together, keeping their order matched.
            FullPinList.Add(hit.transform);

            AddPoint(hitPositionOffset);

            // Set pin active
            Pin pin = hit.collider.GetComponent<Pin>();
            if (pin != null && !pin.IsOn)
            {
                pin.ActivatePin(this);
            }
        }

        // Unwrap check. It measures the signed angle between the last two segments and
        // circle-casts from the handle back toward the midpoint of the previous segment. If no Pin
        // blocks that cast and the angle is below 179.5, the newest bend is popped.
        if (ConnectedPoints.Length > 2)
        {
            Vector3 currentVector = ConnectedPoints[ConnectedPoints.Length-1] - ConnectedPoints[ConnectedPoints.Length-2];
            Vector3 prevVector = ConnectedPoints[ConnectedPoints.Length-3] - ConnectedPoints[ConnectedPoints.Length-2];
            float angle = Mathf.DeltaAngle(Mathf.Atan2(currentVector.y, currentVector.x) * Mathf.Rad2Deg, Mathf.Atan2(prevVector.y, prevVector.x) * Mathf.Rad2Deg);

            direction = ConnectedPoints[ConnectedPoints.Length-1] - Vector3.Lerp(ConnectedPoints[ConnectedPoints.Length-3], ConnectedPoints[ConnectedPoints.Length-2], 0.5f);

            distance = direction.magnitude + .1f;
            direction.Normalize();

            Debug.DrawRay(m_handle.transform.position, -direction*distance, Color.green);
            RaycastHit2D hitPin = Physics2D.CircleCast(m_handle.transform.position, .02f, -direction, distance, m_collisionMask);

            if (hitPin.collider == null || (hitPin.collider != null && hitPin.collider.GetComponent<Pin>() == null))
            {
                if (angle < 179.5f && FullPinList.Count > 0)
                {
                    Pin pin = FullPinList[FullPinList.Count - 1].GetComponent<Pin>();

                    FullPinList.RemoveAt(FullPinList.Count - 1);
                    PopPoint();

                    // The pin is deactivated only when it no longer appears anywhere in the
                    // collapsed list, since it may still be wrapped elsewhere.
                    if (!PinList.Contains(pin))
                        pin?.DeactivatePin(this);
                }
            }
        }

        // Set the Line position and shadow
        LineRenderer.material.mainTextureOffset = new Vector2(-CalculateRopeLength(ConnectedPoints), 0f);
    }

    private List<Vector3> AddPhysics(Vector3[] points)
    {
        // Smooth physics go here
        List<Vector3> pointList = new List<Vector3>(points);
        Vector3 vec1 = pointList[pointList.Count - 2], vec2 = pointList[pointList.Count - 1];

        pointList.RemoveAt(pointList.Count - 1);
        
        for (int i = 0; i < m_prevPos.Length; i++)
        {
            float percentage = ((float)i / m_prevPos.Length);

            Vector3 pos = Vector3.Lerp(vec1, vec2, percentage);
            if (m_prevPos[i] == Vector3.zero)
            {
                m_prevPos[i] = pos;
            }
            else
            {
                float offsetMultiplier = m_physicsCurve.Evaluate(percentage) * (i+1);
                m_prevPos[i] = Vector3.Lerp(m_prevPos[i], pos, Time.deltaTime * 2.15f * offsetMultiplier);

                pointList.Add(m_prevPos[i]);
            }
        }

        pointList[pointList.Count - 1] = vec2;
        
        return pointList;
    }

    private void ResetPoints()
    {
    }

    // Rope autoreturns
    public IEnumerator ReturnRope()
    {
        // A second call waits until the running retraction ends.
        while (m_returning)
            yield return null;

        m_returning = true;
        bool ignore = false;

        if (m_handleRigidbody)
        {
            m_handleRigidbody.isKinematic = true;
        }

        // The walk starts at the handle end and goes back toward the start point.
        int index = ConnectedPoints.Length - 1;
        int physicsIndex = m_physics.Length;
        List<Vector3> tempPoints = new List<Vector3>(ConnectedPoints);
        // The tail holds m_physics.Length copies of the handle end. These points are smoothed and
        // drawn after the rope each frame.
        List<Vector3> points = new List<Vector3> { tempPoints[tempPoints.Count - 1] };
        for (int i = 0; i < physicsIndex - 1; i++)
        {
            points.Add(tempPoints[tempPoints.Count - 1]);
        }

        // The total retraction time is length/5, capped at 2 seconds for lengths over 10. For
        // example, a length of 7.5 gives 1.5 s.
        float totalLength = CalculateRopeLength(ConnectedPoints), time = (totalLength > 10) ? 2 : (totalLength / 5);

        while (index > 0)
        {
            float deltaTime = 0;

            float segmentDist = Vector3.Distance(ConnectedPoints[index], ConnectedPoints[index - 1]);
            // Segments shorter than 0.075 are skipped, each popping its pin. Running out of
            // segments sets ignore and skips the settle phase below.
            while (segmentDist < 0.075f)
            {
                index--;
                
                if (index < 1)
                    break;

                segmentDist = Vector3.Distance(ConnectedPoints[index], ConnectedPoints[index - 1]);
                tempPoints.RemoveAt(tempPoints.Count - 1);

                if (FullPinList.Count > 0)
                {
                    Pin pin = FullPinList[FullPinList.Count - 1].GetComponent<Pin>();
                    FullPinList.RemoveAt(FullPinList.Count-1);
                    PopPoint();

                    if (!PinList.Contains(pin))
                        pin?.DeactivatePin(this);
                }
            }

            if (index < 1)
            {
                ignore = true;
                break;
            }

            // Progress per frame is (dt/time)·totalLength/segmentDist, so each segment takes
            // time·segmentDist/totalLength seconds. With total 7.5, time 1.5 and a 2.5 segment,
            // that is 0.5 s, and the segments add up to time.
            float segmentSpeed = totalLength / segmentDist;
            while (deltaTime < 1)
            {
                tempPoints[index] = Vector3.Lerp(ConnectedPoints[index], ConnectedPoints[index - 1], deltaTime);

                m_handle.transform.position = tempPoints[index];
                points[0] = ConnectedPoints[index - 1];

                for (int i = 0; i < physicsIndex - 1; i++)
                {
                    // Each tail point chases its guide transform at rate 30·dt.
                    points[i + 1] = Vector3.Lerp(points[i + 1], m_physics[i].position, 30 * Time.deltaTime);
                }

                m_handle.transform.GetChild(0).transform.position = m_physics[points.Count - 1].position;

                // The drawn line is the remaining rope minus its moving end, followed by the
                // smoothed tail.
                List<Vector3> tempPointList = new List<Vector3>(tempPoints);
                tempPointList.RemoveAt(tempPointList.Count - 1);
                tempPointList.AddRange(SmoothLine(points, 0.01f));
                Vector3[] ary = tempPointList.ToArray();

                // Set the Line position and shadow
                LineRenderer.material.mainTextureOffset = new Vector2(-CalculateRopeLength(ary), 0f);
                LineRenderer.positionCount = ary.Length;
                LineRenderer.SetPositions(ary);
                m_shadowsRenderer.positionCount = ary.Length;
                m_shadowsRenderer.SetPositions(ary);

                deltaTime += (Time.deltaTime / time) * segmentSpeed;
                yield return null;
            }

            // After a segment is done, the bend it started from is removed along with its pin.
            if (FullPinList.Count > 0)
            {
                Pin pin = FullPinList[FullPinList.Count - 1].GetComponent<Pin>();
                FullPinList.RemoveAt(FullPinList.Count - 1);
                PopPoint();

                if (!PinList.Contains(pin))
                    pin?.DeactivatePin(this);
            }

            ResetPoints();

            index--;
            tempPoints.RemoveAt(tempPoints.Count - 1);
            yield return null;
        }

        m_handle.transform.position = m_startPoint.position;

        bool done = ignore;
        time = 0;
        
        // Settle phase. For the first 0.1 s the tail keeps chasing the guides; after that every
        // tail point moves toward the handle at 8 units/s until the tail end is within 0.1.
        while (!done)
        {
            if (time < .1f)
            {
                for (int i = 0; i < physicsIndex - 1; i++)
                {
                    points[i + 1] = Vector3.Lerp(points[i + 1], m_physics[i].position, 30 * Time.deltaTime);
                }

                time += Time.deltaTime;
            }
            else
            {
                for (int i = 0; i < physicsIndex; i++)
                {
                    points[i] = Vector3.MoveTowards(points[i], m_handle.transform.position, 8 * Time.deltaTime);
                }
            }

            m_handle.transform.GetChild(0).transform.position = points[points.Count - 1];

            List<Vector3> tempPointList = new List<Vector3>(tempPoints);

            tempPointList.RemoveAt(tempPointList.Count - 1);
            tempPointList.AddRange(SmoothLine(points, 0.01f));

            Vector3[] ary = tempPointList.ToArray();

            LineRenderer.positionCount = ary.Length;
            LineRenderer.SetPositions(ary);
            m_shadowsRenderer.positionCount = ary.Length;
            m_shadowsRenderer.SetPositions(ary);

            if (Vector3.Distance(points[points.Count - 1], m_handle.transform.position) < .1f)
                done = true;

            yield return null;
        }

        // Deactivates any pins still marked on, then collapses the rope to two points at this
        // object's position.
        foreach (Pin pin in PinList)
        {
            if (pin != null && pin.IsOn)
            {
                pin.DeactivatePin(this);
            }
        }

        FullPinList.Clear();

        ConnectedPoints = new Vector3[2];
        for (int i = 0; i < ConnectedPoints.Length; i++) ConnectedPoints[i] = transform.position;

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        m_shadowsRenderer.SetPositions(ConnectedPoints);

        // Reset indicator
        m_lengthIndicator.fillAmount = 1f;
        LineRenderer.enabled = false;

        m_cursorPosition = m_handle.transform.position;
        enterPoint = m_handle.transform.position;

        m_handle.transform.GetChild(0).transform.localPosition = Vector3.zero;

        if (m_handleRigidbody)
        {
            m_handleRigidbody.isKinematic = false;
        }

        GetComponentInChildren<Pin>()?.DeactivatePin(this);

        // Clearing these flags lets input and further retractions run again.
        m_return = null;
        m_returning = false;

        OnReturned?.Invoke();

        // The limit markers are cleared here only when a partner rope is set.
        if (m_pullRope)
        {
            m_limitReached.SetActive(false);
            m_pullRope.m_limitReached.SetActive(false);
        }
    }
    
    /// <summary>
    /// Fits one curve per axis with keys at integer times and flat-weighted smoothed tangents. It
    /// keeps every input point and inserts floor(gap/segmentSize)−1 curve samples in each gap. A
    /// 0.035 gap with size 0.01 gives 3 segments, with samples at i+1/3 and i+2/3.
    /// </summary>
    private Vector3[] SmoothLine(List<Vector3> inputPoints, float segmentSize)
    {
        AnimationCurve curveX = new AnimationCurve();
        AnimationCurve curveY = new AnimationCurve();
        AnimationCurve curveZ = new AnimationCurve();

        Keyframe[] keyframesX = new Keyframe[inputPoints.Count];
        Keyframe[] keyframesY = new Keyframe[inputPoints.Count];
        Keyframe[] keyframesZ = new Keyframe[inputPoints.Count];

        for (int i = 0; i < inputPoints.Count; i++)
        {
            keyframesX[i] = new Keyframe(i, inputPoints[i].x);
            keyframesY[i] = new Keyframe(i, inputPoints[i].y);
            keyframesZ[i] = new Keyframe(i, inputPoints[i].z);
        }

        curveX.keys = keyframesX;
        curveY.keys = keyframesY;
        curveZ.keys = keyframesZ;

        // Smooth all keys
        for (int i = 0; i < inputPoints.Count; i++)
        {
            curveX.SmoothTangents(i, 0);
            curveY.SmoothTangents(i, 0);
            curveZ.SmoothTangents(i, 0);
        }

        // Calculate new positions
        List<Vector3> newPoints = new List<Vector3>();
        for (int i = 0; i < inputPoints.Count; i++)
        {
            newPoints.Add(inputPoints[i]);
            // Add additional segments if we are not at the end
            if (i + 1 < inputPoints.Count)
            {
                int numSegments = (int)(Vector3.Distance(inputPoints[i], inputPoints[i + 1]) / segmentSize);
                for (int j = 1; j < numSegments; j++)
                {
                    float timeStep = (float)j / numSegments + i;

                    // Evaluate newly added point
                    Vector3 newPoint = new Vector3(curveX.Evaluate(timeStep), curveY.Evaluate(timeStep), curveZ.Evaluate(timeStep));

                    // Add to list
                    newPoints.Add(newPoint);
                }
            }
        }

        return newPoints.ToArray();
    }

    /// <summary>
    /// Calculate the current length of the rope
    /// </summary>
    /// <param name="points">Points along the rope</param>
    /// <returns>The length of the rope</returns>
    public float CalculateRopeLength(Vector3[] points)
    {
        // Sums 2D distances, so z is ignored. Arrays with fewer than two points give 0.
        float dist = 0;

        for (int i = 0; i < points.Length - 1; i++)
        {
            dist += Vector2.Distance(points[i], points[i + 1]);
        }

        return dist;
    }

    public float CalculateDistToCursor()
    {
        // This rope's length plus the partner's, if any; this sum is what m_ropeLength limits.
        float distanceToCursor = CalculateRopeLength(ConnectedPoints);
        if(m_pullRope) 
            distanceToCursor += m_pullRope.CalculateRopeLength(m_pullRope.ConnectedPoints);
        return distanceToCursor;
    }

    /// <summary>
    /// Recomputes the end point, then walks back from the second-to-last point (from the last when
    /// checkAll is set) down to index 2. It counts points within 0.16 of the dock pin and stops at
    /// the first point farther than 0.25. That many points are dropped, and the last slot becomes
    /// the cursor target.
    /// </summary>
    void RemoveForDocking(bool checkAll=false)
    {
        ConnectedPoints[ConnectedPoints.Length-1] = CalculateOffset(m_handle.transform.position) - Vector3.forward * .1f;
            
        if (FullPinList.Count > 0)
        {
            int between = 0;
            for (int i = ConnectedPoints.Length - (checkAll ? 1 : 2); i > 1; i--)
            {
                float dist = Vector2.Distance(ConnectedPoints[i], m_lastPin.transform.position);
                if (dist < .16f)
                {
                    between++;
                }
                else if (dist > .25f)
                {
                    break;
                }
            }
            // Reset points
            Vector3[] _cp = new Vector3[ConnectedPoints.Length - between];
            // For example, five points with two counted keep C0, C1 and the cursor.
            for (int i = 0; i < _cp.Length - 1; i++)
            {
                _cp[i] = ConnectedPoints[i];
            }

            _cp[_cp.Length - 1] = m_cursorPosition;
            ConnectedPoints = _cp;
        }

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        m_shadowsRenderer.SetPositions(ConnectedPoints);
    }

    void Dock(Transform pin)
    {
        ResetPoints();

        float distanceToCursor = CalculateRopeLength(ConnectedPoints);
        // A dock at the start point's position is refused while the rope is shorter than 0.5.
        if (pin.position != m_startPoint.transform.position || distanceToCursor >= .5f)
        {
            pin.GetComponentInParent<Pin>()?.OnTriggerExit2D(null);
            // The docked pin is recorded as the dock's parent transform.
            m_lastPin = pin.parent;
            IsDocked = true;

            m_wasDocked = true;
            if (m_pullRope)
                m_pullRope.m_checking = true;

            // The target becomes the dock's xy with z 0; FixedUpdate then draws the handle there.
            m_cursorPosition = new Vector3(pin.position.x, pin.position.y, 0);
            Vibrations.HeavyVibration();
        }
    }

    IEnumerator UnDockCoroutine()
    {
        // StartCoroutine runs these lines at once, before the first yield, so the flags are
        // already cleared when UnDock continues.
        m_wasDocked = false;
        IsDocked = false;
        yield return null;
    }

    void UnDock()
    {
        if(!m_handleRigidbody)
        {
            m_handleRigidbody = m_handle.AddComponent<Rigidbody2D>();
        }

        m_handleRigidbody.gravityScale = 0;
        
        // The handle jumps to enterPoint, which lies near the pin it was docked on.
        m_handle.transform.position = enterPoint;

        if(m_lastPin)
        {
            // Removes the trailing m_lastPin entries appended by FinishMouseUp, stopping at the
            // first different entry.
            for(int i = FullPinList.Count - 1; i >= 0; i--)
            {
                if(FullPinList[i] == m_lastPin)
                {
                    FullPinList.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
            Pin pin = m_lastPin.GetComponent<Pin>();
            if (!PinList.Contains(pin) && pin != null && pin.IsOn)
            {
                pin.DeactivatePin(this);
            }

            Pin lastPin = m_lastPin.GetComponent<Pin>();
            if (lastPin)
            {
                lastPin.ChangeColliders(false);
                lastPin.ChangeColliders(true);
            }
        }

        if (m_unDock != null)
            StopCoroutine(m_unDock);

        m_unDock = StartCoroutine(UnDockCoroutine());

        m_pulling = true;
        // The pull count is updated with 1 on every undock, compared with 0 in Awake.
        m_levelManager.UpdatePullCount(1);
        // Turns FixedUpdate's tracking on for this rope and its partner.
        m_checking = true;
        if (m_pullRope)
            m_pullRope.m_checking = true;
    }

    bool CheckIfActivePin()
    {
        foreach (Pin pin in PinList)
        {
            if (pin.GetRopesSnapped())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds a bend before the end: [S, E] plus P gives [S, P, E′], with the end recomputed from the
    /// handle.
    /// </summary>
    void AddPoint(Vector3 pos)
    {
        int _cpl = ConnectedPoints.Length;
        _cpl++;

        Vector3[] _cp = ConnectedPoints;

        // Reset points
        ConnectedPoints = new Vector3[_cpl];
        for (int i = 0; i < _cp.Length - 1; i++)
        {
            ConnectedPoints[i] = _cp[i];
        }

        ResetPoints();

        ConnectedPoints[ConnectedPoints.Length - 2] = pos;
        ConnectedPoints[ConnectedPoints.Length - 1] = CalculateOffset(m_handle.transform.position) - Vector3.forward * .1f;

        LineRenderer.positionCount = m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.SetPositions(ConnectedPoints);
    }

    /// <summary>
    /// Removes the last bend: [S, P, E] gives [S, E′]. When two or fewer points remain, the end is
    /// the handle position without the offset.
    /// </summary>
    void PopPoint()
    {
        int _cpl = ConnectedPoints.Length;
        _cpl--;

        Vector3[] _cp = ConnectedPoints;

        // Reset points
        ConnectedPoints = new Vector3[_cpl];
        for (int i = 0; i < _cp.Length - 1; i++)
        {
            ConnectedPoints[i] = _cp[i];
        }

        ResetPoints();

        if (ConnectedPoints.Length > 2)
            ConnectedPoints[ConnectedPoints.Length - 1] = CalculateOffset(m_handle.transform.position) - Vector3.forward * .1f;
        else
            ConnectedPoints[ConnectedPoints.Length - 1] = m_handle.transform.position;

        LineRenderer.positionCount = m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.SetPositions(ConnectedPoints);
    }

    /// <summary>
    /// Moves pos 0.25·scale.x toward the previous point, so a handle with x-scale 2 is offset 0.5
    /// units. It needs at least two connected points.
    /// </summary>
    Vector3 CalculateOffset(Vector3 pos)
    {
        Vector3 offsetMultiplier = (ConnectedPoints[ConnectedPoints.Length - 2] - pos).normalized * .25f;
        Vector3 localScale = m_handle.transform.localScale;

        return pos + offsetMultiplier * localScale.x;
    }

    public Color GetRopeColor()
    {
        return m_ropeColor;
    }

    /// <summary>
    /// Start point, bends in wrapping order, then the handle end. It begins as two zero points.
    /// </summary>
    public Vector3[] ConnectedPoints{ get; private set; } = new Vector3[2];
}
