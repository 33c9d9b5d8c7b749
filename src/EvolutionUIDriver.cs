/*
 * Binds a settings panel of dropdowns, sliders and a text field to an EvolutionVisualizer's public
 * fields, so each control edit is written straight into that object. Start fills the dropdown
 * options, attaches the listeners, then copies the current settings into the controls. Options
 * must exist before SyncUI sets dropdown indices, and because listeners are attached first, any
 * control whose value changes during sync runs its handler and writes the same setting back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EvolutionUIDriver : MonoBehaviour
{
    [Header("Dropdowns")]
    public TMP_Dropdown optimizationDropdown;
    public TMP_Dropdown terminationDropdown;

    [Header("Sliders & Fields")]
    public Slider populationSlider;
    public TMP_Text populationValueText;
    public Slider mutationRangeSlider;
    public TMP_Text mutationRangeValueText;
    public Slider iterationsSlider;
    public TMP_Text iterationsValueText;
    public TMP_InputField fitnessThresholdInput;
    public GameObject fitnessThresholdPanel;

    [Header("Settings Object")]
    public EvolutionVisualizer settings;

    private void Start()
    {
        PopulateDropdowns();
        BindUIEvents();
        SyncUI();
    }

    #region UI Setup
    /// <summary>
    /// Options are replaced at startup, so any entries set in the Inspector are discarded; the
    /// captions are refreshed here, as SyncUI setting an unchanged value does not refresh them.
    /// </summary>
    private void PopulateDropdowns()
    {
        optimizationDropdown.options.Clear();
        optimizationDropdown.options.Add(new TMP_Dropdown.OptionData("Minimize"));
        optimizationDropdown.options.Add(new TMP_Dropdown.OptionData("Maximize"));

        terminationDropdown.options.Clear();
        terminationDropdown.options.Add(new TMP_Dropdown.OptionData("Max Generations"));
        terminationDropdown.options.Add(new TMP_Dropdown.OptionData("Fitness Threshold"));
        optimizationDropdown.RefreshShownValue();
        terminationDropdown.RefreshShownValue();
    }

    private void BindUIEvents()
    {
        optimizationDropdown.onValueChanged.AddListener(OnOptimizationModeChanged);
        terminationDropdown.onValueChanged.AddListener(OnTerminationModeChanged);

        populationSlider.onValueChanged.AddListener(v => {
            // The cast drops the fraction, so a slider value of 12.7 is stored as 12.
            settings.populationSize = (int)v;
            populationValueText.text = v.ToString("0");
        });

        mutationRangeSlider.onValueChanged.AddListener(v => {
            settings.mutationRange = v;
            mutationRangeValueText.text = v.ToString("0.00");
        });

        iterationsSlider.onValueChanged.AddListener(v => {
            settings.maxGenerations = (int)v;
            iterationsValueText.text = v.ToString("0");
        });

        // onEndEdit fires once editing finishes, not on each keystroke, so partial input such as
        // "-" is never parsed mid-typing.
        fitnessThresholdInput.onEndEdit.AddListener(OnFitnessThresholdEdited);
    }
    #endregion

    #region Event Handlers
    private void OnFitnessThresholdEdited(string input)
    {
        // On a failed parse the previous threshold is kept; the field is then rewritten either
        // way, so "abc" reverts to the old value and "3.14159" shows "3.14" while the stored value
        // keeps full precision.
        if (float.TryParse(input, out float val))
        {
            settings.fitnessThreshold = val;
        }
        fitnessThresholdInput.text = settings.fitnessThreshold.ToString("0.00");
    }

    private void OnOptimizationModeChanged(int index)
    {
        // The index is cast directly, so the option order in PopulateDropdowns must match the
        // enum's underlying values.
        settings.optimizationMode = (EvolutionVisualizer.OptimizationMode)index;
    }

    private void OnTerminationModeChanged(int index)
    {
        settings.terminationMode = (EvolutionVisualizer.TerminationMode)index;

        // Show or hide the fitness threshold panel based on selection
        bool showThreshold = (settings.terminationMode == EvolutionVisualizer.TerminationMode.FitnessThreshold);
        fitnessThresholdPanel.SetActive(showThreshold);
    }
    #endregion

    #region State Sync
    private void SyncUI()
    {
        // Sync Dropdowns
        optimizationDropdown.value = (int)settings.optimizationMode;
        terminationDropdown.value = (int)settings.terminationMode;

        // Sync Conditional Panel
        fitnessThresholdPanel.SetActive(settings.terminationMode == EvolutionVisualizer.TerminationMode.FitnessThreshold);

        // Sync Sliders
        populationSlider.value = settings.populationSize;
        mutationRangeSlider.value = settings.mutationRange;
        iterationsSlider.value = settings.maxGenerations;

        // Sync Text Fields
        populationValueText.text = settings.populationSize.ToString();
        // Labels are written here as well, since the slider listeners run only when a value
        // actually changes.
        mutationRangeValueText.text = settings.mutationRange.ToString("0.00");
        iterationsValueText.text = settings.maxGenerations.ToString();
        fitnessThresholdInput.text = settings.fitnessThreshold.ToString("0.00");
    }
    #endregion
}
