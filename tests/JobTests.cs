/*
 * Starts the scene and drives it the way a user would, with key presses, clicks, slider and
 * dropdown settings, hovers, drags and timed waits, then checks the visible UI, the scene objects
 * and the components behind them. Each test runs a short script of steps and asserts right after
 * the step that should have changed something, so the order of steps inside a test matters. Most
 * checks read the generation counter, the individuals list or an object's active state. Two tests
 * take the side as a parameter and run once for the left panel and once for the right.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test for each job in the jobs list, driven as a user would through the start's scene.</summary>
public class JobTests : Scene
{
    /// <summary>
    /// Expected order of the algorithm dropdown. Other tests pick algorithms by index into this
    /// order, for example 0 for DE and 4 for SOMA, so reordering it breaks them too.
    /// </summary>
    static readonly string[] AssetNames = { "DifferentialEvolution", "EvolutionStrategy", "GeneticAlgorithm", "ParticleSwarmOptimization", "SOMAAlgorithm" };

    [Theory, InlineData("Left"), InlineData("Right")]
    public void Start_ShowsGenerationZeroOnTheAckleySurface(string side)
    {
        Assert.Matches(@"^Generation: 0\nBest: [\d.]+, Avg: [\d.]+$", Text(side + "/Info"));
        // 2601 is 51 × 51 grid points. That is (resolution + 1) squared, the same rule the mesh
        // generator test shows with resolution 4 giving 25 vertices.
        Assert.Equal(2601, Get<MeshFilter>(side + "/Surface").mesh.vertices.Length);
        // The default population is 30, and one child object is created per individual.
        Assert.Equal(30, Go(side + "/Individuals").transform.childCount);
        Assert.Equal(AssetNames, Get<TMP_Dropdown>(side + "/Algorithm").options.Select(o => o.text));
        Assert.Equal(("DifferentialEvolution", "Ackley", "Minimize"), (Text(side + "/Algorithm"), Text(side + "/Function"), Text(side + "/Optimization")));
        // Differential evolution is the default algorithm, so its two parameters fill parameter
        // rows 0 and 1.
        Assert.Equal(new[] { "F", "CR" }, Enumerable.Range(0, 2).Select(i => Text($"{side}/Parameters/{i}/Label")));
        Assert.Equal(30, ListTexts(side).Length);
        Assert.Contains("RGBA(0.8, 0.8, 0.8, 1)", Show(side + "/GraphImage/Image"));
        Assert.Equal("Best Fitness _________", Text(side + "/GraphImage/BestLegend"));
        Assert.Equal((1920, 972), (Screen.width, Screen.height));
    }

    [Theory, InlineData("Left"), InlineData("Right")]
    public void StepGenerations_NextBreedsAndPrevReplaysStored(string side)
    {
        // One RightArrow press moves to generation 1. Its info text and list rows are kept so the
        // replay below can be compared with them.
        Do("key RightArrow");
        string first = Text(side + "/Info");
        string[] firstList = ListTexts(side);
        // Next from generation 1 breeds generation 2.
        Do($"click {side}/Next");
        Assert.Equal(2, Generation(side));
        // Prev and LeftArrow each step back one generation, so 2 goes to 1 and then to 0.
        Do($"click {side}/Prev", "key LeftArrow");
        Assert.Equal(0, Generation(side));
        // C clears the log first, so the check below sees only what this step wrote.
        Do("key C", "key RightArrow");
        Assert.DoesNotContain("DE", Text(side + "Log/Content/Text"));   // replayed, not bred
        Assert.Equal(first, Text(side + "/Info"));
        Assert.Equal(firstList, ListTexts(side));
        Assert.Contains("RGBA(0, 1, 0, 1)", Show(side + "/GraphImage/Image"));
        Do($"click {side}/List/0");   // shown twice, recorded once
        // The row text starts with "ID:<n>", and Substring(3) removes the "ID:" prefix. For "ID:12
        // ..." this gives 12 and the object name "Traj_12".
        Assert.Equal(1, Get<LineRenderer>("Traj_" + firstList[0].Split(' ')[0].Substring(3)).positionCount);
    }

    [Fact]
    public void Autoplay_StartsPausesAndFollowsTheSpeedSlider()
    {
        Do("click Left/Export", "key Space", "wait 3", "cancel");   // the dialog takes the key
        Assert.Equal(0, Generation());
        Do("set Left/Speed 0.3");
        // The label shows the slider value as a percentage, with the step interval in parentheses.
        Assert.Equal("30% (1.4s)", Text("Left/SpeedLabel"));
        // The test counts on exactly three steps fitting into 2.1 s at half speed. Changing how
        // speed maps to the interval changes the expected count.
        Do("set Left/Speed 0.5", "click Left/Start", "wait 2.1");
        Assert.Equal(3, Generation());
        // After Pause no more generations are bred, even across a 2 s wait.
        Do("click Left/Pause", "wait 2");
        Assert.Equal(3, Generation());
        // Space resumes and then pauses again, and the 1.1 s between the two presses adds two
        // generations (3 to 5).
        Do("key Space", "wait 1.1", "key Space", "wait 2");
        Assert.Equal(5, Generation());
    }

    [Fact]
    public void Reset_ByButtonMenuAndBackspaceStartsANewRun()
    {
        Do("key RightArrow", "click Left/Reset");
        // The Reset button starts over at generation 0, and the ID counter restarts so the first
        // row is ID:0 again.
        Assert.Equal((0, "ID:0"), (Generation(), ListTexts()[0].Split(' ')[0]));
        // Clicking a row first applies a lineage filter, so this checks that the File menu's Reset
        // also drops that filter.
        Do("key RightArrow", "click Left/List/0", "hover File", "click File/SingleView/Reset", "leave File");
        Assert.Equal((0, 30), (Generation(), ListTexts().Length));   // the old run's lineage filter is gone
        Do("key RightArrow", "click Left/Parameters/0/Input", "key Backspace");   // deletes text in the field
        Assert.Equal(1, Generation());
        // Clicking Next takes focus away from the text field, so this Backspace reaches the reset
        // shortcut.
        Do("click Left/Next", "key Backspace");
        Assert.Equal(0, Generation());
    }

    /// <summary>
    /// The log tags follow the same indices as the dropdown order in AssetNames.
    /// </summary>
    [Theory, InlineData(0, "DE"), InlineData(1, "ES"), InlineData(2, "GA"), InlineData(3, "PSO"), InlineData(4, "SOMA")]
    public void EachAlgorithmBreeds(int index, string logTag)
    {
        Do($"set Left/Algorithm {index}", "key C", "key RightArrow");
        Assert.Equal(1, Generation());
        Assert.Equal(30, Go("Left/Individuals").transform.childCount);
        // The tag is matched on a line of its own, so a tag inside another word or line does not
        // count.
        Assert.Contains("\n" + logTag + "\n", Text("LeftLog/Content/Text"));
    }

    [Fact]
    public void AlgorithmParameters_EditWritesThatSidesAssetAndBadTextTintsRed()
    {
        // Index 2 is the genetic algorithm. Its parameter row 1 writes the asset field
        // mutationProbability.
        Do("set Left/Algorithm 2", "set Left/Parameters/1/Input 0.5");
        var asset = Get<EvolutionVisualizer>("Left/Visualizer").algorithmAssets[2];
        Assert.Equal(0.5f, Field<float>(asset, "mutationProbability"));
        // Each side has its own asset instances, so the right side keeps its 0.1 after the left
        // side is edited.
        Assert.Equal(0.1f, Field<float>(Get<EvolutionVisualizer>("Right/Visualizer").algorithmAssets[2], "mutationProbability"));
        Assert.Equal("0.5", Get<TMP_InputField>("Left/Parameters/1/Input").text);
        // Text that does not parse tints the field light red and keeps the last good value, 0.5.
        Do("set Left/Parameters/1/Input abc");
        Assert.Equal(new Color(1f, 0.6f, 0.6f), Get<Image>("Left/Parameters/1/Input").color);
        Assert.Equal(0.5f, Field<float>(asset, "mutationProbability"));
    }

    [Fact]
    public void TestFunction_RebuildsTheSurfaceReframesAndResets()
    {
        // The old mesh reference is kept so the test can show that the function change builds a
        // new mesh instead of editing this one.
        var before = Get<MeshFilter>("Left/Surface").mesh;
        // A step and a camera drag happen first, so the check can see both the reset and the
        // reframing. Function index 2 has the domain bound of 500.
        Do("key RightArrow", "drag 2 1", "set Left/Function 2");
        Assert.NotSame(before, Get<MeshFilter>("Left/Surface").mesh);
        Assert.Equal(500f, Get<FunctionPlotter>("Left/Plotter").GetDomainMax());
        Assert.Equal(0, Generation());
        // At least one individual lies beyond ±40, which is outside Ackley's ±32.768. This shows
        // the new population is spread over the wider domain.
        Assert.Contains(ListTexts(), t => float.Parse(t.Split("x:")[1].Split(' ')[0]) is > 40f or < -40f);
        // The drag is undone: the camera returns to its framing angle of (30, 0, 0).
        Assert.Equal(new Vector3(30, 0, 0).ToString(), Go("MainCamera").transform.eulerAngles.ToString());
    }

    [Fact]
    public void RunSettings_ModeTerminationSlidersAndThreshold()
    {
        var vis = Get<EvolutionVisualizer>("Left/Visualizer");
        // Optimization 1 is maximization, and Termination 1 is the threshold mode that brings up
        // the threshold panel.
        Do("set Left/Optimization 1", "set Left/Termination 1", "set Left/Population 10", "set Left/MutationRange 2.5", "set Left/MaxGenerations 3");
        Assert.Equal(EvolutionVisualizer.OptimizationMode.Maximization, vis.optimizationMode);
        Assert.True(Go("Left/ThresholdPanel").activeSelf);
        // The labels format the population and generation limit as integers and the mutation range
        // with two decimals.
        Assert.Equal(("10", "2.50", "3"), (Text("Left/PopulationLabel"), Text("Left/MutationRangeLabel"), Text("Left/MaxGenerationsLabel")));
        Assert.Equal((10, 2.5f, 3), (vis.populationSize, vis.mutationRange, vis.maxGenerations));
        Do("set Left/ThresholdPanel/Threshold 5");
        Assert.Equal(5f, vis.fitnessThreshold);
        Do("set Left/ThresholdPanel/Threshold xyz");
        // After text that does not parse, the field goes back to the last value, 5, written with
        // two decimals.
        Assert.Equal("5.00", Get<TMP_InputField>("Left/ThresholdPanel/Threshold").text);
        // A Backspace reset is needed for the new population size of 10 to take effect.
        Do("key Backspace");
        Assert.Equal(10, ListTexts().Length);
        var best = Text("Left/Info").Split("Best: ")[1].Split(',')[0];
        // In maximization the Best figure has to match the largest fitness in the list, formatted
        // with F2.
        Assert.Equal(ListTexts().Max(t => float.Parse(t.Split("fit:")[1])).ToString("F2"), best);
        Do("set Left/Termination 0");
        Assert.False(Go("Left/ThresholdPanel").activeSelf);
    }

    [Fact]
    public void Termination_StopsAtMaxGenerationsAndAtTheThreshold()
    {
        // Four steps are requested with a limit of 3, and the fourth step is refused.
        Do("set Left/MaxGenerations 3", "key RightArrow", "key RightArrow", "key RightArrow", "key RightArrow");
        Assert.Equal(3, Generation());
        // Autoplay after a reset also stops at the limit, even with 5 s to run.
        Do("key Backspace", "click Left/Start", "wait 5");
        Assert.Equal(3, Generation());
        // In minimization the best fitness at generation 0 is already below 1000, so the threshold
        // counts as met and the step is refused.
        Do("set Left/MaxGenerations 100", "set Left/Termination 1", "set Left/ThresholdPanel/Threshold 1000", "key Backspace", "key RightArrow");
        Assert.Equal(0, Generation());
    }

    [Fact]
    public void Lineage_FromListOrMarkerFiltersTheListAndClears()
    {
        // Two steps make the lineage span generations 0, 1 and 2.
        Do("key RightArrow", "key RightArrow");
        int id = int.Parse(ListTexts()[5].Split(' ')[0].Substring(3));
        Do("click Left/List/5");
        var list = ListTexts();
        Assert.Equal("Zobrazit všechny", list[0]);
        // After the filter, the first row is the entry that clears it (clicking row 0 below brings
        // back all 30). It is followed by one row per generation of the chosen lineage, 1 + 3 = 4.
        Assert.Equal(4, list.Length);
        Assert.Equal(3, Go("LineageMarkers").transform.childCount);
        Assert.Equal(Color.cyan, Go("LineageMarkers/0").GetComponent<Renderer>().material.color);
        Assert.NotNull(Get<LineRenderer>($"Traj_{id}"));
        // The lineage line has one point per generation, which makes three.
        Assert.Equal(3, Get<LineRenderer>($"Line_{id}").positionCount);
        // While a lineage is shown, the other individuals are hidden.
        Assert.False(Go("Left/Individuals/0").activeSelf);
        Do("click Left/List/0");
        Assert.Equal(30, ListTexts().Length);
        // Clicking an individual in the scene applies the same lineage filter as clicking its list
        // row.
        Do("click Left/Individuals/7");
        Assert.Equal(4, ListTexts().Length);
        // C drops the filter, removes the markers and empties the log in one key press.
        Do("key C");
        Assert.Equal(30, ListTexts().Length);
        Assert.Null(Player.Find("LineageMarkers", out _));
        Assert.Equal("", Text("LeftLog/Content/Text"));
    }

    [Fact]
    public void History_ShowsEveryLineageAtOnce()
    {
        // F turns on the history toggle, which shows every individual's lineage at once instead of
        // one.
        Do("key RightArrow", "key F");
        Assert.True(Get<Toggle>("Left/History").isOn);
        Assert.True(Go("Left/Individuals/0").activeSelf);
        Assert.All(ListTexts(), t => Assert.NotNull(Player.Find("Traj_" + t.Split(' ')[0].Substring(3), out _)));
        // F switched history on for both sides, so both toggles have to be turned off before the
        // markers go away.
        Do("click Left/History", "click Right/History");   // F acts on both sides
        Assert.Null(Player.Find("LineageMarkers", out _));
    }

    [Fact]
    public void IndividualSize_RescalesMarkersAndLines()
    {
        // Selecting row 0's lineage creates markers and a trajectory, so the size slider has
        // something to rescale.
        Do("click Left/List/0", "set Left/IndividualSize 0.5");
        Assert.Equal("0.5 unit(s)", Text("Left/IndividualSizeLabel"));
        Assert.Equal(Vector3.one * 0.5f, Go("Left/Individuals/0").transform.localScale);
        Assert.Equal(Vector3.one * 0.5f, Go("LineageMarkers/0").transform.localScale);
        // The line width follows half the individual size: 0.5 / 2 = 0.25.
        Assert.Contains("width=0.25", Show("Traj_0"));
    }

    [Fact]
    public void ExportAndImport_BringTheRunBackAndItGoesOn()
    {
        // A GUID in the file name keeps parallel or repeated runs from sharing one file.
        string path = Path.Combine(Path.GetTempPath(), $"run-{System.Guid.NewGuid()}.json");
        Do("set Left/Algorithm 2", "set Left/Function 1", "key RightArrow", "key RightArrow");
        string info = Text("Left/Info");
        string[] list = ListTexts();
        // The dropdowns are changed after export, so the import has something visible to restore.
        Do("click Left/Export", $"pick {path}", "set Left/Algorithm 0", "set Left/Function 0", "click Left/Import");
        // Picking a path that does not exist returns a "no such file" message, and the real path
        // can still be picked afterward.
        Assert.StartsWith("no such file", Do("pick " + path + ".missing"));
        Do("pick " + path);
        Assert.Equal((2, 1), (Get<TMP_Dropdown>("Left/Algorithm").value, Get<TMP_Dropdown>("Left/Function").value));
        Assert.Equal(info, Text("Left/Info"));
        Assert.Equal(list, ListTexts());
        // The right-hand edge label of the graph shows the last generation, 2.
        Assert.Equal("2", Text("Left/GraphImage/XLabelsEdge/1"));
        // Highest ID in the imported run, used below to show that the ID counter continues from
        // it.
        int maxId = list.Max(t => int.Parse(t.Split(' ')[0].Substring(3)));
        Do("key RightArrow");
        Assert.Equal(3, Generation());
        // Row 0 is skipped because the first individual may keep an older ID, as the genetic
        // algorithm's elite does. Every newly bred row must get an ID above the imported maximum.
        Assert.All(ListTexts().Skip(1), t => Assert.True(int.Parse(t.Split(' ')[0].Substring(3)) > maxId));
        File.Delete(path);
    }

    [Fact]
    public void FitnessGraph_DrawsLinesAndLabelsAndHides()
    {
        Do("key RightArrow", "key RightArrow");
        var image = Show("Left/GraphImage/Image");
        // After two generations both curve colours, green and blue, are drawn in the graph.
        Assert.Contains("RGBA(0, 1, 0, 1)", image);
        Assert.Contains("RGBA(0, 0, 1, 1)", image);
        // The Y axis always gets six labels, index 0 to 5, as the bounds test also reads them.
        Assert.Equal(6, Go("Left/GraphImage/YLabels").transform.childCount);
        Do("click Left/GraphButton");
        Assert.False(Go("Left/GraphImage").activeSelf);
        Do("key G");
        Assert.True(Go("Left/GraphImage").activeSelf);
    }

    [Fact]
    public void Camera_OrbitsMovesZoomsAndFrames()
    {
        var cam = Go("MainCamera").transform;
        var framed = cam.position;
        // A horizontal drag orbits the camera around the vertical axis, so the yaw leaves 0.
        Do("drag 1 0");
        Assert.NotEqual(0f, cam.eulerAngles.y);
        Do("key W");
        var moved = cam.position;
        Assert.NotEqual(framed, moved);
        Do("scroll 1");
        Assert.NotEqual(moved, cam.position);
        Do("set MainCamera/Speed 200");
        Assert.Equal("200", Text("MainCamera/SpeedLabel"));
        // R returns the camera to the position it was framed at when the scene started.
        Do("key R");
        Assert.Equal(framed, cam.position);
        Do("click Left/Top");
        // Top looks straight down, with a pitch of 90.
        Assert.Equal(new Vector3(90, 0, 0).ToString(), cam.eulerAngles.ToString());
        Do("click Left/Front");
        Assert.Equal(framed, cam.position);
        Do("key U");
        // U hides the Front and Top view buttons.
        Assert.False(Go("Left/Front").activeSelf || Go("Left/Top").activeSelf);
    }

    [Fact]
    public void SplitView_TwoCamerasAndTwoIndependentSides()
    {
        Do("key B");
        Assert.False(Go("MainCamera").activeSelf);
        // In split view the right side's camera covers the right half of the screen. That is the
        // viewport rect starting at x 0.5 with width 0.5.
        Assert.Equal(new Rect(0.5f, 0, 0.5f, 1).ToString(), Get<Camera>("Right/Camera").rect.ToString());
        Assert.False(Go("Cover").activeSelf);
        Do("hover File");
        Assert.True(Go("File/SplitView").activeSelf);
        // Only the right side changes algorithm (4 is SOMA) and steps, so the checks below show
        // that the left side's counter, dropdown and log stay unchanged.
        Do("leave File", "set Right/Algorithm 4", "click Right/Next", "click Right/Next");
        Assert.Equal((0, 2), (Generation("Left"), Generation("Right")));
        Assert.Equal(0, Get<TMP_Dropdown>("Left/Algorithm").value);
        Assert.Contains("SOMA", Text("RightLog/Content/Text"));
        Assert.DoesNotContain("SOMA", Text("LeftLog/Content/Text"));
        Do("click SplitToggle");
        Assert.True(Go("MainCamera").activeSelf && Go("Cover").activeSelf);
        // Going back to single view hides the right side's graph.
        Assert.False(Go("Right/GraphImage").activeSelf);
    }

    [Fact]
    public void Slicer_MovesThePlaneAndTheMaterialFollows()
    {
        Do("click Left/Slicing");
        Assert.True(Go("Left/SlicePlane").activeSelf);
        // With slicing just switched on, the plane normal is the up axis (y), and it is passed to
        // the surface material.
        Assert.Contains("_SlicePlaneNormal=(0, 1, 0, 0)", Show("Left/Surface"));
        // Axis 0 turns the plane to the x axis, and the slider sets its distance along that axis.
        Do("set Left/Axis 0", "set Left/SliceSlider -20");
        var plane = Go("Left/SlicePlane").transform;
        Assert.Equal(1f, Mathf.Abs((plane.rotation * plane.localScale).x), 3);   // thin along the normal
        var slider = Get<Slider>("Left/SliceSlider");
        Assert.Equal((-25f, -5f), (slider.minValue, slider.maxValue));
        // The material receives both the distance and the x normal, so the shader cuts at x = -20.
        Assert.Contains("_SlicePlaneDistance=-20 _SlicePlaneNormal=(1, 0, 0, 0)", Show("Left/Surface"));
        Assert.Equal(-20f, Go("Left/SlicePlane").transform.position.x, 3);
        Do("click Left/Slicing");
        Assert.False(Go("Left/SlicePlane").activeSelf);
    }

    [Fact]
    public void Transparency_RebuildsTheColoursWithThatAlpha()
    {
        var before = Get<MeshFilter>("Left/Surface").mesh;
        Do("set Left/Alpha 0.4");
        // == null uses Unity's overloaded equality, which is true once the object is destroyed.
        // Assert.Null would test the C# reference, which stays non-null.
        Assert.True(before == null);   // the replaced mesh is released
        Assert.Equal("0.40", Text("Left/AlphaLabel"));
        // Every vertex colour takes the new alpha, not only the ones that were visible.
        Assert.All(Get<MeshFilter>("Left/Surface").mesh.colors, c => Assert.Equal(0.4f, c.a));
    }

    [Fact]
    public void Logs_PerSidePanelsConsoleMirrorToggleAndClear()
    {
        Assert.Contains("[Start] info panel updated", Text("LeftLog/Content/Text"));
        // A message sent through Unity's Debug.Log is mirrored into the right log with a "[Log]"
        // prefix.
        Debug.Log("hello from the console");
        Assert.EndsWith("[Log] hello from the console", Text("RightLog/Content/Text"));
        Do("key L");
        Assert.False(Go("LogPanel").activeSelf);
        // The first L hides the panel and the second shows it again. C then empties the log text.
        Do("key L", "key C");
        Assert.True(Go("LogPanel").activeSelf);
        Assert.Equal("", Text("RightLog/Content/Text"));
    }

    [Fact]
    public void Help_ButtonsAndKeyToggleThePanel()
    {
        Assert.False(Go("HelpPanel").activeSelf);
        Do("click Help");
        Assert.True(Go("HelpPanel").activeSelf);
        Do("click HelpPanel/Close");
        Assert.False(Go("HelpPanel").activeSelf);
        Do("key H");
        Assert.True(Go("HelpPanel").activeSelf);
    }

    [Fact]
    public void Tooltips_ShowByTheMouseAfterTheDelayAndHide()
    {
        // The mouse is placed first because the tooltip is positioned relative to it. The 0.1 s
        // wait covers the display delay.
        Do("mouse 100 200", "hover Left/Next", "wait 0.1");
        var tooltip = Go("Tooltip(Clone)");
        Assert.True(tooltip.activeSelf);
        Assert.Equal("Next generation (right arrow)", Text("Tooltip(Clone)/Text"));
        // The tooltip sits 10 units right of and above the mouse: (100 + 10, 200 + 10).
        Assert.Equal(new Vector3(110, 210, 0), tooltip.transform.position);
        Do("leave Left/Next");
        Assert.False(tooltip.activeSelf);
    }

    [Fact]
    public void MenuBar_HoverOpensOneClickToggles()
    {
        Do("hover File");
        Assert.True(Go("File/SingleView").activeSelf);
        // Hovering another menu opens it and closes the one that was open, so only one menu is
        // open at a time.
        Do("hover View");
        Assert.False(Go("File/SingleView").activeSelf);
        Assert.True(Go("View/Items").activeSelf);
        // Clicking a menu header toggles its items, independently of hovering.
        Do("click View");
        Assert.False(Go("View/Items").activeSelf);
        Do("click View");
        Assert.True(Go("View/Items").activeSelf);
        // Switching to split view with B closes the open File menu, and its items stay hidden
        // while View is hovered.
        Do("hover File", "key B", "hover View");
        Assert.False(Go("File/SingleView").activeSelf || Go("File/SplitView").activeSelf);
    }
}
