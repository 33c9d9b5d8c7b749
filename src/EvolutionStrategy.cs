/*
 * One generation of an evolution strategy in which parents and children compete together. Every
 * parent spawns offspringPerParent children by uniform random offsets of up to mutationRange per
 * axis, clamped to the domain. The merged list is sorted best-first and cut to populationSize; for
 * example, 10 parents with 5 children each give 60 candidates, and the best 10 survive.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "EvolutionStrategy", menuName = "Evolution/EvolutionStrategy")]
public class EvolutionStrategy : ScriptableObject, IEvolutionAlgorithm
{
    [SerializeField] private int offspringPerParent = 5;

    public List<EvolutionVisualizer.Individual> ComputeNextGeneration(
        List<EvolutionVisualizer.Individual> currentPopulation,
        System.Func<float, float, float> evaluation,
        float domainMin, float domainMax,
        int populationSize, float mutationRange, bool maximizeFitness, Logger.LoggerType type)
    {
        Logger.Instance.Add(type, $"---------------------");
        Logger.Instance.Add(type, $"ES");
        Logger.Instance.Add(type, $"Offspring per parent: {offspringPerParent}");
        // Surviving parents are copied unchanged, so they keep their Id and their old Generation
        // value.
        var newPopulation = new List<EvolutionVisualizer.Individual>(currentPopulation);

        foreach (var parent in currentPopulation)
        {
            for (int i = 0; i < offspringPerParent; i++)
            {
                float mx = Random.Range(-mutationRange, mutationRange);
                float my = Random.Range(-mutationRange, mutationRange);
                var pos = new Vector2(parent.Pos.x + mx, parent.Pos.y + my);
                pos.x = Mathf.Clamp(pos.x, domainMin, domainMax);
                pos.y = Mathf.Clamp(pos.y, domainMin, domainMax);
                float fit = evaluation(pos.x, pos.y);

                newPopulation.Add(new EvolutionVisualizer.Individual(-1, pos, fit, parent.Generation + 1, parent.Id, -1));
            }
        }

        // The sort direction flips with maximizeFitness so the best entry always comes first.
        newPopulation.Sort((a, b) =>
            maximizeFitness ? b.Fitness.CompareTo(a.Fitness) : a.Fitness.CompareTo(b.Fitness)
        );

        // Min covers a populationSize larger than the candidate count.
        return newPopulation.GetRange(0, Mathf.Min(populationSize, newPopulation.Count));
    }
}
