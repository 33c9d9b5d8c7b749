/*
 * Switches the scene between one full-screen camera and two half-screen cameras, keeping the
 * toggle, cameras, graphs, view buttons and dropdown in step. Every route into a mode change ends
 * in ApplyMode: the toggle's listener, the B key through ForceSplitMode, and SetSplitMode itself.
 * ApplyMode tells each CameraController its margin before refocusing it on a plotter mesh. The G
 * and U keys toggle the graphs and view buttons, touching the right-hand ones only in split view.
 */
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;

public class CameraModeManager : MonoBehaviour
{
    public enum Mode { Single, Split }

    [Header("Cameras & Controllers")]
    public Camera mainCamera;
    public Camera leftCamera;
    public Camera rightCamera;
    public CameraController mainCameraController;
    public CameraController leftCameraController;
    public CameraController rightCameraController;
    public FitnessGraphWithGrid leftGraph;
    public FitnessGraphWithGrid rightGraph;
    public Button leftCamFrontButton;
    public Button leftCamUpButton;
    public Button rightCamFrontButton;
    public Button rightCamUpButton;

    [Header("Plotters (pro Focus)")]
    public FunctionPlotter functionPlotterLeft;
    public FunctionPlotter functionPlotterRight;

    public MenuDropdownController menuDropdownController;

    public Mode currentMode = Mode.Single;

    public Toggle splitToggle;
    public GameObject deactivatedPanel;

    void Start()
    {
        // With this listener the toggle becomes the path for mode changes: ForceSplitMode flips
        // isOn and relies on this callback to call SetSplitMode.
        if (splitToggle != null)
            splitToggle.onValueChanged.AddListener(SetSplitMode);

        // Applies the inspector's initial currentMode so cameras and UI match it from the first
        // frame.
        ApplyMode();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.B) && !FileBrowser.IsOpen)
        {
            ForceSplitMode();
        }

        if (Input.GetKeyDown(KeyCode.G) && !FileBrowser.IsOpen)
        {
            leftGraph.ToggleView();
            // The right graph is only shown in split view, so it is toggled only then.
            if (currentMode == Mode.Split) rightGraph.ToggleView();
        }

        if (Input.GetKeyDown(KeyCode.U) && !FileBrowser.IsOpen)
        {
            ToggleButtons();
        }
    }

    public void SetSplitMode(bool isSplit)
    {
        currentMode = isSplit ? Mode.Split : Mode.Single;
        ApplyMode();
    }

    public void ForceSplitMode()
    {
        if (splitToggle != null)
        {
            // Flipping isOn fires onValueChanged, which reaches SetSplitMode; without a toggle the
            // mode is flipped directly.
            splitToggle.isOn = !splitToggle.isOn;
        }
        else
        {
            SetSplitMode(currentMode == Mode.Single);
        }
    }

    public void ToggleButtons()
    {
        leftCamFrontButton.gameObject.SetActive(!leftCamFrontButton.gameObject.activeSelf);
        leftCamUpButton.gameObject.SetActive(!leftCamUpButton.gameObject.activeSelf);
        if (currentMode == Mode.Split)
        {
            rightCamFrontButton.gameObject.SetActive(!rightCamFrontButton.gameObject.activeSelf);
            rightCamUpButton.gameObject.SetActive(!rightCamUpButton.gameObject.activeSelf);
        }
    }

    private void ApplyMode()
    {
        // Setting the toggle below fires its listener, which re-enters ApplyMode once with the
        // same mode; the inequality check then stops further recursion.
        bool isSplit = (currentMode == Mode.Split);

        // set the toggle in the UI
        if (splitToggle != null && splitToggle.isOn != isSplit)
            splitToggle.isOn = isSplit;

        // Camera activations
        mainCamera.gameObject.SetActive(!isSplit);
        leftCamera.gameObject.SetActive(isSplit);
        rightCamera.gameObject.SetActive(isSplit);


        menuDropdownController.SetDropdown(isSplit);
        deactivatedPanel.gameObject.SetActive(!isSplit);

        // In single view only the main camera's viewport is reset to full screen; in split view
        // the left and right cameras take the halves x 0–0.5 and 0.5–1.
        if (!isSplit)
        {
            rightGraph.graphImage.SetActive(false);
            rightCamFrontButton.gameObject.SetActive(false);
            rightCamUpButton.gameObject.SetActive(false);
            mainCamera.rect = new Rect(0f, 0f, 1f, 1f);
        }
        else
        {
            rightGraph.graphImage.SetActive(true);
            rightCamFrontButton.gameObject.SetActive(true);
            rightCamUpButton.gameObject.SetActive(true);
            leftCamera.rect = new Rect(0f, 0f, 0.5f, 1f);
            rightCamera.rect = new Rect(0.5f, 0f, 0.5f, 1f);
        }

        // Margins are set before the FocusOnBounds calls below because FocusOnBounds reads
        // currentMargin (1.5 single, 2.5 split by default).
        if (mainCameraController != null)
            mainCameraController.SetSplitMode(isSplit);
        if (leftCameraController != null)
            leftCameraController.SetSplitMode(isSplit);
        if (rightCameraController != null)
            rightCameraController.SetSplitMode(isSplit);

        if (isSplit)
        {
            if (leftCameraController != null && functionPlotterLeft != null)
            {
                Bounds bLeft = CalculateWorldBounds(functionPlotterLeft);
                leftCameraController.FocusOnBounds(bLeft);
            }
            if (rightCameraController != null && functionPlotterRight != null)
            {
                Bounds bRight = CalculateWorldBounds(functionPlotterRight);
                rightCameraController.FocusOnBounds(bRight);
            }
        }
        else
        {
            // Single view frames the left plotter's mesh with the main camera.
            if (mainCameraController != null && functionPlotterLeft != null)
            {
                Bounds bMain = CalculateWorldBounds(functionPlotterLeft);
                mainCameraController.FocusOnBounds(bMain);
            }
        }
    }

    /// <summary>
    /// Converts the mesh's local bounds to world space. The center goes through the full transform,
    /// while the extents are only multiplied by lossyScale, so extents (5,2,5) with scale (2,1,2)
    /// become (10,2,10). The Bounds constructor takes a size, hence the doubling.
    /// </summary>
    private Bounds CalculateWorldBounds(FunctionPlotter fp)
    {
        Bounds localBounds = fp.meshFilter.mesh.bounds;
        Vector3 worldCenter = fp.meshFilter.transform.TransformPoint(localBounds.center);
        Vector3 scaledExtents = Vector3.Scale(localBounds.extents, fp.meshFilter.transform.lossyScale);
        return new Bounds(worldCenter, scaledExtents * 2f);
    }
}
