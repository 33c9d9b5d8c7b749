/*
 * One step of particle swarm optimization, with velocity and personal best kept per Id in
 * dictionaries that stay on the asset instance across calls until ForceClearState empties them.
 * Each call first finds the best particle of the incoming population and refreshes personal bests.
 * It then moves every particle by inertia plus random pulls toward its personal best and that
 * global best, and clamps and evaluates it. Particles keep their Id in the output, which lets
 * their stored state match up on the next call.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ParticleSwarmOptimization", menuName = "Evolution/ParticleSwarmOptimization")]
public class ParticleSwarmOptimization : ScriptableObject, IEvolutionAlgorithm
{
    /// <summary>
    /// Inertia damps the previous velocity; the cognitive and social coefficients weight the pulls
    /// toward the personal and global best.
    /// </summary>
    [SerializeField] private float inertiaWeight = 0.729f;
    [SerializeField] private float cognitiveCoefficient = 1.49445f;
    [SerializeField] private float socialCoefficient = 1.49445f;

    // per-individual state keyed by Id
    private Dictionary<int, Vector2> velocities = new Dictionary<int, Vector2>();
    private Dictionary<int, Vector2> personalBestPos = new Dictionary<int, Vector2>();
    private Dictionary<int, float> personalBestFit = new Dictionary<int, float>();

    public List<EvolutionVisualizer.Individual> ComputeNextGeneration(
        List<EvolutionVisualizer.Individual> pop,
        System.Func<float, float, float> eval,
        float dmin, float dmax,
        int size, float mrange, bool maximize, Logger.LoggerType type)
    {
        Logger.Instance.Add(type, $"---------------------");
        Logger.Instance.Add(type, $"PSO");
        Logger.Instance.Add(type, $"InertiaWeight: {inertiaWeight}");
        Logger.Instance.Add(type, $"CC: {cognitiveCoefficient}");
        Logger.Instance.Add(type, $"SC: {socialCoefficient}");
        // find global best
        var bestGlobal = pop[0];
        // The global best is the best of this call's input only; it is not remembered between
        // calls.
        foreach (var ind in pop)
        {
            bool isBetter = maximize ? ind.Fitness > bestGlobal.Fitness
                                     : ind.Fitness < bestGlobal.Fitness;
            if (isBetter) bestGlobal = ind;

            // update personal bests
            if (!personalBestPos.ContainsKey(ind.Id))
            {
                // An Id seen for the first time takes its current position as its personal best.
                personalBestPos[ind.Id] = ind.Pos;
                personalBestFit[ind.Id] = ind.Fitness;
            }
            else if (maximize ? ind.Fitness > personalBestFit[ind.Id]
                              : ind.Fitness < personalBestFit[ind.Id])
            {
                personalBestPos[ind.Id] = ind.Pos;
                personalBestFit[ind.Id] = ind.Fitness;
            }
        }

        var newPop = new List<EvolutionVisualizer.Individual>(pop.Count);

        foreach (var ind in pop)
        {
            // init velocity
            if (!velocities.ContainsKey(ind.Id))
                velocities[ind.Id] = new Vector2(Random.Range(-mrange, mrange),
                                                 Random.Range(-mrange, mrange));

            // New Ids get a random starting velocity of up to mrange per axis.
            var v = velocities[ind.Id];
            var pb = personalBestPos[ind.Id];

            // One random factor per term scales both axes alike. For example, with v (1,0),
            // position (0,0), personal best (2,0), global best (4,0) and both randoms 0.5, x
            // becomes 0.729 + 1.494 + 2.989 ≈ 5.21.
            var rp = cognitiveCoefficient * Random.value * (pb - ind.Pos);
            var rg = socialCoefficient * Random.value * (bestGlobal.Pos - ind.Pos);

            // update velocity & position
            Vector2 vNew = inertiaWeight * v + rp + rg;
            Vector2 posNew = ind.Pos + vNew;

            // clamp to domain
            posNew.x = Mathf.Clamp(posNew.x, dmin, dmax);
            posNew.y = Mathf.Clamp(posNew.y, dmin, dmax);

            // The stored velocity is vNew as computed, even when clamping moved the position.
            float fNew = eval(posNew.x, posNew.y);

            // store new velocity
            velocities[ind.Id] = vNew;

            // Each particle keeps its Id, so its velocity and personal best carry on.
            newPop.Add(new EvolutionVisualizer.Individual(ind.Id, posNew, fNew, ind.Generation + 1, ind.Id, -1));
        }

        return newPop;
    }
    /// <summary>
    /// Empties all per-Id state, so the next call seeds velocities and personal bests afresh from
    /// the incoming population.
    /// </summary>
    public void ForceClearState(Logger.LoggerType type)
    {
        Logger.Instance.Add(type, $"---------------------");
        Logger.Instance.Add(type, $"PSO cleared");
        velocities.Clear();
        personalBestPos.Clear();
        personalBestFit.Clear();
    }
}
