/*
 * Three two-variable test functions to sample as surfaces: Schwefel, Rastrigin and Ackley.
 */
using UnityEngine;

public static class OptimizationFunctions
{
    public static float Schwefel(float x, float y)
    {
        return 837.9658f - (x * Mathf.Sin(Mathf.Sqrt(Mathf.Abs(x))) + y * Mathf.Sin(Mathf.Sqrt(Mathf.Abs(y))));
    }

    public static float Rastrigin(float x, float y)
    {
        // At (0, 0) each cosine is 1, so the result is 20 - 10 - 10 = 0.
        return 20 + (x * x - 10 * Mathf.Cos(2 * Mathf.PI * x)) + (y * y - 10 * Mathf.Cos(2 * Mathf.PI * y));
    }

    public static float Ackley (float x, float y)
    {
        float sumSq = x * x + y * y;
        float part1 = -20f * Mathf.Exp(-0.2f * Mathf.Sqrt(0.5f * sumSq));
        float part2 = -Mathf.Exp(0.5f * (
            Mathf.Cos(2 * Mathf.PI * x) +
            Mathf.Cos(2 * Mathf.PI * y)
        ));
        // At (0, 0), part1 is -20 and part2 is -e, so the sum is 0.
        return part1 + part2 + Mathf.Exp(1f) + 20f;
    }
}
