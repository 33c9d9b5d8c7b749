/*
 * Checks the rules beneath the job tests. Each evolution algorithm's generation step is called
 * directly on hand-made populations, and JSON export and import, mesh building, the test
 * functions, graph bounds, culture-aware parameter parsing and the log's line limit are each
 * tested. The algorithm tests build populations with Population, evaluate them with Ackley and
 * call ComputeNextGeneration once, or twice on the same instance when state must carry over
 * between calls. They then compare the result with the input population. A few tests step through
 * the scene the same way the job tests do.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Individual = EvolutionVisualizer.Individual;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : Scene
{
    /// <summary>
    /// Ackley's usual domain bounds, used when a test wants the full range instead of a narrow one.
    /// </summary>
    const float Min = -32.768f, Max = 32.768f;
    static readonly Func<float, float, float> Ackley = OptimizationFunctions.Ackley;

    /// <summary>
    /// Random points within ±spread, each evaluated with Ackley. IDs start at 100 so they cannot
    /// clash with -1 or with the small IDs built by hand in other tests. Every individual is marked
    /// generation 4 with parent i.
    /// </summary>
    static List<Individual> Population(int n, float spread = 30f) =>
        Enumerable.Range(0, n).Select(i =>
        {
            var p = new Vector2(UnityEngine.Random.Range(-spread, spread), UnityEngine.Random.Range(-spread, spread));
            return new Individual(100 + i, p, Ackley(p.x, p.y), 4, i, -1);
        }).ToList();

    /// <summary>
    /// Best for the given mode: the largest fitness when maximizing and the smallest when
    /// minimizing.
    /// </summary>
    static float Best(IEnumerable<Individual> pop, bool max) => max ? pop.Max(i => i.Fitness) : pop.Min(i => i.Fitness);

    [Theory]
    [InlineData(typeof(GeneticAlgorithm), false)] [InlineData(typeof(GeneticAlgorithm), true)]
    [InlineData(typeof(DifferentialEvolution), false)] [InlineData(typeof(DifferentialEvolution), true)]
    [InlineData(typeof(EvolutionStrategy), false)] [InlineData(typeof(EvolutionStrategy), true)]
    [InlineData(typeof(SOMAAlgorithm), false)] [InlineData(typeof(SOMAAlgorithm), true)]
    [InlineData(typeof(ParticleSwarmOptimization), false)]
    public void Algorithms_KeepTheBestForTheModeAndStayInTheDomain(Type type, bool maximize)
    {
        var algo = (IEvolutionAlgorithm)ScriptableObject.CreateInstance(type);
        var pop = Population(20, 10f);
        // The population is small (±10) and is held to ±10 while the sixth argument is large. The
        // position checks below then show the results are clamped into the domain.
        var next = algo.ComputeNextGeneration(pop, Ackley, -10f, 10f, 20, 50f, maximize, Logger.LoggerType.Left);
        Assert.Equal(20, next.Count);
        Assert.All(next, i => Assert.InRange(i.Pos.x, -10f, 10f));
        Assert.All(next, i => Assert.InRange(i.Pos.y, -10f, 10f));
        // The fitness must be recomputed at each new position, not carried over from the parent.
        Assert.All(next, i => Assert.Equal(Ackley(i.Pos.x, i.Pos.y), i.Fitness));
        if (type == typeof(ParticleSwarmOptimization)) return;   // a swarm may leave its best behind
        // Elitism: the best value for the mode must never get worse from one generation to the
        // next.
        if (maximize) Assert.True(Best(next, true) >= Best(pop, true));
        else Assert.True(Best(next, false) <= Best(pop, false));
    }

    [Fact]
    public void GeneticAlgorithm_EliteFirstThenTournamentParents()
    {
        var ga = ScriptableObject.CreateInstance<GeneticAlgorithm>();
        // With crossover and mutation both zero, every child copies one parent's position exactly.
        // That makes its origin visible in the check below.
        Player.Set(ga, "crossoverRate", 0f);
        Player.Set(ga, "mutationProbability", 0f);
        var worse = new Individual(1, new Vector2(20, 20), Ackley(20, 20), 4, 0);
        var best = new Individual(2, new Vector2(1, 1), Ackley(1, 1), 4, 0);
        // Forty individuals are asked of two, so 39 children come from tournaments between the
        // same pair.
        var next = ga.ComputeNextGeneration(new List<Individual> { worse, best }, Ackley, Min, Max, 40, 1f, false, Logger.LoggerType.Left);
        // The elite comes first. It keeps its Id, position and Parent1, and its generation goes up
        // by one, from 4 to 5.
        Assert.Equal((best.Id, best.Pos, 5, best.Parent1), (next[0].Id, next[0].Pos, next[0].Generation, next[0].Parent1));
        var children = next.Skip(1).ToList();
        // The new children do not have an ID yet and carry -1.
        Assert.All(children, c => Assert.True(c.Id == -1 && (c.Pos.Equals(worse.Pos) || c.Pos.Equals(best.Pos))));
        // A tournament of three keeps the worse one only when all three draws are it (1 in 8).
        var parents = children.SelectMany(c => new[] { c.Parent1, c.Parent2 }).ToList();
        // Each parent slot is expected to be the better individual 7 times in 8, which is 87.5%.
        // The bar is set at 70%.
        Assert.True(parents.Count(id => id == best.Id) > 0.7 * parents.Count);
    }

    [Fact]
    public void DifferentialEvolution_ReplacesOneForOneOnlyWhenBetter()
    {
        var pop = Population(10);
        var next = ScriptableObject.CreateInstance<DifferentialEvolution>()
            .ComputeNextGeneration(pop, Ackley, Min, Max, 10, 1f, false, Logger.LoggerType.Left);
        for (int i = 0; i < pop.Count; i++)
        {
            // Slot i of the result always descends from pop[i], so trials replace their targets
            // one for one.
            Assert.Equal(pop[i].Id, next[i].Parent1);
            // An unchanged position means the target was kept. A new position must have strictly
            // lower fitness, because this run minimizes.
            if (next[i].Pos.Equals(pop[i].Pos)) Assert.Equal(pop[i].Fitness, next[i].Fitness);
            else Assert.True(next[i].Fitness < pop[i].Fitness);
        }
    }

    [Fact]
    public void EvolutionStrategy_KeepsTheBestOfParentsAndChildren()
    {
        var pop = Population(3);
        // The origin is Ackley's global minimum, 0, so index 1 is surely the best of the three.
        pop[1] = new Individual(7, Vector2.zero, Ackley(0, 0), 4);
        var es = ScriptableObject.CreateInstance<EvolutionStrategy>();
        var next = es.ComputeNextGeneration(pop, Ackley, Min, Max, 3, 5f, false, Logger.LoggerType.Left);
        // The best parent is returned as the same instance, not a copy, and is placed first.
        Assert.Same(pop[1], next[0]);
        // The result is sorted by ascending fitness, which is best first when minimizing.
        Assert.Equal(next.OrderBy(i => i.Fitness), next);
        Assert.All(next.Skip(1), c => Assert.True(pop.Contains(c) || pop.Any(p => p.Id == c.Parent1)));
        // The requested size of 100 does not decide the count. Three parents with the five
        // offspring each that the parameter test shows as the default give 3 + 3 × 5 = 18.
        Assert.Equal(18, es.ComputeNextGeneration(pop, Ackley, Min, Max, 100, 5f, false, Logger.LoggerType.Left).Count);
    }

    [Fact]
    public void ParticleSwarm_MovesEachParticleTowardTheBest()
    {
        var pop = Population(8, 5f);
        var best = pop.OrderBy(i => i.Fitness).First();
        var next = ScriptableObject.CreateInstance<ParticleSwarmOptimization>()
            .ComputeNextGeneration(pop, Ackley, Min, Max, 8, 0f, false, Logger.LoggerType.Left);
        for (int i = 0; i < pop.Count; i++)
        {
            Vector2 moved = next[i].Pos - pop[i].Pos, toBest = best.Pos - pop[i].Pos;
            Assert.Equal(pop[i].Id, next[i].Parent1);
            // A zero cross product means each particle moves along the line toward the swarm's
            // best.
            Assert.Equal(0f, moved.x * toBest.y - moved.y * toBest.x, 3);
            // A non-negative dot product means the move goes toward the best, not away from it.
            Assert.True(moved.x * toBest.x + moved.y * toBest.y >= 0f);
        }
        // The best particle has no pull toward itself, so it stays where it is.
        Assert.Equal(best.Pos, next[pop.IndexOf(best)].Pos);
    }

    [Fact]
    public void ParticleSwarm_CarriesEachParticlesVelocityAndPersonalBest()
    {
        // In minimization, this function gets lower the farther a point is from the origin.
        Func<float, float, float> bowl = (x, y) => -(x * x + y * y);   // every move away from 0 improves
        var pso = ScriptableObject.CreateInstance<ParticleSwarmOptimization>();
        var first = pso.ComputeNextGeneration(new List<Individual> { new Individual(5, Vector2.zero, 0f, 0) },
            bowl, -1000f, 1000f, 1, 1f, false, Logger.LoggerType.Left);
        // The same instance is called again, so the velocity from the first call carries into the
        // second.
        var second = pso.ComputeNextGeneration(first, bowl, -1000f, 1000f, 1, 1f, false, Logger.LoggerType.Left);
        Assert.Equal((5, 5), (first[0].Id, second[0].Id));
        Vector2 move = second[0].Pos - first[0].Pos;
        // The particle started at the origin, so its first position equals its first velocity.
        // Every move improves, so its personal and global best are its own position and add no
        // pull. What remains is inertia: 0.729 times that velocity.
        Assert.Equal(0.729f * first[0].Pos.x, move.x, 4);
        Assert.Equal(0.729f * first[0].Pos.y, move.y, 4);
    }

    [Fact]
    public void ParticleSwarm_ANewRunForgetsTheLastRunsVelocities()
    {
        // Mutation range 0 removes randomness. Three particle-swarm steps on function 2 build up
        // velocities, and switching back to function 0 then starts a new run.
        Do("set Left/MutationRange 0", "set Left/Algorithm 3", "set Left/Function 2",
           "key RightArrow", "key RightArrow", "key RightArrow", "set Left/Function 0");
        string[] before = ListTexts();
        // The lowest fitness is the swarm's best when minimizing.
        string best = before.OrderBy(t => float.Parse(t.Split("fit:")[1])).First();
        Do("key RightArrow");
        Assert.NotEqual(before, ListTexts());   // rows show generation 1's places
        // The text before "fit:" (ID and position) of the best particle must not change. A
        // velocity left over from the old run would have moved it.
        Assert.Equal(best.Split("fit:")[0], ListTexts().First(t => t.StartsWith(best.Split(' ')[0] + " ")).Split("fit:")[0]);
    }

    [Fact]
    public void Soma_CarriesTheLeaderAndFillsWithNewcomers()
    {
        var pop = Population(5);
        // This call maximizes, so the leader is the individual with the highest fitness.
        var leader = pop.OrderByDescending(i => i.Fitness).First();
        var next = ScriptableObject.CreateInstance<SOMAAlgorithm>()
            .ComputeNextGeneration(pop, Ackley, Min, Max, 8, 1f, true, Logger.LoggerType.Left);
        Assert.Equal((leader.Id, leader.Pos, leader.Fitness), (next[0].Id, next[0].Pos, next[0].Fitness));
        // Maximizing, each migrant at positions 1 to 4 must be at least as good as the parent it
        // came from.
        for (int i = 1; i < 5; i++) Assert.True(next[i].Fitness >= pop.First(p => p.Id == next[i].Parent1).Fitness);
        Assert.Equal(8, next.Count);
        // Eight are asked of five, so three newcomers are added. They have neither an ID nor a
        // parent yet (-1).
        Assert.All(next.Skip(5), n => Assert.Equal((-1, -1), (n.Id, n.Parent1)));
        Func<float, float, float> bowl = (x, y) => x * x + y * y;   // a path in leader distances reaches a far leader
        // In minimization of the bowl, the leader is at the origin and the other individual starts
        // 400 away on x.
        var far = new List<Individual> { new Individual(0, Vector2.zero, 0f, 0), new Individual(1, new Vector2(400, 0), 160000f, 0) };
        // After one migration the far individual must end within ±50 of the leader.
        Assert.InRange(ScriptableObject.CreateInstance<SOMAAlgorithm>().ComputeNextGeneration(far, bowl, -500f, 500f, 2, 1f, false, Logger.LoggerType.Left)[1].Pos.x, -50f, 50f);
    }

    [Fact]
    public void Termination_ThresholdFollowsTheMode()
    {
        // Ackley is never negative, so in minimization a threshold of -5 cannot be reached and the
        // step goes ahead.
        Do("set Left/Termination 1", "set Left/ThresholdPanel/Threshold -5", "key RightArrow");
        Assert.Equal(1, Generation());
        Do("set Left/Optimization 1", "key RightArrow");
        Assert.Equal(1, Generation());
        // Ackley values stay far below 1000, so in maximization the threshold is not reached and a
        // further step is allowed.
        Do("set Left/ThresholdPanel/Threshold 1000", "key RightArrow");
        Assert.Equal(2, Generation());
    }

    [Fact]
    public void Export_RoundTripsTheRunAndAMissingFileGivesNothing()
    {
        var gens = new List<List<Individual>>
        {
            new List<Individual> { new Individual(0, new Vector2(1.5f, -2f), 3.25f, 0), new Individual(1, new Vector2(4f, 5f), 6f, 0) },
            new List<Individual> { new Individual(2, new Vector2(0.5f, 1f), 2f, 1, 0, 1) },
        };
        // The average of generation 0 is (3.25 + 6) / 2 = 4.625.
        var data = new List<EvolutionVisualizer.GenerationData>
        {
            new EvolutionVisualizer.GenerationData { generationNumber = 0, bestFitness = 3.25f, averageFitness = 4.625f },
            new EvolutionVisualizer.GenerationData { generationNumber = 1, bestFitness = 2f, averageFitness = 2f },
        };
        // The position history is keyed by individual ID and holds that individual's positions in
        // order.
        var history = new Dictionary<int, List<Vector3>> { [0] = new List<Vector3> { new Vector3(1, 2, 3), new Vector3(4, 5, 6) } };
        string path = Path.Combine(Path.GetTempPath(), $"export-{Guid.NewGuid()}.json");
        // The generations are passed newest first, and the check below expects them back oldest
        // first.
        Export.SaveJson(path, new List<List<Individual>> { gens[1], gens[0] }, data, history, "SOMAAlgorithm", "Schwefel");

        var (algo, fun, loadedGens, loadedData, loadedHistory) = Export.LoadJson(path);
        File.Delete(path);
        Assert.Equal(("SOMAAlgorithm", "Schwefel"), (algo, fun));
        Assert.Equal(gens.Select(g => g.Select(i => (i.Id, i.Pos, i.Fitness, i.Generation, i.Parent1, i.Parent2))),
                     loadedGens.Select(g => g.Select(i => (i.Id, i.Pos, i.Fitness, i.Generation, i.Parent1, i.Parent2))));
        Assert.Equal(data, loadedData);
        Assert.Equal(history[0], loadedHistory[0]);

        var errors = new List<string>();
        Application.LogCallback onLog = (m, s, t) => { if (t == LogType.Error) errors.Add(m); };
        Application.logMessageReceived += onLog;
        // The file was deleted just above, so this load must fail.
        var missing = Export.LoadJson(path);
        Application.logMessageReceived -= onLog;
        // A failed load returns every part of the tuple as null instead of throwing.
        Assert.True(missing.algoName == null && missing.funcName == null && missing.generations == null &&
                    missing.generationData == null && missing.positionHistory == null);
        // Exactly one error is logged for the missing file.
        Assert.Single(errors);
    }

    [Fact]
    public void MeshGenerator_SamplesTheGridAndNormalisesHeights()
    {
        var gen = new MeshGenerator();
        // Resolution 4 samples the Rastrigin domain at 5 × 5 points. The last three arguments are
        // the mesh size 10, the height 2 and the colour alpha 0.5.
        var mesh = gen.GenerateMesh(OptimizationFunctions.Rastrigin, 4, -5.12f, 5.12f, 10f, 2f, 0.5f);
        // Rows follow y and columns follow x. The step is 10.24 / 4 = 2.56.
        var samples = (from i in Enumerable.Range(0, 5) from j in Enumerable.Range(0, 5)
                       select OptimizationFunctions.Rastrigin(-5.12f + j * 2.56f, -5.12f + i * 2.56f)).ToList();
        Assert.Equal(25, mesh.vertices.Length);
        // 4 × 4 cells, each with two triangles of three indices, give 96 indices.
        Assert.Equal(4 * 4 * 6, mesh.triangles.Length);
        // MinZ and MaxZ hold the raw function values before scaling.
        Assert.Equal((samples.Min(), samples.Max()), (gen.MinZ, gen.MaxZ));
        Assert.Equal(0f, mesh.vertices.Min(v => v.y));
        // Vertex 12 is row 2, column 2: the grid centre at (0, 0), where Rastrigin has its minimum
        // of 0.
        Assert.Equal(0f, mesh.vertices[12].y);
        // Vertex 0 is the corner at (-5.12, -5.12), the highest sample on this grid. Scaling puts
        // it at the top height of 2.
        Assert.Equal(2f, mesh.vertices[0].y, 3);
        // The mesh is centred, so a size of 10 spans -5 to 5 on x and z.
        Assert.Equal(-5f, mesh.vertices.Min(v => v.x), 3);
        Assert.Equal(5f, mesh.vertices.Max(v => v.z), 3);
        Assert.All(mesh.colors, c => Assert.Equal(0.5f, c.a));
    }

    [Fact]
    public void TestFunctions_HaveTheirMinimaWhereKnown()
    {
        Assert.Equal(0f, OptimizationFunctions.Ackley(0, 0), 4);
        Assert.Equal(0f, OptimizationFunctions.Rastrigin(0, 0), 4);
        // The Schwefel minimum lies at about 420.9687 in both coordinates. The looser precision
        // allows for float error there.
        Assert.Equal(0f, OptimizationFunctions.Schwefel(420.9687f, 420.9687f), 2);
        Assert.True(OptimizationFunctions.Ackley(1, 1) > 1f && OptimizationFunctions.Rastrigin(1, 1) > 1f);
        Assert.True(OptimizationFunctions.Schwefel(0, 0) > 800f);
    }

    [Fact]
    public void FitnessGraph_BoundsTakeTheLargestGenerationAndWidenAFlatRange()
    {
        var graph = Get<FitnessGraphWithGrid>("Left/Graph");
        graph.Reset();
        // Generation 1 is added again after 2. The X bound must still take the largest generation,
        // 2, not the last one added.
        foreach (var (g, best, avg) in new[] { (0, 5f, 10f), (1, 4f, 9f), (2, 3f, 8f), (1, 4f, 9f) })
            graph.AddFitnessData(g, best, avg);
        Do("");
        Assert.Equal(new[] { "0", "2" }, Labels("XLabelsEdge"));
        // The Y range runs from the lowest best value, 3, to the highest average, 10. Labels use
        // one decimal, and label 5 is the top one.
        Assert.Equal(new[] { "3.0", "10.0" }, new[] { Labels("YLabels")[0], Labels("YLabels")[5] });
        graph.Reset();
        graph.AddFitnessData(0, 3f, 3f);
        graph.AddFitnessData(1, 3f, 3f);
        Do("");
        // A flat range of 3 to 3 is widened by one, to 3 to 4, so the axis still has a height.
        Assert.Equal(new[] { "3.0", "4.0" }, new[] { Labels("YLabels")[0], Labels("YLabels")[5] });

        // Reads the text of every child label under the given graph container, in child order.
        static string[] Labels(string container) =>
            Enumerable.Range(0, Go("Left/GraphImage/" + container).transform.childCount).Select(i => Text($"Left/GraphImage/{container}/{i}")).ToArray();
    }

    [Fact]
    public void Parameters_TakeEitherDecimalSeparatorInAnyCultureAndRejectBadInts()
    {
        var culture = CultureInfo.CurrentCulture;
        var vis = Get<EvolutionVisualizer>("Left/Visualizer");
        try
        {
            // Each culture gets input typed with the other decimal separator: "0,5" where the
            // separator is "." and "0.5" where it is ",".
            foreach (var (separator, typed) in new[] { (".", "0,5"), (",", "0.5") })
            {
                var c = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                c.NumberFormat.NumberDecimalSeparator = separator;
                // The group separator is set to the opposite symbol. If the typed symbol were read
                // as a group separator, the value would come out as 5 instead of 0.5.
                c.NumberFormat.NumberGroupSeparator = separator == "." ? "," : ".";
                CultureInfo.CurrentCulture = c;
                // The field is set to 0.8 first, so a reading of 0.5 proves the second input was
                // taken.
                Do("set Left/Parameters/0/Input 0.8", $"set Left/Parameters/0/Input {typed}");
                Assert.Equal(0.5f, Field<float>(vis.algorithmAssets[0], "F"));
            }
        }
        finally { CultureInfo.CurrentCulture = culture; }
        // The evolution strategy's parameter 0 is an integer. "2.5" is rejected, the default of 5
        // stays, and the field turns red.
        Do("set Left/Algorithm 1", "set Left/Parameters/0/Input 2.5");
        Assert.Equal(5, Field<int>(vis.algorithmAssets[1], "offspringPerParent"));
        Assert.Equal(new Color(1f, 0.6f, 0.6f), Get<Image>("Left/Parameters/0/Input").color);
    }

    [Fact]
    public void Logger_KeepsTheLastMaxLogLines()
    {
        for (int i = 0; i < 250; i++) Logger.Instance.Add(Logger.LoggerType.Left, $"line {i}");
        var lines = Text("LeftLog/Content/Text").Split('\n');
        Assert.Equal(200, lines.Length);
        Assert.Equal(("line 50", "line 249"), (lines[0], lines[^1]));
    }
}
