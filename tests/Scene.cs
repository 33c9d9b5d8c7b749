/*
 * Rebuilds the scene when each test object is constructed, then drives it with text commands and
 * reads back game objects, their text and private fields. Lookups and commands go through the
 * static Player and Program calls, and the assembly attribute keeps xUnit from running tests in
 * parallel.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the program's scene with the start's own call and drives it through the player loop's commands.
/// </summary>
public abstract class Scene
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from a freshly built scene.
    /// </summary>
    protected Scene() => Program.BuildScene();

    protected static string Do(params string[] commands)
    {
        // Only the last command's reply is returned, and with no commands the result is null.
        string reply = null;
        foreach (var c in commands) reply = Player.Command(c);
        return reply;
    }

    protected static GameObject Go(string path)
    {
        var go = Player.Find(path, out var error);
        // If the path finds nothing, the test fails with the lookup's error message.
        Assert.True(go != null, error);
        return go;
    }

    protected static T Get<T>(string path) => Go(path).GetComponent<T>();
    protected static string Show(string path) => Do("show " + path);
    protected static string Text(string path) => Go(path).GetComponentInChildren<TMPro.TMP_Text>().text;
    /// <summary>
    /// Takes the second space-separated word of the Info text's first line, so a first line of "Gen
    /// 5" yields 5.
    /// </summary>
    protected static int Generation(string side = "Left") => int.Parse(Text(side + "/Info").Split('\n')[0].Split(' ')[1]);
    protected static string[] ListTexts(string side = "Left") =>
        Enumerable.Range(0, Go(side + "/List").transform.childCount)
            .Select(i => Go(side + "/List").transform.GetChild(i).GetComponentInChildren<TMPro.TMP_Text>().text).ToArray();

    /// <summary>Reads a private field of a script, as the Inspector's debug view would.</summary>
    protected static T Field<T>(object target, string name)
    {
        // Private fields of a base class are not returned when looking up a derived type, so each
        // type up the chain is searched in turn.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new System.MissingFieldException(name);
    }
}
