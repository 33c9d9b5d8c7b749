/*
 * One generation of a real-coded genetic algorithm. The best individual is carried over as an
 * elite. Children are then made from two tournament winners, by blend crossover or by copying one
 * parent, sometimes mutated by a uniform offset, clamped and evaluated, until populationSize is
 * reached. The input list must not be empty, since the elite search and the generation number read
 * its first entry.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "GeneticAlgorithm", menuName = "Evolution/GeneticAlgorithm")]
public class GeneticAlgorithm : ScriptableObject, IEvolutionAlgorithm
{
    [SerializeField, Range(0f, 1f)] private float crossoverRate = 0.8f;
    [SerializeField, Range(0f, 1f)] private float mutationProbability = 0.1f;

    public List<EvolutionVisualizer.Individual> ComputeNextGeneration(
        List<EvolutionVisualizer.Individual> currentPopulation,
        System.Func<float, float, float> evaluation,
        float domainMin, float domainMax,
        int populationSize, float mutationRange, bool maximizeFitness, Logger.LoggerType type)
    {
        var newPopulation = new List<EvolutionVisualizer.Individual>();
        Logger.Instance.Add(type, $"---------------------");
        Logger.Instance.Add(type, $"GA");
        Logger.Instance.Add(type, $"Crossover rate: {crossoverRate}");
        Logger.Instance.Add(type, $"Mutation Probability: {mutationProbability}");

        var best = GetBestIndividual(currentPopulation, maximizeFitness);
        // The elite keeps its Id and is linked to its own first parent when it has one (Parent1 ≥
        // 0), otherwise to itself.
        newPopulation.Add(new EvolutionVisualizer.Individual(best.Id, best.Pos, best.Fitness, best.Generation + 1, best.Parent1 >= 0 ? best.Parent1 : best.Id, -1));

        // With populationSize 0 or 1, only the elite is returned.
        while (newPopulation.Count < populationSize)
        {
            var parent1 = TournamentSelection(currentPopulation, 3, maximizeFitness);
            var parent2 = TournamentSelection(currentPopulation, 3, maximizeFitness);

            Vector2 childPos;
            if (Random.value < crossoverRate)
            {
                var α = Random.value;
                // Blend crossover: α in [0,1] places the child on the segment between the parents;
                // for example, α 0.25 between (0,0) and (4,8) gives (3,6).
                childPos = α * parent1.Pos + (1f - α) * parent2.Pos;
            }
            else
            {
                // Without crossover the child copies one parent, chosen with equal odds.
                childPos = (Random.value < 0.5f) ? parent1.Pos : parent2.Pos;
            }

            if (Random.value < mutationProbability)
            {
                float mx = Random.Range(-mutationRange, mutationRange);
                float my = Random.Range(-mutationRange, mutationRange);
                childPos += new Vector2(mx, my);
            }

            childPos.x = Mathf.Clamp(childPos.x, domainMin, domainMax);
            childPos.y = Mathf.Clamp(childPos.y, domainMin, domainMax);
            float childFitness = evaluation(childPos.x, childPos.y);

            // Children take their generation number from the first input entry, not from their
            // parents.
            newPopulation.Add(new EvolutionVisualizer.Individual(-1, childPos, childFitness, currentPopulation[0].Generation + 1, parent1.Id, parent2.Id));
        }

        return newPopulation;
    }

    /// <summary>
    /// Draws size entries with replacement, so one individual can be drawn more than once; ties
    /// keep the earlier draw.
    /// </summary>
    private EvolutionVisualizer.Individual TournamentSelection(List<EvolutionVisualizer.Individual> pop, int size, bool maximize)
    {
        EvolutionVisualizer.Individual best = null;
        for (int i = 0; i < size; i++)
        {
            var candidate = pop[Random.Range(0, pop.Count)];
            if (best == null || IsBetter(candidate.Fitness, best.Fitness, maximize))
                best = candidate;
        }
        return best;
    }

    private EvolutionVisualizer.Individual GetBestIndividual(List<EvolutionVisualizer.Individual> pop, bool maximize)
    {
        var best = pop[0];
        foreach (var ind in pop)
            if (IsBetter(ind.Fitness, best.Fitness, maximize))
                best = ind;
        return best;
    }

    /// <summary>
    /// Strict comparison, so equal fitness never counts as better.
    /// </summary>
    private bool IsBetter(float cand, float best, bool maximize)
    {
        return maximize ? cand > best : cand < best;
    }
}
