using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SOMAAlgorithm", menuName = "Evolution/SOMAAlgorithm")]
public class SOMAAlgorithm : ScriptableObject, IEvolutionAlgorithm
{
    [SerializeField] private float pathLength = 3f;
    [SerializeField] private float stepSize = 0.11f;

    public List<EvolutionVisualizer.Individual> ComputeNextGeneration(
        List<EvolutionVisualizer.Individual> pop,
        System.Func<float, float, float> eval,
        float dmin, float dmax,
        int size, float mrange, bool maximize, Logger.LoggerType type)
    {
        Logger.Instance.Add(type, $"---------------------");
        Logger.Instance.Add(type, $"SOMA");
        Logger.Instance.Add(type, $"PathLenhth: {pathLength}");
        Logger.Instance.Add(type, $"Stepsize: {stepSize}");
        // 1) find the adaptively best (“leader”)
        EvolutionVisualizer.Individual leader = pop[0];
        foreach (var ind in pop)
            if (maximize ? ind.Fitness > leader.Fitness : ind.Fitness < leader.Fitness)
                leader = ind;

        var next = new List<EvolutionVisualizer.Individual>(pop.Count);
        // The leader is copied forward unchanged with its own Id.
        next.Add(new EvolutionVisualizer.Individual(leader.Id, leader.Pos, leader.Fitness, leader.Generation + 1, leader.Id, -1));

        // 2) migrate everyone else toward the leader
        foreach (var ind in pop)
        {
            // Skips by Id, so every individual sharing the leader's Id is dropped, not only the
            // leader.
            if (ind.Id == leader.Id) continue;

            // start at its old position
            EvolutionVisualizer.Individual start = new EvolutionVisualizer.Individual(-1, ind.Pos, ind.Fitness, ind.Generation + 1, ind.Id, -1);

            // trace along the path
            for (float t = stepSize; t <= pathLength; t += stepSize)
            {
                // The path is measured in leader distances, so t = 1 reaches the leader; if ind sits
                // exactly on the leader, every step evaluates the start point.
                Vector2 dir = leader.Pos - ind.Pos;
                Vector2 p = ind.Pos + dir * t;
                p.x = Mathf.Clamp(p.x, dmin, dmax);
                p.y = Mathf.Clamp(p.y, dmin, dmax);
                float f = eval(p.x, p.y);

                // only accept steps that improve over 'start'
                bool better = maximize ? f > start.Fitness : f < start.Fitness;
                // Keeps the best point found anywhere on the path, even if it overshoots the
                // leader.
                if (better)
                {
                    start = new EvolutionVisualizer.Individual(-1, p, f, ind.Generation + 1, ind.Id, -1);
                }
                // else: leave start unchanged and continue
            }

            next.Add(start);
        }

        // 3) fill up to size with random restarts if needed
        while (next.Count < size)
        {
            float rx = Random.Range(dmin, dmax);
            float ry = Random.Range(dmin, dmax);
            float f = eval(rx, ry);
            // Random newcomers have no parent (-1) and take their generation from the first
            // individual.
            next.Add(new EvolutionVisualizer.Individual(-1, new Vector2(rx, ry), f, pop[0].Generation + 1, -1, -1));
        }

        return next;
    }
}
