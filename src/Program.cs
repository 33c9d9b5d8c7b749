/*
 * Builds the whole scene in code and then hands control to a player loop driven by commands.
 * BuildScene makes the shared template objects first, then the services for the whole canvas
 * (logging, tooltips, help, menus), then two mirrored halves through BuildSide. Each half gets its
 * own camera, function surface, evolution visualizer, fitness graph and settings controls. A
 * camera-mode manager is built last and given references into both halves. Everything is created
 * between Player.BeginLoad and Player.EndLoad, and two Player.Frame calls follow before Main
 * starts reading commands.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: builds in code the scene that the editor would hold (objects, fields, the UI events wired in
/// the Inspector), then runs the stand-in's player loop on typed commands until `quit`.
/// </summary>
public static class Program
{
    public static void Main()
    {
        BuildScene();
        // Commands are read from standard input and results written to standard output, so the
        // scene above must be complete before this call.
        Player.Run(Console.In, Console.Out);
    }

    /// <summary>
    /// Template objects made once by MakePrefabs and handed to components as their prefab fields;
    /// the list button and the axis label are kept as their component rather than as a bare
    /// GameObject.
    /// </summary>
    class Prefabs { public GameObject individual, parameterRow, tooltip; public Button listButton; public TMP_Text axisLabel; }

    /// <summary>
    /// Builds the scene inactive, sets every reference, then activates it; each side lives under its own root.
    /// </summary>
    public static void BuildScene()
    {
        // Paired with Player.EndLoad at the end of this method; every object created and every
        // field assigned in between happens before the scene is activated.
        Player.BeginLoad();
        // Made first because the tooltip manager and both BuildSide calls take these templates as
        // fields.
        var prefabs = MakePrefabs();

        Make("EventSystem", null).AddComponent<EventSystem>();
        var canvas = Make("Canvas", null).AddComponent<Canvas>();
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);

        var logger = Make("Logger", null).AddComponent<Logger>();
        var logPanel = Make("LogPanel", canvas.transform);
        // Each pass makes a ScrollRect, its Content child and a Text inside that, then sets the
        // three logger fields whose names end in the side, e.g. for Left: logTextLeft,
        // logScrollRectLeft and logContentLeft.
        foreach (var side in new[] { "Left", "Right" })
        {
            var scroll = Make(side + "Log", logPanel.transform).AddComponent<ScrollRect>();
            var content = Make("Content", scroll.transform);
            Player.Set(logger, $"logText{side}", Text("Text", content.transform, ""));
            Player.Set(logger, $"logScrollRect{side}", scroll);
            Player.Set(logger, $"logContent{side}", content.GetComponent<RectTransform>());
        }
        Player.Set(logger, "panel", logPanel);

        var tooltips = Make("TooltipManager", null).AddComponent<TooltipManager>();
        // The TooltipTriggerUI components added by MakeButton and MakeToggle carry only their
        // text; the tooltip template and the canvas are set once here for the whole scene.
        tooltips.tooltipPrefab = prefabs.tooltip;
        tooltips.parentCanvas = canvas;

        var help = Make("HelpManager", null).AddComponent<HelpManager>();
        help.openButton = MakeButton("Help", canvas.transform, "Help (H)");
        help.panel = Make("HelpPanel", canvas.transform);
        // This text only describes the shortcuts; nothing here binds the keys, so it has to be
        // kept in step with whatever handles them.
        Text("Text", help.panel.transform, "Next/Prev: arrows, Space: autoplay, Backspace: reset, R: frame surface, B: split view, " +
             "G: graph, U: camera buttons, L: logs, C: clear, F: history, H: help");
        help.closeButton = MakeButton("Close", help.panel.transform, "Close help");
        Make("WindowSizeController", null).AddComponent<WindowSizeController>();

        // Menu bar: File's child 0 serves single view, child 1 split view; View holds the camera items.
        var menu = Make("Menu", canvas.transform);
        var file = Make("File", menu.transform).AddComponent<MenuDropdownController>();
        var single = Make("SingleView", file.transform);
        var split = Make("SplitView", file.transform);
        // Split-view items start hidden, matching the split toggle, which is created off further
        // down.
        split.SetActive(false);
        var view = Make("View", menu.transform).AddComponent<MenuDropdownController>();
        var viewItems = Make("Items", view.transform);
        var resetCamera = MakeButton("ResetCamera", viewItems.transform, "Frame the surface (R)");
        var topView = MakeButton("TopView", viewItems.transform, "Look from the top");

        // The main camera has no parent, unlike each side's camera, which lives under that side's
        // root.
        var mainCamera = MakeCamera("MainCamera", null);
        // The two halves get surfaces at x = -15 and x = 15, 30 units apart, each with its own
        // logger side; both share the View menu's reset-camera button.
        var left = BuildSide("Left", Logger.LoggerType.Left, -15f, prefabs, resetCamera);
        var right = BuildSide("Right", Logger.LoggerType.Right, 15f, prefabs, resetCamera);
        // The left plotter gets the shared main camera plus its own side camera as
        // comparisonCamera; the right plotter gets its side camera for both fields.
        left.plotter.mainCamera = mainCamera;
        left.plotter.comparisonCamera = left.camera;
        right.plotter.mainCamera = right.plotter.comparisonCamera = right.camera;

        // Single-view Import, Export and Reset act on the left half only; OpenFileBrowser takes
        // true for import and false for export.
        MenuItem("Import", single.transform, () => left.visualizer.OpenFileBrowser(true));
        MenuItem("Export", single.transform, () => left.visualizer.OpenFileBrowser(false));
        // This Reset button is handed to the visualizer as a field and gets no listener here,
        // unlike LeftReset below, which is wired straight to ResetEvolution.
        left.visualizer.resetButtonFromMenu = MakeButton("Reset", single.transform, "Start a new run");
        // foreach gives each iteration a fresh s, so each lambda opens the file browser of its own
        // half rather than that of the last half in the array.
        foreach (var (s, side) in new[] { (left, "Left"), (right, "Right") })
        {
            MenuItem(side + "Import", split.transform, () => s.visualizer.OpenFileBrowser(true));
            MenuItem(side + "Export", split.transform, () => s.visualizer.OpenFileBrowser(false));
        }
        MenuItem("LeftReset", split.transform, left.visualizer.ResetEvolution);
        right.visualizer.resetButtonFromMenu = MakeButton("RightReset", split.transform, "Start a new run on the right");
        // A single Top View item turns both halves' cameras, through one listener per plotter.
        topView.onClick.AddListener(left.plotter.TeleportCameraTopDown);
        topView.onClick.AddListener(right.plotter.TeleportCameraTopDown);

        // The mode manager receives every camera both as Camera and as CameraController, both
        // graphs, both sides' Front and Top buttons, both plotters and the File dropdown.
        var modes = Make("CameraModeManager", null).AddComponent<CameraModeManager>();
        modes.mainCamera = mainCamera.GetComponent<Camera>();
        modes.leftCamera = left.camera.GetComponent<Camera>();
        modes.rightCamera = right.camera.GetComponent<Camera>();
        modes.mainCameraController = mainCamera;
        modes.leftCameraController = left.camera;
        modes.rightCameraController = right.camera;
        modes.leftGraph = left.graph;
        modes.rightGraph = right.graph;
        modes.leftCamFrontButton = left.front;
        modes.leftCamUpButton = left.top;
        modes.rightCamFrontButton = right.front;
        modes.rightCamUpButton = right.top;
        modes.functionPlotterLeft = left.plotter;
        modes.functionPlotterRight = right.plotter;
        modes.menuDropdownController = file;
        // The split toggle starts off and gets no listener here; it is only handed to the manager,
        // as is the Cover panel.
        modes.splitToggle = MakeToggle("SplitToggle", canvas.transform, false, null, "Split view (B)");
        modes.deactivatedPanel = Make("Cover", canvas.transform);

        Player.EndLoad();
        // The first two frames: every Start runs, then the visualizers show generation 0.
        Player.Frame();
        Player.Frame();
    }

    class Side { public EvolutionVisualizer visualizer; public FunctionPlotter plotter; public CameraController camera; public FitnessGraphWithGrid graph; public Button front, top; }

    /// <summary>
    /// Builds one half under a root named after the side and returns only the parts the wiring for
    /// the whole scene needs; everything else is reachable only through the components' fields.
    /// </summary>
    static Side BuildSide(string name, Logger.LoggerType loggerType, float surfaceX, Prefabs prefabs, Button resetCamera)
    {
        var root = Make(name, null).transform;
        var s = new Side { camera = MakeCamera("Camera", root) };

        // The same material instance goes to the surface renderer as sharedMaterial and to the
        // slicer, so both refer to one object until something reads Renderer.material, which gives
        // the renderer its own copy.
        var sliceMaterial = new Material(Shader.Find("Custom/SliceShader"));
        // Non-UI objects (ui false) get no RectTransform; the surface is offset only along x, by
        // surfaceX.
        var surface = Make("Surface", root, false);
        surface.transform.localPosition = new Vector3(surfaceX, 0f, 0f);
        var meshFilter = surface.AddComponent<MeshFilter>();
        surface.AddComponent<Renderer>().sharedMaterial = sliceMaterial;

        var slicer = Make("Slicer", root).AddComponent<MeshSlicer>();
        slicer.sliceMaterial = sliceMaterial;
        var plane = Make("SlicePlane", root, false);
        plane.AddComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
        slicer.slicePlaneVisual = plane.transform;
        // The slice position runs from 0 to 1 and starts halfway; the Slicing toggle starts off
        // and is wired but not stored.
        slicer.sliceSlider = MakeSlider("SliceSlider", root, 0f, 1f, 0.5f, false);
        slicer.chooseAxisDropdown = MakeDropdown("Axis", root);
        MakeToggle("Slicing", root, false, slicer.OnSlicingToggleChanged, "Slice the surface");

        var vis = s.visualizer = Make("Visualizer", root).AddComponent<EvolutionVisualizer>();
        var plotter = s.plotter = Make("Plotter", root).AddComponent<FunctionPlotter>();
        plotter.functionDropdown = MakeDropdown("Function", root);
        plotter.resetCameraMenuButton = resetCamera;
        // Alpha runs from 0 to 1 and starts at 1, the value the 1.00 label shows.
        plotter.alphaSlider = MakeSlider("Alpha", root, 0f, 1f, 1f, false, plotter.OnAlphaChanged);
        plotter.sliderText = Text("AlphaLabel", root, "1.00");
        plotter.gridSize = 50;
        plotter.horizontalScale = 20f;
        plotter.verticalScale = 6f;
        plotter.meshFilter = meshFilter;
        plotter.evolutionVisualizer = vis;
        plotter.slicer = slicer;

        var graph = s.graph = Make("Graph", root).AddComponent<FitnessGraphWithGrid>();
        graph.graphImage = Make("GraphImage", root);
        // The label containers match this 400 by 200 plot: the x rows span its 400 width and the y
        // column its 200 height.
        Make("Image", graph.graphImage.transform, true, 400, 200).AddComponent<RawImage>();
        graph.bestLegendText = Text("BestLegend", graph.graphImage.transform, "");
        graph.averageLegendText = Text("AverageLegend", graph.graphImage.transform, "");
        graph.xAxisLabelContainer = Make("XLabels", graph.graphImage.transform, true, 400, 20).GetComponent<RectTransform>();
        graph.xAxisLabelBackgroundContainer = Make("XLabelsEdge", graph.graphImage.transform, true, 400, 20).GetComponent<RectTransform>();
        graph.yAxisLabelContainer = Make("YLabels", graph.graphImage.transform, true, 40, 200).GetComponent<RectTransform>();
        graph.axisLabelPrefab = prefabs.axisLabel;
        graph.toggleButton = MakeButton("GraphButton", root, "Show or hide the graph (G)");

        // Visualizer and plotter refer to each other, so both directions are set here, before
        // activation.
        vis.functionPlotter = plotter;
        vis.individualPrefab = prefabs.individual;
        vis.individualsContainer = Make("Individuals", root, false).transform;
        vis.fitnessGraph = graph;
        vis.lineMaterial = new Material(Shader.Find("Unlit/Color"));
        vis.nextButton = MakeButton("Next", root, "Next generation (right arrow)");
        vis.prevButton = MakeButton("Prev", root, "Previous generation (left arrow)");
        vis.startButton = MakeButton("Start", root, "Autoplay (Space)");
        vis.pauseButton = MakeButton("Pause", root, "Pause (Space)");
        vis.speedSlider = MakeSlider("Speed", root, 0f, 1f, 0.5f, false);
        // Each label's start text agrees with its slider's start value, e.g. individual size 0.1
        // shows 0.1 unit(s), until a script rewrites it.
        vis.speedSliderText = Text("SpeedLabel", root, "50% (1.0s)");
        vis.resetButton = MakeButton("Reset", root, "Start a new run (Backspace)");
        vis.algorithmDropdown = MakeDropdown("Algorithm", root);
        vis.infoText = Text("Info", root, "");
        vis.parametersContainer = Make("Parameters", root, true, 600, 40).GetComponent<RectTransform>();
        vis.parameterRowPrefab = prefabs.parameterRow;
        vis.listPanel = Make("List", root, true, 400, 300).GetComponent<RectTransform>();
        vis.listButtonPrefab = prefabs.listButton;
        vis.individualSlider = MakeSlider("IndividualSize", root, 0.01f, 2f, 0.1f, false);
        vis.individualSliderText = Text("IndividualSizeLabel", root, "0.1 unit(s)");
        vis.historyToggle = MakeToggle("History", root, false, vis.OnShowAllTrajectoriesToggled, "Lineage of every individual (F)");
        vis.loggerType = loggerType;
        MakeButton("Import", root, "Load a run from JSON").onClick.AddListener(() => vis.OpenFileBrowser(true));
        MakeButton("Export", root, "Save the run as JSON").onClick.AddListener(() => vis.OpenFileBrowser(false));

        // The driver is given the visualizer as its settings field; population runs 4 to 200 in
        // whole steps from 30, mutation range 0 to 50 from 10, and generations 1 to 1000 in whole
        // steps from 100.
        var driver = Make("Settings", root).AddComponent<EvolutionUIDriver>();
        driver.settings = vis;
        driver.optimizationDropdown = MakeDropdown("Optimization", root);
        driver.terminationDropdown = MakeDropdown("Termination", root);
        driver.populationSlider = MakeSlider("Population", root, 4f, 200f, 30f, true);
        driver.populationValueText = Text("PopulationLabel", root, "30");
        driver.mutationRangeSlider = MakeSlider("MutationRange", root, 0f, 50f, 10f, false);
        driver.mutationRangeValueText = Text("MutationRangeLabel", root, "10.00");
        driver.iterationsSlider = MakeSlider("MaxGenerations", root, 1f, 1000f, 100f, true);
        driver.iterationsValueText = Text("MaxGenerationsLabel", root, "100");
        driver.fitnessThresholdPanel = Make("ThresholdPanel", root);
        // The threshold input is a child of its panel, so hiding the panel hides the input too.
        driver.fitnessThresholdInput = MakeInput("Threshold", driver.fitnessThresholdPanel.transform);

        // Front calls AdjustCameraAndSlicer and Top calls TeleportCameraTopDown; both buttons are
        // returned in Side for the mode manager.
        s.front = MakeButton("Front", root, "Frame the surface");
        s.front.onClick.AddListener(plotter.AdjustCameraAndSlicer);
        s.top = MakeButton("Top", root, "Look from the top");
        s.top.onClick.AddListener(plotter.TeleportCameraTopDown);
        return s;
    }

    /// <summary>
    /// Builds the five templates with no parent, so they sit at the root rather than in the canvas,
    /// and passes each one to Player.MakeAsset.
    /// </summary>
    static Prefabs MakePrefabs()
    {
        var p = new Prefabs { individual = Make("Individual", null, false) };
        p.individual.AddComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));

        p.listButton = MakeButton("ListButton", null, null);
        // The list button is 380 by 28 with an Image and a Text child; the parameter row below
        // holds a Label text and an Input field.
        p.listButton.GetComponent<RectTransform>().sizeDelta = new Vector2(380, 28);
        p.listButton.gameObject.AddComponent<Image>();
        Text("Text", p.listButton.transform, "");

        p.parameterRow = Make("ParameterRow", null);
        Text("Label", p.parameterRow.transform, "");
        MakeInput("Input", p.parameterRow.transform);

        p.axisLabel = Text("AxisLabel", null, "");
        p.tooltip = Make("Tooltip", null);
        p.tooltip.AddComponent<Image>();
        Make("Text", p.tooltip.transform).AddComponent<TextMeshProUGUI>();

        foreach (var asset in new[] { p.individual, p.listButton.gameObject, p.parameterRow, p.axisLabel.gameObject, p.tooltip })
            Player.MakeAsset(asset);
        return p;
    }

    // ---------------- helpers ----------------

    static GameObject Make(string name, Transform parent, bool ui = true, float width = 160, float height = 30)
    {
        // UI objects get a RectTransform sized width by height, 160 by 30 unless given; non-UI
        // objects get no size at all.
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (ui) go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        // Passing false keeps the object's local position, rotation and scale under the new parent
        // instead of preserving its world placement; a null parent leaves it at the root.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static TMP_Text Text(string name, Transform parent, string text)
    {
        var t = Make(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Button MakeButton(string name, Transform parent, string tooltip)
    {
        var b = Make(name, parent).AddComponent<Button>();
        // A null tooltip skips the trigger, as the menu items and the list-button template do.
        if (tooltip != null) b.gameObject.AddComponent<TooltipTriggerUI>().tooltipText = tooltip;
        return b;
    }

    // A dropdown as the editor makes it: its caption shows the Inspector's first option until the script refreshes it.
    static TMP_Dropdown MakeDropdown(string name, Transform parent)
    {
        var dropdown = Make(name, parent).AddComponent<TMP_Dropdown>();
        dropdown.captionText = Text("Label", dropdown.transform, "Option A");
        return dropdown;
    }

    static void MenuItem(string name, Transform parent, UnityAction onClick) => MakeButton(name, parent, null).onClick.AddListener(onClick);

    static Slider MakeSlider(string name, Transform parent, float min, float max, float value, bool whole, UnityAction<float> wired = null)
    {
        var s = Make(name, parent).AddComponent<Slider>();
        // Range and wholeNumbers are set before value so the start value is clamped and rounded
        // against the final range; set first, it would meet the default 0 to 1 range, e.g.
        // population 30 would become 1.
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = whole;
        s.value = value;
        // Added after the start value, so setting that value does not call the listener.
        if (wired != null) s.onValueChanged.AddListener(wired);
        return s;
    }

    static Toggle MakeToggle(string name, Transform parent, bool on, UnityAction<bool> wired, string tooltip)
    {
        var t = Make(name, parent).AddComponent<Toggle>();
        t.isOn = on;
        // Added after isOn, so the start state does not call the listener; every toggle made here
        // gets a tooltip trigger, even with null text.
        if (wired != null) t.onValueChanged.AddListener(wired);
        t.gameObject.AddComponent<TooltipTriggerUI>().tooltipText = tooltip;
        return t;
    }

    static TMP_InputField MakeInput(string name, Transform parent)
    {
        var input = Make(name, parent).AddComponent<TMP_InputField>();
        input.gameObject.AddComponent<Image>();
        return input;
    }

    static CameraController MakeCamera(string name, Transform parent)
    {
        // The camera is a non-UI object with Camera and CameraController; its speed label and
        // slider are UI children, the slider running 0 to 500 in whole steps from 120 to match the
        // label.
        var go = Make(name, parent, false);
        go.AddComponent<Camera>();
        var controller = go.AddComponent<CameraController>();
        controller.cameraText = Text("SpeedLabel", go.transform, "120");
        MakeSlider("Speed", go.transform, 0f, 500f, 120f, true, controller.OnValueChnged);
        return controller;
    }
}
