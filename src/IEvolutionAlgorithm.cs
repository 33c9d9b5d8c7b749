using System.Collections.Generic;

/// <summary>
/// One breeding step, shared by the algorithm assets that EvolutionVisualizer picks from its dropdown.
/// </summary>
public interface IEvolutionAlgorithm
{
    List<EvolutionVisualizer.Individual> ComputeNextGeneration(
        List<EvolutionVisualizer.Individual> currentPopulation,
        System.Func<float, float, float> evaluation,
        float domainMin, float domainMax,
        int populationSize, float mutationRange, bool maximizeFitness, Logger.LoggerType type);
}
