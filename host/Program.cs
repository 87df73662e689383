/*
 * Drives the game from standard input. It registers the scenes, then runs frames until the Game
 * scene's scripts have started. After that it reads one command per line. Execute either runs
 * frames for a typed "wait" or calls a public GameManager method through reflection, with the
 * words converted to the method's parameter types. After every command one second of frames runs
 * and PrintScreen lists the visible UI. Game time moves only through these Engine calls, so
 * nothing advances while the program waits for input.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The player's part: starts the game, turns typed lines into the buttons' clicks and prints the screen
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scenes.Boot();
        PrintScreen();
        Scenes.WaitForGame();
        // Runs 60 frames, since one second divided by FrameSeconds of 1/60 rounds to 60.
        Engine.Run(1f);
        PrintScreen();

        string line;
        // The loop ends when ReadLine returns null at the end of input.
        while ((line = Console.ReadLine()) != null)
        {
            string command = line.Trim();
            // Blank lines are skipped, so the split below has at least one word and words[0]
            // exists.
            if (command.Length == 0)
            {
                continue;
            }
            Console.WriteLine("> " + command);
            Execute(command.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Engine.Run(1f);
            PrintScreen();
        }
    }

    /// <summary>
    /// Runs one typed command: "wait N", or a public GameManager method with its arguments
    /// </summary>
    static void Execute(string[] words)
    {
        if (words[0] == "wait")
        {
            // Uses the invariant culture, so "wait 2.5" parses on any locale and Engine.Run rounds
            // 2.5 × 60 to 150 frames.
            if (words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            {
                Engine.Run(seconds);
            }
            else
            {
                Console.WriteLine("Usage: wait SECONDS");
            }
            return;
        }

        // DeclaredOnly leaves out members inherited from MonoBehaviour, such as Invoke and
        // GetComponent. A match needs both the name and the argument count, so "RewardUserVid 5
        // coins" finds the two-parameter method.
        MethodInfo method = typeof(GameManager).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length == words.Length - 1);
        if (method == null)
        {
            Console.WriteLine("Unknown command: " + string.Join(" ", words));
            return;
        }
        // Finds only a GameManager on an active object, so none is found while the Loading scene
        // is up.
        GameManager gm = UnityEngine.Object.FindObjectOfType<GameManager>();
        if (gm == null)
        {
            Console.WriteLine("No game in this scene yet");
            return;
        }

        object[] args;
        try
        {
            // Each word after the command is converted to its parameter's type. For example, "abc"
            // for an int parameter throws FormatException and is reported as a bad argument.
            args = method.GetParameters().Select((p, i) => Convert.ChangeType(words[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            Console.WriteLine("Bad argument for " + method.Name);
            return;
        }

        try
        {
            method.Invoke(gm, args);
        }
        catch (TargetInvocationException e)
        {
            // Exceptions thrown inside the invoked method arrive wrapped, so the inner one is
            // printed and the read loop goes on.
            Console.WriteLine(method.Name + " failed: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
        }
    }

    /// <summary>
    /// Prints the scene's name and each text, image and slider active in the hierarchy
    /// </summary>
    static void PrintScreen()
    {
        Console.WriteLine("== " + SceneManager.GetActiveScene().name + " ==");
        // Objects print in creation order. An inactive parent hides all of its children through
        // activeInHierarchy.
        foreach (GameObject go in Engine.objects.Where(o => o.activeInHierarchy))
        {
            Text text = go.GetComponent<Text>();
            Image image = go.GetComponent<Image>();
            Slider slider = go.GetComponent<Slider>();
            if (text != null)
            {
                Console.WriteLine(go.name + ": " + text.text);
            }
            if (image != null)
            {
                // A missing sprite prints nothing after the colon, because the null name
                // concatenates as empty.
                Console.WriteLine(go.name + ": " + image.sprite?.name);
            }
            if (slider != null)
            {
                Console.WriteLine(go.name + ": " + slider.value.ToString("0.0", CultureInfo.InvariantCulture));
            }
        }
        Console.WriteLine();
    }
}
