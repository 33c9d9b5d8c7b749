/*
 * Builds a surface mesh of one benchmark function over a domain given by a single minimum and
 * maximum, and keeps two cameras and a mesh slicer framed on that mesh. The chosen function and
 * its domain bounds are shared state. SetFunctionParameters sets them, GenerateAndApplyMesh
 * samples them through MeshGenerator using the slider's alpha, and the accessors expose them to
 * other components. Choosing a function rebuilds the mesh, reframes the cameras and the slicer
 * from the new bounds, and resets the evolution visualizer.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

public class FunctionPlotter : MonoBehaviour
{
    [Header("UI Elements")]
    public TMP_Dropdown functionDropdown;
    public Button resetCameraMenuButton;
    public Slider alphaSlider;
    public TMP_Text sliderText;
    
    public int gridSize = 50;
    public float horizontalScale = 1f;
    public float verticalScale = 1f;
    [Header("Mesh Configuration")]
    public MeshFilter meshFilter;
    
    [Header("References")]
    public EvolutionVisualizer evolutionVisualizer;
    public CameraController mainCamera;
    public CameraController comparisonCamera;
    public MeshSlicer slicer;

    private Func<float, float, float> currentFunction;
    private float domainMin;
    private float domainMax;
    private MeshGenerator meshGenerator;

    /// <summary>Read-only access to the MeshGenerator utility.</summary>
    public MeshGenerator MeshGeneratorInstance => meshGenerator;

    private void Awake()
    {
        // The options and the Ackley parameters are set in Awake, so a function already exists
        // when Start builds the first mesh.
        functionDropdown.options.Clear();
        functionDropdown.options.Add(new TMP_Dropdown.OptionData("Ackley"));
        functionDropdown.options.Add(new TMP_Dropdown.OptionData("Rastrigin"));
        functionDropdown.options.Add(new TMP_Dropdown.OptionData("Schwefel"));
        // This runs before Start adds the listener, so setting the value does not call
        // OnFunctionSelected.
        functionDropdown.value = 0;
        functionDropdown.RefreshShownValue();

        meshGenerator = new MeshGenerator();
        SetFunctionParameters("Ackley");
    }

    private void Start()
    {
        ConfigureDropdown();
        ConfigureButtons();
        GenerateAndApplyMesh();
        // Framing comes after the mesh is built because it reads the mesh's bounds.
        AdjustCameraAndSlicer();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            AdjustCameraAndSlicer();
        }
    }

    private void ConfigureDropdown()
    {
        functionDropdown.onValueChanged.AddListener(OnFunctionSelected);
    }

    private void ConfigureButtons()
    {
        resetCameraMenuButton.onClick.AddListener(AdjustCameraAndSlicer);
    }

    public void OnAlphaChanged(float newAlpha)
    {
        GenerateAndApplyMesh();
        // GenerateAndApplyMesh reads alphaSlider.value itself, so newAlpha is used only for the
        // label, shown with two decimals.
        sliderText.text = $"{newAlpha:F2}";
    }
    
    public void OnFunctionSelected(int index)
    {
        // The option's text picks the case below, so any text not matched falls through to the
        // Ackley default.
        string selected = functionDropdown.options[index].text;
        SetFunctionParameters(selected);
        GenerateAndApplyMesh();
        AdjustCameraAndSlicer();

        if (evolutionVisualizer != null)
        {
            evolutionVisualizer.ResetEvolution();
        }
    }

    private void SetFunctionParameters(string name)
    {
        switch (name)
        {
            case "Rastrigin":
                currentFunction = OptimizationFunctions.Rastrigin;
                domainMin = -5.12f;
                domainMax = 5.12f;
                break;
            case "Schwefel":
                currentFunction = OptimizationFunctions.Schwefel;
                domainMin = -500f;
                domainMax = 500f;
                break;
            // Ackley, and any name not matched above, uses a domain of -32.768 to 32.768.
            default:
                currentFunction = OptimizationFunctions.Ackley;
                domainMin = -32.768f;
                domainMax = 32.768f;
                break;
        }
    }

    private void GenerateAndApplyMesh()
    {
        Mesh mesh = meshGenerator.GenerateMesh(currentFunction, gridSize, domainMin, domainMax, horizontalScale, verticalScale, alphaSlider.value);
        // The mesh it replaces was made here too, so it is released rather than left behind.
        Destroy(meshFilter.mesh);
        meshFilter.mesh = mesh;
    }
    
    public void AdjustCameraAndSlicer()
    {
        // If either camera is missing, nothing is reframed, and that includes the slicer.
        if (mainCamera == null || comparisonCamera == null) return;
        
        Bounds worldBounds = ComputeWorldBounds(meshFilter);

        mainCamera.FocusOnBounds(worldBounds);
        comparisonCamera.FocusOnBounds(worldBounds);
        
        if (slicer != null)
            slicer.UpdateFromExternalBounds(worldBounds);
    }

    private Bounds ComputeWorldBounds(MeshFilter mf)
    {
        Bounds local = mf.mesh.bounds;
        Vector3 center = mf.transform.TransformPoint(local.center);
        // The centre goes through the full transform, while the size is the local extents scaled
        // by lossyScale and doubled from half-size; for example, extents (5, 1, 5) at scale 2 give
        // size (20, 4, 20).
        Vector3 size = Vector3.Scale(local.extents, mf.transform.lossyScale);
        return new Bounds(center, size * 2f);
    }

    public void TeleportCameraTopDown()
    {
        Bounds worldBounds = ComputeWorldBounds(meshFilter);
        
        mainCamera.focusFromTop(worldBounds);
        comparisonCamera.focusFromTop(worldBounds);
    }

    // -- Accessor methods --
    public Func<float, float, float> GetCurrentFunction() => currentFunction;
    public float GetDomainMin() => domainMin;
    public float GetDomainMax() => domainMax;
}
