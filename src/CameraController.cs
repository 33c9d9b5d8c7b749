/*
 * Orbit-and-fly camera control for one Camera. Update reads mouse drag, keys and scroll each
 * frame, but only while the cursor is inside this camera's pixel rectangle, so in split view each
 * half reacts on its own. Drags add to yaw x and pitch y, and the rotation is rebuilt from them.
 * FocusOnBounds and focusFromTop place the camera around a Bounds and rewrite x and y, so the next
 * drag continues from the new view. Both focus methods also scale translationSpeed and the far
 * clip plane to the object's size, and FocusOnBounds uses the margin chosen by SetSplitMode.
 */
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Scales mouse-drag rotation; OnValueChnged overwrites it at runtime.
    /// </summary>
    private float speed = 120.0f;
    public TMP_Text cameraText;
    public float yMinLimit = -20f;
    public float yMaxLimit = 80f;

    public float baseTranslationSpeed = 20f;
    [HideInInspector] public float translationSpeed;
    [Tooltip("Multiplier to ensure single-view margin is comfortably visible.")]
    public float marginSingle = 1.5f;

    public float marginSplit = 2.5f;
    private float currentMargin;
    public float zoomSpeed = 5f;
    /// <summary>
    /// Accumulated yaw (x) and pitch (y) in degrees; every drag rebuilds the rotation from them, so
    /// code that sets transform.rotation must update them too.
    /// </summary>
    private float x = 0.0f;
    private float y = 0.0f;

    private Camera _cam;

    void Awake()
    {
        _cam = GetComponent<Camera>();
        currentMargin = marginSingle;
        // Set here, not in Start, so a FocusOnBounds that runs before Start keeps its scaled speed.
        translationSpeed = baseTranslationSpeed;
    }

    /// <summary>
    /// Lets the mode manager set the margin for single or split view.
    /// </summary>
    public void SetSplitMode(bool split)
    {
        currentMargin = split ? marginSplit : marginSingle;
    }

    void Start()
    {
        var angles = transform.eulerAngles;
        x = angles.y;
        y = angles.x;
    }

    void Update()
    {
        // Ignores all input while the mouse is outside this camera's viewport; with two
        // side-by-side cameras this keeps a drag on one half from moving the other.
        if (!_cam.pixelRect.Contains(Input.mousePosition))
            return;

        if (Input.GetMouseButton(0) && !(EventSystem.current.IsPointerOverGameObject()))
        {
            float mouseX = Input.GetAxis("Mouse X");
            float mouseY = Input.GetAxis("Mouse Y");
            // The factor 2 doubles drag sensitivity. Pitch is subtracted so that moving the mouse
            // up tilts the view up, and it is then clamped to yMinLimit..yMaxLimit (-20..80 by
            // default).
            x += mouseX * speed * Time.deltaTime * 2.0f;
            y -= mouseY * speed * Time.deltaTime * 2.0f;
            y = ClampAngle(y, yMinLimit, yMaxLimit);
            transform.rotation = Quaternion.Euler(y, x, 0);
        }

        // Q and E move along the world vertical axis, whatever the camera's tilt, and do nothing
        // while the file browser is open.
        if (Input.GetKey(KeyCode.Q) && !FileBrowser.IsOpen)
            transform.position += Vector3.down * translationSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.E) && !FileBrowser.IsOpen)
            transform.position += Vector3.up * translationSpeed * Time.deltaTime;

        if (!EventSystem.current.IsPointerOverGameObject() && !FileBrowser.IsOpen)
        {
            float h = 0f, v = 0f;
            if (Input.GetKey(KeyCode.W)) v++;
            if (Input.GetKey(KeyCode.S)) v--;
            if (Input.GetKey(KeyCode.D)) h++;
            if (Input.GetKey(KeyCode.A)) h--;
            // WASD moves relative to the camera's facing, so W with the camera pitched down also
            // descends; pressing both keys of a pair cancels to zero.
            Vector3 move = (transform.right * h + transform.forward * v) * translationSpeed * Time.deltaTime;
            transform.position += move;

            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (Mathf.Abs(scroll) > 0.01f)
            {
                // Scroll zoom moves along the view direction by scroll times zoomSpeed and, unlike
                // key movement, is not scaled by frame time.
                transform.position += transform.forward * scroll * zoomSpeed;
            }
        }
    }

    /// <summary>
    /// Sets the drag rotation speed and shows the raw value in cameraText.
    /// </summary>
    public void OnValueChnged(float v)
    {
        speed = v;
        cameraText.text = $"{v}";
    }

    public void FocusOnBounds(Bounds b)
    {
        float maxSize = Mathf.Max(b.extents.x, b.extents.y, b.extents.z);

        float fov = _cam.fieldOfView;
        // Distance at which the largest half-extent fills half the vertical field of view, widened
        // by currentMargin. For example, maxSize 10 and fov 60 give 10 / tan(30°) ≈ 17.32, and
        // times 1.5 ≈ 25.98, inside the 10..1000 clamp.
        float distance = maxSize / Mathf.Tan(0.5f * fov * Mathf.Deg2Rad) * currentMargin;
        distance = Mathf.Clamp(distance, 10f, 1000f);

        if (!float.IsFinite(distance) || float.IsNaN(distance))
        {
            // fallback: just look from a reasonable distance
            distance = Mathf.Clamp(maxSize * currentMargin, 10f, 100f);
            Debug.LogWarning($"FocusOnBounds produced invalid distance; using fallback {distance}");
        }

        distance = Mathf.Clamp(distance, 10f, 1000f);

        var rot = Quaternion.Euler(30f, 0f, 0f);
        Vector3 center = b.center;

        // Pitches 30° down and backs off from the center along the view direction, so the center
        // ends up in the middle of the screen.
        transform.position = center - (rot * Vector3.forward) * distance;
        transform.rotation = rot;
        var angles = rot.eulerAngles;
        x = angles.y;
        y = angles.x;

        // Movement speed scales with object size: a half-extent of 10 keeps baseTranslationSpeed
        // (20), and 50 gives 100. The far plane is set to ten times the distance.
        translationSpeed = baseTranslationSpeed * (maxSize / 10f);
        _cam.farClipPlane = distance * 10f;
    }

    public void focusFromTop(Bounds b)
    {
        float maxSize = Mathf.Max(b.extents.x, b.extents.y, b.extents.z);

        float fullSize = maxSize * 2.0f;
        // Height above the center is the full largest extent plus 5; for example, half-extent 10
        // gives 25.
        float distance = fullSize + 5f;

        Quaternion topDown = Quaternion.Euler(90f, 0f, 0f);

        transform.position = b.center + (Vector3.up * distance);
        transform.rotation = topDown;

        // Keeps the stored yaw and pitch in step with the straight-down view, so a later drag
        // starts from it.
        x = 0f;
        y = 90f;

        translationSpeed = baseTranslationSpeed * (maxSize / 10f);
        _cam.farClipPlane = distance * 10f;
    }

    public static float ClampAngle(float angle, float min, float max)
    {
        // Folds the angle by one turn only when it is beyond ±360, then clamps it to the limits.
        if (angle < -360F) angle += 360F;
        if (angle > 360F) angle -= 360F;
        return Mathf.Clamp(angle, min, max);
    }
}
