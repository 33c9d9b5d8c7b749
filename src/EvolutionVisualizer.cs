/*
 * Steps an evolutionary optimizer over a two-variable function drawn as a mesh, and shows each
 * generation as markers placed on that surface, plus a clickable list, a fitness graph and an info
 * line. Every population ever produced stays in generations, with a parallel generationData entry
 * and a per-id path of world positions, so stepping back or forward through known generations only
 * redraws stored data. Stepping past the newest generation asks the algorithm asset chosen in the
 * dropdown for a new one. Awake fills that dropdown from Resources, Start binds the UI and builds
 * generation 0, and display waits one frame. Clicking a list entry draws that individual's
 * ancestry through Parent1 links and filters the list to it. JSON import replaces the whole stored
 * state and reselects the saved algorithm and function by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleFileBrowser;
using System.Linq;
using UnityEngine.EventSystems;

public class EvolutionVisualizer : MonoBehaviour
{
    [Header("References")]
    public FunctionPlotter functionPlotter;
    public GameObject individualPrefab;
    public Transform individualsContainer;
    /// <summary>
    /// Receives one best/average point per call to DisplayCurrentGeneration, so replaying a
    /// generation sends its point again.
    /// </summary>
    public FitnessGraphWithGrid fitnessGraph;

    [Header("Evolution Settings")]
    public int populationSize = 30;
    /// <summary>
    /// Not read here; it only travels to the algorithm in ComputeNextGen.
    /// </summary>
    public float mutationRange = 10f;
    /// <summary>
    /// CheckTermination compares it with currentGen before stepping, so with 100 the last reachable
    /// index is 100 and at most 101 populations exist.
    /// </summary>
    public int maxGenerations = 100;
    /// <summary>
    /// Read only in FitnessThreshold mode, where it is compared with the best fitness of the shown
    /// generation using a 1e-6 tolerance.
    /// </summary>
    public float fitnessThreshold = 1f;
    /// <summary>
    /// Longest wait between autoplay steps, used when the speed slider is at 0; the wait falls
    /// linearly to 0 s at slider value 1.
    /// </summary>
    private float maxDelay = 2f;

    /// <summary>
    /// Copied into a new material for each trajectory line, so recoloring one line leaves the
    /// others and this asset unchanged.
    /// </summary>
    public Material lineMaterial;

    [Header("UI Controls")]
    public Button nextButton;
    public Button prevButton;
    public Button startButton;
    public Button pauseButton;
    public Slider speedSlider;
    public TMP_Text speedSliderText;

    public Button resetButton;
    public Button resetButtonFromMenu;
    /// <summary>
    /// Its option indices match algorithmAssets one to one because Awake builds the options from
    /// that list in order.
    /// </summary>
    public TMP_Dropdown algorithmDropdown;
    public TMP_Text infoText;

    // Kontejner + šablona pro parametry vybraného algoritmu
    public RectTransform parametersContainer;
    /// <summary>
    /// BuildParameterRows needs child objects named "Label" (TMP_Text) and "Input" (TMP_InputField)
    /// under this prefab; rows without them are destroyed.
    /// </summary>
    public GameObject parameterRowPrefab;

    [Header("Individual List UI")]
    public RectTransform listPanel;
    /// <summary>
    /// Its RectTransform height plus 2 gives the vertical pitch of every list row.
    /// </summary>
    public Button listButtonPrefab;
    public Slider individualSlider;
    public TMP_Text individualSliderText;
    public Toggle historyToggle;


    /// <summary>
    /// World-space positions keyed by individual id; the last entry is where lineage copies and
    /// lineage-line points are placed.
    /// </summary>
    private Dictionary<int, List<Vector3>> positionHistory = new Dictionary<int,List<Vector3>>(); // id jedince, cesta jeho rupohybu

    /// <summary>
    /// The index in this list is the generation number, and currentGen indexes it; replay depends
    /// on entries never being rewritten.
    /// </summary>
    private List<List<Individual>> generations = new List<List<Individual>>(); // pole pro jednotlivé generace, uchovávají se všechny jedince ve všech generacích
    /// <summary>
    /// Kept at the same length and order as generations, because UpdateInfoPanel reads
    /// generationData[currentGen].
    /// </summary>
    private List<GenerationData> generationData = new List<GenerationData>();   // jednoduchá pole čisel, nejlepších jedinců

    // Lines and Live Data
    private List<GameObject> trajectoryLine = new List<GameObject>();   // obrysy trajektorií pohybu jedinců
    /// <summary>
    /// Lineage lines, destroyed by ClearLinesAndMarkers on every display or new lineage selection.
    /// </summary>
    private List<GameObject> lineageLine = new List<GameObject>();      // obrysy příbuzenských relací
    /// <summary>
    /// Holds one parent object per ShowLineage call; the cyan copies are its children, so
    /// destroying the parent removes them all.
    /// </summary>
    private List<GameObject> lineageMarkers = new List<GameObject>();   // vzniklé kopie jedinců
    /// <summary>
    /// Shared scale for live markers and cyan copies; line widths use half of it.
    /// </summary>
    private float individualScale = 0.1f;       // měřítko kopií jedinců

    // ---------------- Settings ----------------
    public enum OptimizationMode { Minimization, Maximization }         // mód
    /// <summary>
    /// Chooses whether GetBest and CheckTermination look for the lowest or the highest fitness, and
    /// is passed to the algorithm as a maximize flag.
    /// </summary>
    public OptimizationMode optimizationMode = OptimizationMode.Minimization;   // mód
    public enum TerminationMode { MaxGenerations, FitnessThreshold }    // typ ukončení
    public TerminationMode terminationMode = TerminationMode.MaxGenerations;    // typ ukončení


    // -------------- Within runtime --------------

    private int currentGen = 0;
    /// <summary>
    /// Null exactly when no autoplay coroutine is running; Space and StartAutoplay test it to avoid
    /// starting a second loop.
    /// </summary>
    private Coroutine autoplay;

    // filter aktuální – null = všichni, neprázdný HashSet = jen tito ID
    private HashSet<int> lineageFilterIds = null;

    /// <summary>
    /// Returns the current counter value and then increments it, so a fresh run hands out 0, 1, 2
    /// and so on; CreateRandomPopulation shares the same counter.
    /// </summary>
    public int GetNextId() { return nextId++; }
    private int nextId = 0;

    /// <summary>
    /// Generátor meshe aktuální funkce
    /// </summary>
    private MeshGenerator meshGenerator;

    /// <summary>
    /// Indikátor prozatím ukazuje všechna individua napříč všemi generacemi
    /// </summary>
    private bool isShowingAllTrajectories = false;

    [Header("Logování")]
    [Tooltip("Identifikátor pro logování")]
    public Logger.LoggerType loggerType;

    [Header("Algorithm Assets")]
    [Tooltip("ScriptableObject assets that implement IEvolutionAlgorithm. Order them to match the dropdown.")]
    public List<ScriptableObject> algorithmAssets;

    // ==========================================================
    //  Structs and classes definition
    // ==========================================================
    public class Individual
    {
        /// <summary>
        /// Ids are unique within a run; a negative id coming back from an algorithm is replaced in
        /// AssignGenerationAndIds.
        /// </summary>
        public int Id;
        public Vector2 Pos;
        public float Fitness;
        public int Generation;
        /// <summary>
        /// -1 means no parent. ExtractLineage follows only this link; Parent2 is stored and
        /// exported but is not read in this class.
        /// </summary>
        public int Parent1 = -1;
        public int Parent2 = -1;

        public Individual(int id, Vector2 pos, float fitness, int generation, int p1 = -1, int p2 = -1)
        {
            Id = id;
            Pos = pos;
            Fitness = fitness;
            Generation = generation;
            Parent1 = p1;
            Parent2 = p2;
        }
    }

    /// <summary>
    /// Serializable so Export can write and read the per-generation summary.
    /// </summary>
    [Serializable]
    public struct GenerationData
    {
        public int generationNumber;
        public float bestFitness;
        public float averageFitness;
    }

    // ==========================================================
    //    Awake
    // ==========================================================
    void Awake()
    {
        // The folder depends on loggerType: Left loads "EvolutionAlgorithmsLeft" and any other
        // value loads "EvolutionAlgorithmsRight", replacing whatever list the inspector assigned.
        ScriptableObject[] loadedAlgos = Array.Empty<ScriptableObject>();
        if(loggerType == Logger.LoggerType.Left)
            loadedAlgos = Resources.LoadAll<ScriptableObject>("EvolutionAlgorithmsLeft");
        else
            loadedAlgos = Resources.LoadAll<ScriptableObject>("EvolutionAlgorithmsRight");
        algorithmAssets = loadedAlgos.ToList();

        // With nothing loaded, the dropdown is left as it was and the method returns before
        // logging.
        if (algorithmAssets.Count == 0)
        {
            Debug.LogError("Nepodařilo se načíst žádné algoritmy z Resources/EvolutionAlgorithms!");
            return;
        }

        // NAPLNĚNÍ DROPDOWNU DYNAMICKY PODLE LOADED ALGORITHMŮ
        if (algorithmDropdown == null)
        {
            Debug.LogError("EvolutionVisualizer: algorithmDropdown není přiřazen!");
            return;
        }
        // Options take the asset names, and ApplyDropdownSelection later matches saved algorithm
        // names against these texts without regard to case.
        algorithmDropdown.options.Clear();
        foreach (var algoAsset in algorithmAssets)
        {
            algorithmDropdown.options.Add(new TMP_Dropdown.OptionData(algoAsset.name));
        }
        // No listeners are attached yet, so this does not rebuild the parameter rows; BindUI does
        // that by invoking the event itself.
        algorithmDropdown.value = 0;
        algorithmDropdown.RefreshShownValue();

        Logger.Instance.Add(loggerType, $"[Awake] loaded {algorithmAssets.Count} algorithms from Resources", false);
    }

    // ==========================================================
    //    Start
    // ==========================================================
    IEnumerator Start()
    {
        Logger.Instance.Add(loggerType, "[Start] beginning initialization", false);

        BindUI();
        Logger.Instance.Add(loggerType, "[Start] UI bound", false);

        // Needs the plotter's domain and function; the marker placement that also needs
        // meshGenerator is deferred until after the yield.
        InitializeGeneration();
        Logger.Instance.Add(loggerType, "[Start] generation initialized", false);

        yield return null;

        DisplayCurrentGeneration();
        Logger.Instance.Add(loggerType, "[Start] displayed generation 0", false);

        UpdateInfoPanel();
        Logger.Instance.Add(loggerType, "[Start] info panel updated", false);
    }

    // ==========================================================
    //    Bind UI
    // ==========================================================
    void BindUI()
    {
        Logger.Instance.Add(loggerType, "[BindUI] hooking up buttons and sliders", false);
        // -------- Mesh generator --------
        meshGenerator = functionPlotter.MeshGeneratorInstance;

        // -------- Buttons --------
        nextButton.onClick.AddListener(() => {
            NextGeneration();
            Logger.Instance.Add(loggerType, "NextGeneration clicked", false);
        });
        prevButton.onClick.AddListener(() => {
            PrevGeneration();
            Logger.Instance.Add(loggerType, "PrevGeneration clicked", false);
        });
        startButton.onClick.AddListener(() => {
            StartAutoplay();
            Logger.Instance.Add(loggerType, "Autoplay started", false);
        });
        pauseButton.onClick.AddListener(() => {
            StopAutoplay();
            Logger.Instance.Add(loggerType, "Autoplay stopped", false);
        });
        resetButton.onClick.AddListener(() => {
            ResetEvolution();
            Logger.Instance.Add(loggerType, "ResetEvolution clicked", false);
        });
        resetButtonFromMenu.onClick.AddListener(() => {
            ResetEvolution();
            Logger.Instance.Add(loggerType, "ResetEvolution (menu) clicked", false);
        });

        // -------- Sliders --------
        speedSlider.onValueChanged.AddListener(v =>
        {
            // Shows the slider as a percentage together with the delay Autoplay will wait; the
            // wait is recomputed on every step.
            speedSliderText.text = FormatSpeedLabel(v);
            Logger.Instance.Add(loggerType, $"SpeedSlider → {v:0.00}", false);
        });
        individualSlider.onValueChanged.AddListener(v =>
        {
            SetIndividualHeight(v);
            Logger.Instance.Add(loggerType, $"IndividualSlider → {v:0.00}", false);
        });
        algorithmDropdown.onValueChanged.AddListener(idx => {
            RefreshParameterUI();
            Logger.Instance.Add(loggerType, $"AlgorithmDropdown → {algorithmDropdown.options[idx].text}", false);
        });
        // Builds the parameter rows for the first algorithm, which Awake selected, and logs its
        // name; index 0 matches the value set there.
        algorithmDropdown.onValueChanged.Invoke(0);
    }

    // ==========================================================
    //    Update
    // ==========================================================
    void Update()
    {
        // Space = play/pause
        if (Input.GetKeyDown(KeyCode.Space) && !FileBrowser.IsOpen)
        {
            // Space toggles autoplay, using whether the coroutine handle is null to tell which
            // state it is in.
            if (autoplay == null) StartAutoplay();
            else StopAutoplay();
        }

        // → = next generation
        // ne, když je otevřený browser
        if (Input.GetKeyDown(KeyCode.RightArrow) &&
            !EventSystem.current.IsPointerOverGameObject())
        {
            // Arrow keys are ignored while the pointer is over any UI element, as reported by the
            // current EventSystem.
            NextGeneration();
        }

        // ← = prev generation
        // ne, když je otevřený browser
        if (Input.GetKeyDown(KeyCode.LeftArrow) &&
            !EventSystem.current.IsPointerOverGameObject())
        {
            PrevGeneration();
        }

        // Backspace = restart
        // ne, když je otevřený browser
        // Nor while a focused input field takes the key to delete text.
        var selected = EventSystem.current.currentSelectedGameObject;
        // Resetting also requires the pointer to be off the UI and no focused TMP input field to
        // be the current selection.
        if (Input.GetKeyDown(KeyCode.Backspace) &&
            !EventSystem.current.IsPointerOverGameObject() &&
            !(selected != null && selected.TryGetComponent(out TMP_InputField field) && field.isFocused))
        {
            ResetEvolution();
        }

        // c = clear logline
        if (Input.GetKeyDown(KeyCode.C) && 
            !FileBrowser.IsOpen)            // ne, když je otevřený browser
        {
            // Passing -1 clears the lineage filter, shows all live markers again and rebuilds the
            // list, before the logger is emptied.
            ShowLineage(-1);
            Logger.Instance.ClearAll();
        }

        // f = history
        if (Input.GetKeyDown(KeyCode.F) && 
            !FileBrowser.IsOpen)            // ne, když je otevřený browser
        {
            // Same path as the history toggle in the UI, flipping the show-all-lineages state.
            ToggleShowHistory();
        }
    }

    // ==========================================================
    //    Import / Export
    // ==========================================================

    public void OpenFileBrowser(bool isImport)
    {
        // Jen JSON soubory
        FileBrowser.SetFilters(true, new FileBrowser.Filter("JSON Files", ".json"));

        // výchozí složka (user Data)
        string defaultPath = Application.persistentDataPath;

        // The load dialog gets no initial folder; the save dialog below opens in
        // Application.dataPath.
        if (isImport)
        {
            FileBrowser.ShowLoadDialog(
                OnFileSelectedImport,
                OnFileCancel,
                FileBrowser.PickMode.Files,
                false,
                null,
                null,
                "Load",
                "Select"
            );
        }
        else
        {
            // Only the first chosen path is saved to.
            FileBrowser.ShowSaveDialog(
                (string[] path) => SaveJson(path[0]),
                () => Debug.Log("Uložení zrušeno"),
                FileBrowser.PickMode.Files,
                false,
                Application.dataPath,
                null,
                "Save as json",
                "Save"
            );
        }  
    }

    /// <summary>
    /// Only the first selected path is loaded; an empty selection does nothing.
    /// </summary>
    void OnFileSelectedImport(string[] paths)
    {
        if (paths.Length > 0)
        {
            Logger.Instance.Add(loggerType, "Vybraný soubor: " + paths[0], false);

            string filePath = paths[0];
            LoadJson(filePath);
        }
    }

    void OnFileCancel()
    {
        Logger.Instance.Add(loggerType, "Výběr souboru byl zrušen.", false);
    }

    // ==========================================================
    //    Sliders
    // ==========================================================
    string FormatSpeedLabel(float value)
    {
        // Example with maxDelay 2: value 0.75 gives delay 0.5, shown as "75% (0.5s)"; Autoplay
        // uses the same formula for its wait.
        float delay = (1f - value) * maxDelay;
        return $"{Mathf.RoundToInt(value * 100)}% ({delay:0.0}s)";
    }
    void SetIndividualHeight(float value)
    {
        individualScale = value;
        individualSliderText.text = $"{individualScale:F1} unit(s)";
        foreach (Transform ind in individualsContainer)
        {
            ind.transform.localScale = Vector3.one * individualScale;
        }
        // aktualizace markerů prostorových vztahů
        if(lineageMarkers.Count > 0)
        {
            foreach (var marker in lineageMarkers)
            {
                foreach (Transform ind in marker.transform)
                {
                    ind.localScale = Vector3.one * individualScale;
                }
            }
        }
        // aktualizace čar pohybu
        if (trajectoryLine.Count > 0)
        {
            foreach (var traj in trajectoryLine)
            {
                LineRenderer lr = traj.GetComponent<LineRenderer>();
                if (lr != null)
                    lr.widthMultiplier = individualScale / 2;
            }
        }
        // aktualizace čar prostorových vztahů 
        if (lineageLine.Count > 0)
        {
            foreach (var linline in lineageLine)
            {
                LineRenderer lr = linline.GetComponent<LineRenderer>();
                if (lr != null)
                    lr.widthMultiplier = individualScale / 2;
            }
        }
    }

    // ==========================================================
    //    Evolution stuffs
    // ==========================================================

    void InitializeGeneration()
    {
        // generationData is not cleared here; it relies on the list being empty so that generation
        // 0's summary lands at index 0, which ResetEvolution ensures by clearing first.
        generations.Clear();
        currentGen = 0;
        var initialPop = CreateRandomPopulation(0);
        generations.Add(initialPop);
        RecordGenerationData(initialPop);
    }

    /// <summary>
    /// Each coordinate is drawn uniformly from the same [min, max] domain range, and fitness is the
    /// raw function value at that point.
    /// </summary>
    List<Individual> CreateRandomPopulation(int generation)
    {
        var pop = new List<Individual>();
        float min = functionPlotter.GetDomainMin();
        float max = functionPlotter.GetDomainMax();
        var func = functionPlotter.GetCurrentFunction();

        for (int i = 0; i < populationSize; i++)
        {
            float x = UnityEngine.Random.Range(min, max);
            float y = UnityEngine.Random.Range(min, max);
            float f = func(x, y);
            pop.Add(new Individual(nextId++, new Vector2(x, y), f, generation));
        }
        return pop;
    }

    /// <summary>
    /// Termination is tested against the generation currently shown before moving, even when the
    /// next generation is already stored.
    /// </summary>
    void NextGeneration()
    {
        if (CheckTermination())
        {
            StopAutoplay();
            return;
        }

        // A generation that already exists is replayed rather than recomputed, so stepping back
        // and forward keeps the same population.
        if (currentGen < generations.Count - 1)
        {
            currentGen++;
        }
        else
        {
            // The new population is built only from the shown generation, which here is always the
            // newest one.
            var nextPop = ComputeNextGen(generations[currentGen], currentGen + 1);
            generations.Add(nextPop);
            currentGen++;

            // Recorded after currentGen is incremented, because RecordGenerationData stamps the
            // entry with currentGen.
            RecordGenerationData(nextPop);
        }

        DisplayCurrentGeneration();
        UpdateInfoPanel();
    }

    /// <summary>
    /// At generation 0 nothing happens and the display is not refreshed.
    /// </summary>
    void PrevGeneration()
    {
        if (currentGen > 0)
        {
            currentGen--;
            DisplayCurrentGeneration();
            UpdateInfoPanel();
        }
    }

    /// <summary>
    /// The generation cap applies in both termination modes. Example in minimization with threshold
    /// 1: a best fitness of 1.0000005 is within 1.000001, so stepping stops.
    /// </summary>
    bool CheckTermination()
    {
        Logger.Instance.Add(loggerType, $"termination: {terminationMode}, min/max: {optimizationMode}, max-gen: {maxGenerations}", false);
        if (currentGen >= maxGenerations) return true;

        if (terminationMode == TerminationMode.FitnessThreshold)
        {
            float bestFit = (optimizationMode == OptimizationMode.Minimization)
                ? float.MaxValue
                : float.MinValue;

            foreach (var ind in generations[currentGen])
            {
                float f = ind.Fitness;
                if (optimizationMode == OptimizationMode.Minimization)
                    bestFit = Mathf.Min(bestFit, f);
                else
                    bestFit = Mathf.Max(bestFit, f);
            }

            // for min: stop when best ≤ threshold; for max: stop when best ≥ threshold
            return (optimizationMode == OptimizationMode.Minimization)
                ? bestFit <= fitnessThreshold + 1e-6f
                : bestFit >= fitnessThreshold - 1e-6f;
        }
        return false;
    }

    /// <summary>
    /// The selected asset is fetched on every step, so switching the dropdown mid-run continues the
    /// same population with a different algorithm.
    /// </summary>
    List<Individual> ComputeNextGen(List<Individual> currentPop, int genIdx)
    {
        var algo = GetSelectedAlgorithm();
        var next = algo.ComputeNextGeneration(
            currentPop,
            functionPlotter.GetCurrentFunction(),
            functionPlotter.GetDomainMin(),
            functionPlotter.GetDomainMax(),
            populationSize,
            mutationRange,
            optimizationMode == OptimizationMode.Maximization,
            loggerType
        );
        next.ForEach((Individual i) => { i.Generation = genIdx; });
        // Any individual returned with a negative Id takes the next counter value, so ids stay
        // unique across the run.
        AssignGenerationAndIds(next, genIdx);
        return next;
    }

    void AssignGenerationAndIds(List<Individual> individuals, int generation)
    {
        foreach (var ind in individuals)
        {
            ind.Generation = generation;
            if (ind.Id < 0)
                ind.Id = GetNextId();
        }
    }

    /// <summary>
    /// When the dropdown index is out of range or the asset does not implement IEvolutionAlgorithm,
    /// a new GeneticAlgorithm instance is created on each call.
    /// </summary>
    IEvolutionAlgorithm GetSelectedAlgorithm()
    {
        int idx = algorithmDropdown.value;

        // guard the list and its indexer
        if (algorithmAssets != null
            && idx >= 0
            && idx < algorithmAssets.Count)
        {
            // cast to the shared interface
            var selectedAlgo = algorithmAssets[idx] as IEvolutionAlgorithm;
            if (selectedAlgo != null)
                return selectedAlgo;
        }

        // fallback to a default instance
        return ScriptableObject.CreateInstance<GeneticAlgorithm>();
    }

    /// <summary>
    /// Clears every stored list before InitializeGeneration, so the fresh generation 0 and its
    /// summary sit at index 0 of their lists.
    /// </summary>
    public void ResetEvolution()
    {
        generations.Clear();
        generationData.Clear();
        positionHistory.Clear();
        // A lineage filter names the old run's ids, so the new run's list starts unfiltered.
        lineageFilterIds = null;

        // The graph is emptied here too, since display only ever appends points.
        fitnessGraph.Reset();

        currentGen = 0;
        // Ids restart from 0, which is consistent because every stored individual was removed
        // above.
        nextId = 0;
        // A ParticleSwarmOptimization asset keeps state between calls, so it is wiped to keep the
        // old run from leaking into the new one.
        if (GetSelectedAlgorithm() is ParticleSwarmOptimization pso)
            pso.ForceClearState(loggerType);

        InitializeGeneration();
        DisplayCurrentGeneration();
        UpdateInfoPanel();
    }

    // ==========================================================
    //    Display, graph and logs
    // ==========================================================

    void DisplayCurrentGeneration()
    {
        ClearLinesAndMarkers();
        var pop = generations[currentGen];

        // Immediate destruction, so the new markers and the later list rebuild do not see the old
        // children in the same frame.
        ClearChildren(individualsContainer);
        ClearChildren(listPanel);

        foreach (var ind in pop) SpawnMarker(ind);

        fitnessGraph.AddFitnessData(currentGen, GetBest(pop), GetAverage(pop));
    }
    /// <summary>
    /// Stops one short of the end; ApplyLoadedState then shows the last generation, whose display
    /// adds that final point. With 5 entries, this loop adds 0 to 3 and the display adds 4.
    /// </summary>
    public void RebuildGraph(List<GenerationData> allData)
    {
        for (int gen = 0; gen < allData.Count - 1; gen++)
        {
            var data = allData[gen];
            fitnessGraph.AddFitnessData(data.generationNumber, data.bestFitness, data.averageFitness);
        }
    }

    /// <summary>
    /// Places the marker on the rendered surface when possible, but records the computed position
    /// in the history, so lineage drawings use computed points.
    /// </summary>
    void SpawnMarker(Individual ind)
    {
        // --- Raycasting na šířku povrchu ---
        int meshLayerId = LayerMask.NameToLayer("FunctionMesh");
        // Only colliders on the "FunctionMesh" layer are hit by the raycast.
        int layerMask = 1 << meshLayerId;
        Vector3 spawnPos;
        RaycastHit hit;
        // Casts 20 units straight down from 1 unit above the computed point; without a hit the
        // computed point itself is used.
        if (Physics.Raycast(
                WorldPosition(ind) + Vector3.up * 1f,
                Vector3.down,
                out hit,
                20f,
                layerMask))
        {
            spawnPos = hit.point;
        }
        else
        {
            spawnPos = WorldPosition(ind);
        }

        // --- Zapamatování pozice ---
        RecordHistory(ind.Id, WorldPosition(ind));

        // --- Instantiate IndividualPrefab ---
        var go = Instantiate(
            individualPrefab,
            spawnPos,
            Quaternion.identity,
            individualsContainer
        );

        // --- Velikost ---
        go.transform.localScale = Vector3.one * individualScale;

        // --- Collider a info komponenta ---
        if (go.GetComponent<Collider>() == null)
            go.AddComponent<SphereCollider>();
        // Every live marker gets a collider (added if the prefab lacks one) and an IndividualInfo
        // pointing back to its Individual and this visualizer.
        go.AddComponent<IndividualInfo>().SetIndividualData(ind.Id, ind, this);
    }

    /// <summary>
    /// Maps domain coordinates to [-0.5, 0.5] and fitness to [0, 1] over the mesh's MinZ..MaxZ,
    /// scales both, then converts to world space through the mesh transform. Example with domain
    /// -5..5: x = 5 gives u = 0.5, x = 0 gives u = 0.
    /// </summary>
    Vector3 WorldPosition(Individual ind)
    {
        float min = functionPlotter.GetDomainMin();
        float max = functionPlotter.GetDomainMax();
        float u = (ind.Pos.x - min) / (max - min) - 0.5f;
        float v = (ind.Pos.y - min) / (max - min) - 0.5f;

        // Height comes from evaluating the current function again, not from the stored Fitness.
        float fzORIGINAL = functionPlotter.GetCurrentFunction()(ind.Pos.x, ind.Pos.y);

        float fz = functionPlotter.verticalScale *
            ((fzORIGINAL - meshGenerator.MinZ) / (meshGenerator.MaxZ - meshGenerator.MinZ));

        Vector3 localPos = new Vector3(u * functionPlotter.horizontalScale, fz, v * functionPlotter.horizontalScale);
        return functionPlotter.meshFilter.transform.TransformPoint(localPos);
    }

    /// <summary>
    /// Called for every displayed marker, so an individual carried into several generations
    /// collects one entry per distinct place.
    /// </summary>
    void RecordHistory(int id, Vector3 pos)
    {
        if (!positionHistory.ContainsKey(id))
            positionHistory[id] = new List<Vector3>();
        // Every display comes here, replays included; a place already recorded is not added again,
        // so a path keeps each place once, in the order the generations were first shown.
        if (!positionHistory[id].Contains(pos))
            positionHistory[id].Add(pos);
    }

    void ClearLinesAndMarkers()
    {
        foreach (var line in trajectoryLine)
            DestroyIfExists(line);
        foreach (var line in lineageLine)
            DestroyIfExists(line);

        trajectoryLine.Clear();
        lineageLine.Clear();

        foreach (var marker in lineageMarkers)
            DestroyIfExists(marker);
        lineageMarkers.Clear();
    }

    /// <summary>
    /// Walks Parent1 links from the individual back to an ancestor with no parent, so the list runs
    /// newest first. An id that cannot be found gives an empty list.
    /// </summary>
    void ExtractLineage(int id, out List<int> lineage)
    {
        lineage = new List<int>();
        // FindById returns the oldest occurrence, so an individual carried unchanged into later
        // generations is resolved in its first generation.
        var ind = FindById(id);
        while (ind != null)
        {
            lineage.Add(ind.Id);
            ind = (ind.Parent1 >= 0) ? FindById(ind.Parent1) : null;
        }
    }


    /// <summary>
    /// With all set, earlier lines and copies are kept, live markers stay visible and the list is
    /// not rebuilt, so calls for several individuals accumulate. An id of -1 removes the filter and
    /// shows the live markers again.
    /// </summary>
    public void ShowLineage(int id, bool all = false)
    {
        if (!all)
        {
            ClearLinesAndMarkers();
        }

        if (id >= 0)
        {
            ExtractLineage(id, out var lineage);
            // The list panel shows only these ids until the filter is cleared with -1, reset or
            // the "show all" button.
            lineageFilterIds = new HashSet<int>(lineage);

            if(!all)
            {
                foreach (Transform ind in individualsContainer)
                    ind.gameObject.SetActive(false);
            }

            // A new parent object per call, registered so ClearLinesAndMarkers can remove every
            // copy with it.
            var markerParent = new GameObject("LineageMarkers");
            lineageMarkers.Add(markerParent);
            foreach (var anid in lineageFilterIds)
            {
                if (positionHistory.TryGetValue(anid, out var history) && history.Count > 0)
                {
                    // The last recorded position is where the individual stood in the most
                    // recently displayed generation that contained it.
                    var latest = history.Last();
                    var go = Instantiate(
                        individualPrefab, 
                        latest, 
                        Quaternion.identity, 
                        markerParent.transform
                    );
                    go.transform.localScale = Vector3.one * individualScale;
                    // Copies have no IndividualInfo, and their collider is removed; only live
                    // markers keep one.
                    if (go.TryGetComponent(out Collider col))
                        Destroy(col);
                    var r = go.GetComponent<Renderer>();
                    // Reading material creates a per-object instance, which DestroyIfExists later
                    // destroys through sharedMaterial.
                    if (r != null) r.material.color = Color.cyan;
                }
            }

            DrawTrajectory(id);
            DrawLineageLine(id);
        }
        else
        {
            lineageFilterIds = null;
            foreach (Transform ind in individualsContainer)
                ind.gameObject.SetActive(true);
        }

        if (!all)
        {
            RefreshListPanel();
        }
    }

    // ==========================================================
    //   ShowLineage Utilities
    // ==========================================================

    /// <summary>
    /// Kreslí barevnu čáru pohybu daného jedince (především v jeho trajektorii)
    /// </summary>
    /// <param name="id"></param>
    void DrawTrajectory(int id)
    {
        // Draws the individual's recorded path through its distinct positions, in the order the
        // generations were first displayed.
        var child = new GameObject($"Traj_{id}");
        trajectoryLine.Add(child);

        var lr = child.AddComponent<LineRenderer>();
        // Expects an entry for id, which exists once the individual has been displayed at least
        // once.
        var arr = positionHistory[id].ToArray();
        lr.positionCount = arr.Length;
        lr.widthMultiplier = individualScale / 2;
        lr.SetPositions(arr);
        Color color = UnityEngine.Random.ColorHSV();
        lr.material = new Material(lineMaterial);
        lr.material.color = color;
    }

    /// <summary>
    /// Kreslí linku příbuzenských vztahů - jak ho zrodili od známého zrození
    /// </summary>
    /// <param name="id"></param>
    void DrawLineageLine(int id)
    {
        // One point per ancestor at its last recorded position, running from the individual back
        // to its oldest Parent1 ancestor.
        ExtractLineage(id, out var lineage);
        var points = new List<Vector3>();
        foreach (var anid in lineage)
            points.Add(positionHistory[anid].Last());

        var child = new GameObject($"Line_{id}");
        lineageLine.Add(child);

        var lr = child.AddComponent<LineRenderer>();
        lr.positionCount = points.Count;
        lr.widthMultiplier = individualScale / 2;
        lr.SetPositions(points.ToArray());
        Color color = new Color(UnityEngine.Random.value,
            UnityEngine.Random.value, UnityEngine.Random.value, 1.0f);
        // A new material per line, destroyed with the line object in DestroyIfExists.
        lr.material = new Material(Shader.Find("Unlit/Color"));
        lr.material.color = color;
    }

    /// <summary>
    /// Linear scan over every stored generation, oldest first; null when the id is absent.
    /// </summary>
    Individual FindById(int id)
    {
        foreach (var gen in generations)
            foreach (var ind in gen)
                if (ind.Id == id) return ind;
        return null;
    }

    /// <summary>
    /// Example in minimization with fitnesses 3, 1 and 2: 1 is returned. An empty population
    /// returns float.MaxValue, or float.MinValue in maximization.
    /// </summary>
    float GetBest(List<Individual> pop)
    {
        if (optimizationMode == OptimizationMode.Maximization)
        {
            // start from the lowest possible
            float maxFit = float.MinValue;
            foreach (var ind in pop)
            {
                if (ind.Fitness > maxFit)
                    maxFit = ind.Fitness;
            }
            return maxFit;
        }
        else
        {
            // start from the highest possible
            float minFit = float.MaxValue;
            foreach (var ind in pop)
            {
                if (ind.Fitness < minFit)
                    minFit = ind.Fitness;
            }
            return minFit;
        }
    }

    /// <summary>
    /// An empty population makes this 0/0, which is NaN.
    /// </summary>
    float GetAverage(List<Individual> pop)
    {
        float sum = 0f;
        pop.ForEach(i => sum += i.Fitness);
        return sum / pop.Count;
    }

    /// <summary>
    /// Reads the summary stored for the shown generation, so generationData must have an entry at
    /// currentGen.
    /// </summary>
    void UpdateInfoPanel()
    {
        var data = generationData[currentGen];
        infoText.text = $"Generation: {currentGen}\nBest: {data.bestFitness:F2}, Avg: {data.averageFitness:F2}";

        RefreshListPanel();
    }

    void ClearListPanel()
    {
        for (int i = listPanel.childCount - 1; i >= 0; i--)
            Destroy(listPanel.GetChild(i).gameObject);
    }

    /// <summary>
    /// With a filter active, slot 0 holds the "show all" button and the individuals start at slot
    /// 1; without one, they start at slot 0.
    /// </summary>
    void RefreshListPanel()
    {
        ClearListPanel();

        IEnumerable<int> idsToShow = GetIdsToShow();
        var idLookup = BuildIdLookup();

        // Sized for one extra slot in both cases, so there is room for the "show all" button when
        // it appears.
        ConfigureListPanelHeight(idsToShow.Count());

        int startIndex = 0;
        if (lineageFilterIds != null)
        {
            ShowAllButton();
            startIndex++;
        }

        PopulateListButtons(idsToShow, idLookup, ref startIndex);
    }
    
    // ----------------------
    // 1) ZISKÁME IDs K VYKRESLENÍ
    // ----------------------
    IEnumerable<int> GetIdsToShow()
    {
        // A filter is a HashSet, so its entries are listed in set order, which need not follow
        // lineage order.
        if (lineageFilterIds != null)
            return lineageFilterIds;
        else
            return generations[currentGen].Select(ind => ind.Id);
    }

    // -----------------------------------
    // 2) SESTAVÍME SLOVNÍK id ⇢ Individual
    // -----------------------------------
    Dictionary<int, Individual> BuildIdLookup() 
    {
        // An id may appear in several generations; its occurrence in the current generation is the
        // one shown, and the oldest one for ids not in it (a lineage's ancestors).
        var lookup = generations
            .SelectMany(genList => genList)
            .GroupBy(ind => ind.Id)
            .ToDictionary(g => g.Key, g => g.First());
        // Overrides the oldest occurrences with the shown generation's entries, so the current
        // values win for ids that appear there.
        foreach (var ind in generations[currentGen])
            lookup[ind.Id] = ind;
        return lookup;
    }

    // ---------------------------------------
    // 3) NASTAVÍME VÝŠKU SCROLLOVACÍHO PANELU TAK, ABY SE VEJDE VŠE + 1 PRO TLAČÍTKO "Zobrazit vše"
    // ---------------------------------------
    void ConfigureListPanelHeight(int entryCount)
    {
        // Example: a 30-unit button gives a 32-unit pitch, and 10 entries make the panel (10 + 1)
        // * 32 = 352 units tall.
        float buttonHeight = listButtonPrefab
                            .GetComponent<RectTransform>().rect.height + 2f;

        listPanel.sizeDelta = new Vector2(listPanel.sizeDelta.x,
                                          (entryCount + 1) * buttonHeight);
    }

    // --------------------------------------------------
    // 4) Postaví jednotlivá tlačítka pro každý Individual
    // --------------------------------------------------
    void PopulateListButtons(IEnumerable<int>      idsToShow,
                            Dictionary<int, Individual> lookup,
                            ref int                 startIndex)
    {
        // Same pitch as ConfigureListPanelHeight, so the rows fill the height set there.
        float buttonHeight = listButtonPrefab
                             .GetComponent<RectTransform>().rect.height + 2f;

        int idx = startIndex;
        foreach (int id in idsToShow)
        {
            // Ids without a stored individual are skipped without leaving a gap, because idx only
            // advances when a button is made.
            if (!lookup.TryGetValue(id, out var ind))
                continue;

            Button btn = Instantiate(listButtonPrefab, listPanel);
            PositionButton(btn.GetComponent<RectTransform>(), idx, buttonHeight);
            SetButtonLabelAndAction(btn, ind);

            idx++;
        }
    }

    void PositionButton(RectTransform rt, int index, float buttonHeight)
    {
        // Measured down from the panel's top half-height. Example with height 352 and pitch 32:
        // index 0 sits at 176 - 16 = 160 and index 1 at 128.
        float y = -(index * buttonHeight)
                + listPanel.rect.height / 2f
                - buttonHeight / 2f;
        rt.anchoredPosition = new Vector2(0, y);
    }

    /// <summary>
    /// Nastaví text každého tlačítka s jedincem a zařídí, aby při kliknutí
    /// se zobrazila jeho lineage.
    /// </summary>
    /// <param name="btn">Tlačítko, které chceme nastavit</param>
    /// <param name="ind">Odpovídající jedinec (Individual)</param>
    void SetButtonLabelAndAction(Button btn, Individual ind)
    {
        // Nastavení textu tlačítka
        btn.GetComponentInChildren<TMP_Text>().text =
            $"ID:{ind.Id}  x:{ind.Pos.x:F2}  y:{ind.Pos.y:F2}  fit:{ind.Fitness:F2}";

        // Zavření do lambda - dočasně uložíme ID pro onClick
        int capturedId = ind.Id;
        // Clicking a row clears earlier drawings and shows only that individual's lineage.
        btn.onClick.AddListener(() => ShowLineage(capturedId));
    }

    /// <summary>
    /// Placed in slot 0 with the same formula PositionButton uses for index 0.
    /// </summary>
    void ShowAllButton()
    {
        float buttonHeight = listButtonPrefab
                            .GetComponent<RectTransform>().rect.height + 2f;

        Button btn = Instantiate(listButtonPrefab, listPanel);
        btn.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, listPanel.rect.height / 2f - (buttonHeight) / 2f);

        btn.GetComponentInChildren<TMP_Text>().text = "Zobrazit všechny";
        // -1 clears the filter and shows every live marker again.
        btn.onClick.AddListener(() => ShowLineage(-1));
    }
    /// <summary>
    /// Unity's bool test on a GameObject also fails for objects already destroyed, so repeated
    /// clears are harmless.
    /// </summary>
    void DestroyIfExists(GameObject go)
    {
        if (go)
        {
            // Lines and cyan copies carry materials of their own, which go with them.
            foreach (var r in go.GetComponentsInChildren<Renderer>())
                Destroy(r.sharedMaterial);
            Destroy(go);
        }
    }

    /// <summary>
    /// Goes from the last child to the first, so the remaining indices stay valid while children
    /// are removed immediately.
    /// </summary>
    void ClearChildren(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
            DestroyImmediate(parent.GetChild(i).gameObject);
    }

    /// <summary>
    /// Stamps the entry with currentGen at the moment of the call, so callers set currentGen to the
    /// new generation first.
    /// </summary>
    void RecordGenerationData(List<Individual> pop)
    {
        float best = GetBest(pop);
        float avg = GetAverage(pop);
        generationData.Add(new GenerationData
        {
            generationNumber = currentGen,
            bestFitness = best,
            averageFitness = avg
        });
    }

    /// <summary>
    /// Dynamické renderování jednotlivých parametrů vybraného algoritmu
    /// </summary>
    void RefreshParameterUI()
    {

        // PSO keeps state in its asset, so it is cleared on every refresh
        if (GetSelectedAlgorithm() is ParticleSwarmOptimization pso)
            pso.ForceClearState(loggerType);

        // 1) Remove previous rows before creating new
        foreach (Transform child in parametersContainer)
            Destroy(child.gameObject);

        // 2) Get algorithm assets by index
        int algorithmIndex = algorithmDropdown.value;
        // If not in range, return
        if (algorithmIndex < 0 || algorithmIndex >= algorithmAssets.Count)
            return;

        // The same object the algorithm runs on, so edits made in these rows apply from the next
        // computed generation.
        var asset = algorithmAssets[algorithmIndex];        // zjisti si asset pro správnej algoritmus

        // 3) Reflection: get all public + serialized private fields (int/float/bool/string)
        BuildParameterRows(asset);
    }
    /// <summary>
    /// Takes public instance fields, including inherited ones, plus private fields marked
    /// SerializeField; private fields declared on base classes are not returned by GetFields.
    /// </summary>
    void BuildParameterRows(ScriptableObject asset)
    {
        // a) Get all public + serialized private fields via reflection
        var flags = BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.Instance;
        var fields = asset.GetType()
                          .GetFields(flags)
                          .Where(f =>
                              f.IsPublic ||
                              f.GetCustomAttribute<SerializeField>() != null
                          )
                          .ToList();

        // Every row gets an equal share of the container width, so the count fixes each row's
        // width.
        int count = fields.Count;

        // b) Create a row for each found attribute
        for (int i = 0; i < count; i++)
        {
            var fi = fields[i];

            // i) create instance prefabu
            var row = Instantiate(parameterRowPrefab, parametersContainer);

            // ii) set up default generated RectTransform
            LayoutRow(row, i, count);

            // iii) setup prefab components - reference
            var labelText = row.transform.Find("Label")?.GetComponent<TMP_Text>();
            var inputField = row.transform.Find("Input")?.GetComponent<TMP_InputField>();


            // iv) set up Label a Input
            if (labelText == null || inputField == null)
            {
                // The destroyed row's slice of width stays empty because the layout was already
                // computed with the full count.
                Debug.LogWarning("Prefab ParameterRow musí mít děti 'Label' a 'Input'.");
                Destroy(row);
                continue;
            }

            // v) set up label text (name of attribute)
            labelText.text = fi.Name;
            // vi) set up content of input field from fi
            inputField.text = fi.GetValue(asset)?.ToString() ?? "";

            // vii) setup listener for each input field
            inputField.onEndEdit.AddListener(str =>
                OnParameterEndEdit(str, fi, asset, inputField)
            );
        }
    }
    /// <summary>
    /// Places rows side by side: index 1 of 4 spans anchors 0.25 to 0.5 horizontally and the full
    /// height, with zero offsets.
    /// </summary>
    void LayoutRow(GameObject row, int index, int total)
    {
        var rt = row.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2((float)index / total, 0f);
        rt.anchorMax = new Vector2((float)(index + 1) / total, 1f);
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }
    /// <summary>
    /// Parses the text by field type and writes it into the asset with reflection; on any exception
    /// the field keeps its old value and the input turns red.
    /// </summary>
    void OnParameterEndEdit(
        string raw,
        FieldInfo fi,
        ScriptableObject asset,
        TMP_InputField input
    )
    {
        // zjistí se text od uživatele a nastaví se na asset
        // + healthcheck pokud je correct input
        bool ok = true;
        // Fields of other types get the raw string, and SetValue throws for types that cannot hold
        // a string, which is reported as a failed edit.
        object val = null;
        try
        {
            // Both '.' and ',' are taken as the decimal separator, whatever the culture.
            if (fi.FieldType == typeof(float))
                val = float.Parse(raw.Replace(',', '.'), CultureInfo.InvariantCulture);
            else if (fi.FieldType == typeof(int))
                val = int.Parse(raw);
            else if (fi.FieldType == typeof(bool))
                val = bool.Parse(raw);
            else
                val = raw;
            // Writes straight into the asset object, so the value is kept even when the row is
            // rebuilt.
            fi.SetValue(asset, val);
        }
        catch
        {
            // Catches both parse errors and SetValue errors, leaving the asset unchanged.
            ok = false;
        }

        // Tint red when parse fails, white when OK
        var bg = input.GetComponent<UnityEngine.UI.Image>();
        if (bg != null)
            bg.color = ok ? Color.white : new Color(1f, 0.6f, 0.6f);

        // Pull the parsed value back into the UI
        if (ok)
            input.text = val.ToString();
    }


    // ==========================================================
    // Manage generation runtime using buttons/toggles
    // ==========================================================

    void StartAutoplay()
    {
        // Guarded by the handle, so repeated Start clicks never start a second loop.
        if (autoplay == null)
            autoplay = StartCoroutine(Autoplay());
    }
    void StopAutoplay()
    {
        // Also called from NextGeneration when termination is reached, which ends a running
        // Autoplay loop.
        if (autoplay != null) StopCoroutine(autoplay);
        autoplay = null;
    }
    /// <summary>
    /// Steps first and then waits, so starting autoplay advances one generation at once; the delay
    /// is read from the slider on every pass.
    /// </summary>
    IEnumerator Autoplay()
    {
        while (true)
        {
            NextGeneration();
            yield return new WaitForSeconds((1f - speedSlider.value) * maxDelay);
        }
    }

    public void SaveJson(string path)
    {
        // Stores the texts of the selected algorithm and function so LoadJson can reselect them by
        // name.
        Export.SaveJson(
            path: path,
            generations: generations,
            generationData: generationData,
            positionHistory: positionHistory,
            algorithmName: algorithmDropdown.options[algorithmDropdown.value].text,
            functionName: functionPlotter.functionDropdown.options[functionPlotter.functionDropdown.value].text
        );
    }
    public void LoadJson(string path)
    {
        (string algoName,
        string funName,
        List<List<Individual>> gens,
        List<GenerationData> genData,
        Dictionary<int, List<Vector3>> posHist)
            = Export.LoadJson(path);

        // The dropdowns are switched first, so their listeners have already run before
        // ResetEvolution inside ApplyLoadedState builds and then discards a random generation.
        ApplyDropdownSelection(algoName, funName);
        ApplyLoadedState(gens, genData, posHist);

        Debug.Log("Data loaded from JSON: " + path + ", algorithm: " + algoName);
    }

    void ApplyDropdownSelection(string algoName, string funName)
    {
        int algoIndex = algorithmDropdown.options
            .FindIndex(opt => string.Equals(opt.text, algoName,
                                   StringComparison.OrdinalIgnoreCase));
        if (algoIndex >= 0)
        {
            algorithmDropdown.value = algoIndex;
            // Invoked explicitly because setting value fires the event only when the index
            // changes; a changed index may therefore run the listener twice.
            algorithmDropdown.onValueChanged.Invoke(algoIndex);
        }
        else
            Debug.LogWarning("Loaded algorithm '" + algoName + "' not found in dropdown.");

        int funIndex = functionPlotter.functionDropdown.options
            .FindIndex(opt => string.Equals(opt.text, funName,
                                StringComparison.OrdinalIgnoreCase));
        if (funIndex >= 0)
        {
            functionPlotter.functionDropdown.value = funIndex;
            functionPlotter.functionDropdown.onValueChanged.Invoke(funIndex);
        }
        else
            Debug.LogWarning("Loaded function '" + funName + "' not found in dropdown.");
    }

    void ApplyLoadedState(List<List<Individual>> gens, List<GenerationData> genData, Dictionary<int, List<Vector3>> posHist)
    {
        // Clears the display, graph, counters and PSO state before the loaded lists replace the
        // stored ones.
        ResetEvolution();
        // The loaded lists are used as they are, without copying.
        generations = gens;
        generationData = genData;
        positionHistory = posHist;

        fitnessGraph.Reset();
        RebuildGraph(genData);

        // The counter continues after the largest loaded id, so new individuals cannot reuse a
        // loaded id.
        nextId = generations.SelectMany(g => g).Max(ind => ind.Id) + 1;

        // Opens on the newest loaded generation; stepping forward from it computes new generations
        // with the reselected algorithm.
        currentGen = generations.Count - 1;
        DisplayCurrentGeneration();
        UpdateInfoPanel();
    }

    /// <summary>
    /// Turning it on draws every shown individual's lineage at once on top of the live markers;
    /// turning it off clears all drawings and the filter.
    /// </summary>
    public void OnShowAllTrajectoriesToggled(bool isOn)
    {
        isShowingAllTrajectories = isOn;
        if (!isOn)
            ShowLineage(-1);
        else
            foreach (var ind in generations[currentGen])
                ShowLineage(ind.Id, true);
    }
    /// <summary>
    /// Flips the state and mirrors it in historyToggle, then draws or clears as
    /// OnShowAllTrajectoriesToggled does.
    /// </summary>
    public void ToggleShowHistory()
    {
        isShowingAllTrajectories = !isShowingAllTrajectories;
        historyToggle.isOn = isShowingAllTrajectories;
        if (!isShowingAllTrajectories)
            ShowLineage(-1);
        else
            foreach (var ind in generations[currentGen])
                ShowLineage(ind.Id, true);
    }
}
