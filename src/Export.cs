/*
 * Saves a run of the evolution visualizer as JSON in a file and loads it back. JsonUtility does
 * not write dictionaries or nested lists directly, so SaveJson first maps the generations, the
 * per-generation fitness statistics and the per-id position history into the [Serializable]
 * classes below, then writes pretty-printed JSON. LoadJson reads and parses the file into AllData
 * and maps each part back to runtime types, putting generations and statistics in ascending
 * generation order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

/// <summary>
/// Keeps a Vector3 as three public fields so JsonUtility writes them, and ToVector3 rebuilds the
/// same values.
/// </summary>
[Serializable] public struct Vector3Serializable { public float x; public float y; public float z; public Vector3Serializable(Vector3 v) { x = v.x; y = v.y; z = v.z; } public Vector3 ToVector3() { return new Vector3(x, y, z); } }
[Serializable] public class IndividualSerializable { public int Id; public int Generation; public Vector3Serializable Pos; public float Fitness; public int Parent1; public int Parent2; }
[Serializable] public class GenerationDataSerializable { public int generationNumber; public float bestFitness; public float averageFitness; }
/// <summary>
/// Wraps one generation's list of individuals so that the list of generations can be serialized as
/// a list of objects.
/// </summary>
[Serializable] public class GenerationGroup { public int Generation; public List<IndividualSerializable> Individuals; }
/// <summary>
/// One position-history entry: the key and value of one dictionary pair, with the individual's id
/// as the key.
/// </summary>
[Serializable] public class PositionEntry { public int Id; public List<Vector3Serializable> Positions; }
[Serializable] public class AllData { public string AlgorithmName; public string FunctionName; public List<GenerationGroup> Generations; public List<GenerationDataSerializable> GenerationData; public List<PositionEntry> PositionHistory; }

public static class Export
{
    public static void SaveJson(string path, List<List<EvolutionVisualizer.Individual>> generations, List<EvolutionVisualizer.GenerationData> generationData, Dictionary<int, List<Vector3>> positionHistory, string algorithmName, string functionName)
    {
        AllData dataObject = CreateAllDataDTO(algorithmName, functionName, generations, generationData, positionHistory);
        string json = JsonUtility.ToJson(dataObject, prettyPrint: true);
        File.WriteAllText(path, json);
        Debug.Log($"Data successfully saved to: {path}");
    }

    public static (string algoName, string funcName, List<List<EvolutionVisualizer.Individual>> generations, List<EvolutionVisualizer.GenerationData> generationData, Dictionary<int, List<Vector3>> positionHistory) LoadJson(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogError($"LoadJson failed: file not found at {path}");
            // A missing file gives a tuple of five nulls rather than an exception, so callers must
            // check the result before they use it.
            return (null, null, null, null, null);
        }

        string json = File.ReadAllText(path);
        AllData dataObject = JsonUtility.FromJson<AllData>(json);

        var generations = MapGenerations(dataObject.Generations);
        var generationData = MapGenerationData(dataObject.GenerationData);
        var positionHistory = MapPositionHistory(dataObject.PositionHistory);

        Debug.Log($"Data successfully loaded from: {path}");
        return (dataObject.AlgorithmName, dataObject.FunctionName, generations, generationData, positionHistory);
    }

    private static AllData CreateAllDataDTO(string algorithmName, string functionName,
        List<List<EvolutionVisualizer.Individual>> generations, List<EvolutionVisualizer.GenerationData> generationData, Dictionary<int, List<Vector3>> positionHistory)
    {
        // Each Select takes a method group, so each generation list, each statistics entry and
        // each dictionary pair becomes one DTO, in enumeration order.
        return new AllData
        {
            AlgorithmName = algorithmName,
            FunctionName = functionName,
            Generations = generations.Select(CreateGenerationGroup).ToList(),
            GenerationData = generationData.Select(CreateGenerationDataDTO).ToList(),
            PositionHistory = positionHistory.Select(CreatePositionEntry).ToList()
        };
    }
    /// <summary>
    /// The group's number comes from the first individual, so every generation list passed in must
    /// hold at least one individual.
    /// </summary>
    private static GenerationGroup CreateGenerationGroup(List<EvolutionVisualizer.Individual> genList)
    {
        return new GenerationGroup
        {
            Generation = genList[0].Generation,
            Individuals = genList.Select(ind => new IndividualSerializable
            {
                Id = ind.Id,
                Generation = ind.Generation,
                Pos = new Vector3Serializable(new Vector3(ind.Pos.x, ind.Pos.y, 0f)),
                Fitness = ind.Fitness,
                Parent1 = ind.Parent1,
                Parent2 = ind.Parent2
            })
            .ToList()
        };
    }

    private static GenerationDataSerializable CreateGenerationDataDTO(EvolutionVisualizer.GenerationData gd) =>
        new GenerationDataSerializable { generationNumber = gd.generationNumber, bestFitness = gd.bestFitness, averageFitness = gd.averageFitness };

    private static PositionEntry CreatePositionEntry(KeyValuePair<int, List<Vector3>> kvp) =>
        new PositionEntry { Id = kvp.Key, Positions = kvp.Value.Select(v => new Vector3Serializable(v)).ToList() };

    private static List<List<EvolutionVisualizer.Individual>> MapGenerations(List<GenerationGroup> groups)
    {
        // Groups are sorted by generation number before mapping, so the outer list comes out in
        // ascending order whatever the file's order, and each stored z is dropped when rebuilding
        // the Vector2.
        return groups.OrderBy(g => g.Generation).Select(g => g.Individuals
            .Select(si => new EvolutionVisualizer.Individual(si.Id, new Vector2(si.Pos.x, si.Pos.y), si.Fitness, si.Generation, si.Parent1, si.Parent2)).ToList()).ToList();
    }

    private static List<EvolutionVisualizer.GenerationData> MapGenerationData(List<GenerationDataSerializable> data) =>
        data.OrderBy(d => d.generationNumber).Select(d => new EvolutionVisualizer.GenerationData { generationNumber = d.generationNumber, bestFitness = d.bestFitness, averageFitness = d.averageFitness }).ToList();

    /// <summary>
    /// ToDictionary throws on a repeated Id, so every entry in the file must have a distinct id.
    /// </summary>
    private static Dictionary<int, List<Vector3>> MapPositionHistory(List<PositionEntry> entries) =>
        entries.ToDictionary(e => e.Id, e => e.Positions.Select(p => p.ToVector3()).ToList());
}
