/*
 * Sits on an individual's clickable object and holds the data and visualizer given by
 * SetIndividualData. On a mouse click it asks the visualizer to show that individual's lineage,
 * then logs the individual's id, position, fitness and generation.
 */
using UnityEngine;

public class IndividualInfo : MonoBehaviour
{
    [Header("References")]
    private EvolutionVisualizer.Individual individualData;
    private int individualId;
    private EvolutionVisualizer parentVisualizer;

    [Header("Read-Only Properties")]
    public int IndividualId => individualId;
    public float Fitness => individualData.Fitness;
    public float PositionX => individualData.Pos.x;
    public float PositionY => individualData.Pos.y;
    
    public void SetIndividualData(int id, EvolutionVisualizer.Individual data, EvolutionVisualizer visualizer)
    {
        individualId = id;
        individualData = data;
        parentVisualizer = visualizer;
    }
    
    private void OnMouseDown()
    {
        ShowLineage();
        LogIndividualInfo();
    }
    
    private void ShowLineage()
    {
        // With no visualizer set, a click only logs the individual and draws no lineage.
        parentVisualizer?.ShowLineage(individualId, false);
    }
    
    private void LogIndividualInfo()
    {
        Debug.Log($"Individual clicked: ID={individualId}, Position=({PositionX}, {PositionY}), Fitness={Fitness}, Generation={individualData.Generation}");
    }
}
