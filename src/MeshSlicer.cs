/*
 * Drives a slicing plane through stored world bounds along X, Y or Z, passing it to a shader
 * material and placing a visual quad. Bounds arrive through UpdateFromExternalBounds. The dropdown
 * picks the axis, and the slider picks the plane's distance within the bounds' extent on that
 * axis. While slicing is on, Update reapplies the slider value every frame. Turning slicing off
 * sets the material's distance from the bounds' max corner instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MeshSlicer : MonoBehaviour
{
    public enum SliceAxis { X, Y, Z }

    [Header("References")]
    public Material   sliceMaterial;    // 슬라이스 셰이더용 Material
    public Transform  slicePlaneVisual; // 노멀 방향에 따라 회전된 Quad

    [Header("UI Controls")]
    public Slider       sliceSlider;
    public TMP_Dropdown chooseAxisDropdown;

    private SliceAxis sliceAxis = SliceAxis.Y;
    private Bounds    worldBounds;
    private bool      slicingMode;

    void Awake()
    {
        // Dropdown 옵션 초기화
        chooseAxisDropdown.options.Clear();
        chooseAxisDropdown.options.Add(new TMP_Dropdown.OptionData("X"));
        chooseAxisDropdown.options.Add(new TMP_Dropdown.OptionData("Y"));
        chooseAxisDropdown.options.Add(new TMP_Dropdown.OptionData("Z"));
        // Options are added in SliceAxis order, so the enum cast gives the dropdown index here,
        // and OnAxisChanged casts the index back.
        chooseAxisDropdown.value = (int)sliceAxis;
        chooseAxisDropdown.RefreshShownValue();
    }

    void Start()
    {
        BindUIEvents();
        // The plane starts hidden because slicing stays off until OnSlicingToggleChanged turns it
        // on.
        ToggleSliceVisual(false);
    }

    void Update()
    {
        // Reapplying every frame keeps the shader and plane on the slider value even without a
        // change event.
        if (slicingMode) ApplySlicing(sliceSlider.value);
    }

    private void ApplySlicing(float distance)
    {
        Vector3 normal = GetAxisNormal();
        UpdateShader(normal, distance);
        PositionPlane(normal, distance);
    }

    private void BindUIEvents()
    {
        if (sliceSlider != null)
            sliceSlider.onValueChanged.AddListener(OnSliceSliderChanged);

        if (chooseAxisDropdown != null)
            chooseAxisDropdown.onValueChanged.AddListener(OnAxisChanged);
    }

    public void OnSlicingToggleChanged(bool isOn)
    {
        slicingMode = isOn;
        ToggleSliceVisual(isOn);
        if (isOn)
        {
            // The range is recomputed before applying, which also moves the slider to the midpoint
            // of the bounds.
            UpdateSliderRange();
            OrientSlicePlane();
            ApplySlicing(sliceSlider.value);
        }
        else ResetSliceMaterial();
    }

    private void OnAxisChanged(int index)
    {
        sliceAxis = (SliceAxis)index;
        // This moves the slider to the new axis's midpoint; Update applies it on the next frame
        // while slicing is on.
        UpdateSliderRange();
        OrientSlicePlane();
    }

    private void OnSliceSliderChanged(float value)
    {
        if (slicingMode) ApplySlicing(value);
    }

    /// <summary>외부에서 Bounds를 갱신할 때 호출합니다.</summary>
    public void UpdateFromExternalBounds(Bounds bounds)
    {
        worldBounds = bounds;
        // While slicing is off, the bounds are only stored, and the range is set once slicing
        // turns on.
        if (slicingMode)
        {
            UpdateSliderRange();
            OrientSlicePlane();
        }
    }

    private void UpdateSliderRange()
    {
        float minVal = 0f, maxVal = 0f;
        switch (sliceAxis)
        {
            case SliceAxis.X:
                minVal = worldBounds.min.x;
                maxVal = worldBounds.max.x;
                break;
            case SliceAxis.Y:
                minVal = worldBounds.min.y;
                maxVal = worldBounds.max.y;
                break;
            case SliceAxis.Z:
                minVal = worldBounds.min.z;
                maxVal = worldBounds.max.z;
                break;
        }
        sliceSlider.minValue = minVal;
        sliceSlider.maxValue = maxVal;
        // Bounds with min.y -1 and max.y 3 give a slider from -1 to 3 that starts at 1.
        sliceSlider.value    = (minVal + maxVal) * 0.5f;
    }

    private void OrientSlicePlane()
    {
        if (slicePlaneVisual == null) return;

        Vector3 normal;
        Vector3 size = worldBounds.size;
        Vector3 newScale = Vector3.one;

        switch (sliceAxis)
        {
            case SliceAxis.X:
                normal   = Vector3.right;
                // Scale is in the plane's local axes: unit thickness along local up, which turns
                // onto the normal; local x turns onto world y here, and local z onto world y for Z.
                newScale = new Vector3(size.y, 1f, size.z);
                break;
            case SliceAxis.Y:
                normal   = Vector3.up;
                newScale = new Vector3(size.x, 1f, size.z);
                break;
            default:
                normal   = Vector3.forward;
                newScale = new Vector3(size.x, 1f, size.y);
                break;
        }

        // Setting up rotates the quad so that its local up axis lies along the normal.
        slicePlaneVisual.up         = normal;
        slicePlaneVisual.localScale = newScale;
    }

    private Vector3 GetAxisNormal()
    {
        switch (sliceAxis)
        {
            case SliceAxis.X: return Vector3.right;
            case SliceAxis.Y: return Vector3.up;
            default:           return Vector3.forward;
        }
    }

    private void UpdateShader(Vector3 normal, float distance)
    {
        if (sliceMaterial == null) return;
        sliceMaterial.SetVector("_SlicePlaneNormal", new Vector4(normal.x, normal.y, normal.z, 0));
        sliceMaterial.SetFloat("_SlicePlaneDistance", distance);
    }

    private void PositionPlane(Vector3 normal, float distance)
    {
        if (slicePlaneVisual == null) return;

        Vector3 center = worldBounds.center;
        // The offset slides the center along the normal until its coordinate on that axis equals
        // distance. For example, normal up, center y 1 and distance 3 give an offset of 2, so the
        // plane sits at y 3 and keeps the center's x and z.
        float offset = distance - Vector3.Dot(normal, center);
        slicePlaneVisual.position = center + normal * offset;
    }

    private void ToggleSliceVisual(bool visible)
    {
        slicePlaneVisual?.gameObject.SetActive(visible);
    }

    private void ResetSliceMaterial()
    {
        // The distance becomes the length of the max corner plus 1, so a max corner of (3, 4, 0)
        // gives 6.
        if (sliceMaterial != null)
            sliceMaterial.SetFloat("_SlicePlaneDistance", worldBounds.max.magnitude + 1f);
    }
}
