/*
 * One generation of differential evolution on 2-D positions. For each individual, a mutant is
 * built from three other randomly chosen individuals, mixed coordinate-wise into the target,
 * clamped to the square domain, evaluated, and kept only if strictly better. The output has the
 * same count and order as the input; each entry is a new Individual with Id -1, and the old Id is
 * passed along in the parent slot.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DifferentialEvolution", menuName = "Evolution/DifferentialEvolution")]
public class DifferentialEvolution : ScriptableObject, IEvolutionAlgorithm
{
    /// <summary>
    /// F weights the difference vector in the mutant; CR is the per-coordinate chance of taking the
    /// mutant's value.
    /// </summary>
    [SerializeField] private float F = 0.8f;
    [SerializeField] private float CR = 0.9f;

    public List<EvolutionVisualizer.Individual> ComputeNextGeneration(
        List<EvolutionVisualizer.Individual> pop,
        System.Func<float, float, float> eval,
        float dmin, float dmax,
        int size, float mrange, bool maximize, Logger.LoggerType type)
    {
        Logger.Instance.Add(type, $"---------------------");
        Logger.Instance.Add(type, $"DE");
        Logger.Instance.Add(type, $"F: {F}");
        Logger.Instance.Add(type, $"CR: {CR}");

        int n = pop.Count;
        var newPop = new List<EvolutionVisualizer.Individual>(n);

        for (int i = 0; i < n; i++)
        {
            // pick a,b,c distinct
            int a = Random.Range(0, n);
            while (a == i) a = Random.Range(0, n);
            // These picks need at least four individuals; with fewer, no index distinct from i, a
            // and b exists and the loop never ends.
            int b; do { b = Random.Range(0, n); } while (b == i || b == a);
            int c; do { c = Random.Range(0, n); } while (c == i || c == a || c == b);

            // mutant vector
            Vector2 y = pop[a].Pos + F * (pop[b].Pos - pop[c].Pos);

            // target vector
            Vector2 x = pop[i].Pos;

            // binomial crossover
            Vector2 trial = x;
            // Each coordinate is chosen independently, so with CR 0.9 the trial equals the target
            // with probability 0.01 and is re-evaluated at the same point.
            if (Random.value < CR) trial.x = y.x;
            if (Random.value < CR) trial.y = y.y;

            // clamp to search domain
            trial.x = Mathf.Clamp(trial.x, dmin, dmax);
            trial.y = Mathf.Clamp(trial.y, dmin, dmax);

            float f = eval(trial.x, trial.y);

            var old = pop[i];
            // Ties keep the old position and fitness.
            bool better = maximize ? f > old.Fitness : f < old.Fitness;

            // selection: replace if better (greedy)
            newPop.Add(new EvolutionVisualizer.Individual(-1, better ? trial : old.Pos, better ? f : old.Fitness, old.Generation + 1, old.Id, -1));
        }

        return newPop;
    }
}
