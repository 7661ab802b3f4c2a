// The host: Unity's part. Loads the scene, then reads commands, one a line, from standard input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

class Program
{
    static void Main(string[] args)
    {
        // The save directory is the first argument, or "save" under the working directory, made
        // absolute before anything loads.
        Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "save");
        World.Load(Path.Combine(AppContext.BaseDirectory, "scene.json"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#"))
            {
                continue;
            }
            // wait and drag read their numbers by position, so short lines are rejected here
            // before any index or parse is attempted.
            if ((w[0] == "wait" && w.Length < 2) || (w[0] == "drag" && w.Length < 4))
            {
                Console.WriteLine("bad command: " + line.Trim());
                continue;
            }
            // A command with no object name acts on World.root.
            GameObject target = w.Length > 1 ? World.Find(w[1]) : World.root;
            // wait takes a number, not a name, so it skips the object check.
            if (w[0] != "wait" && target == null)
            {
                Console.WriteLine("no object: " + w[1]);
                continue;
            }
            // Starts true so that wait, show and unknown commands never print "not taken".
            bool done = true;
            switch (w[0])
            {
                case "click":
                    done = World.Click(target);
                    break;
                case "down":
                    done = World.Down(target);
                    break;
                case "up":
                    done = World.Up(target);
                    break;
                case "drag":
                    done = World.Drag(target, new Vector2(float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture)));
                    break;
                case "wait":
                    World.Wait(float.Parse(w[1], CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Console.Write(World.Show(target));
                    break;
                default:
                    Console.WriteLine("unknown command: " + w[0]);
                    break;
            }
            if (!done)
            {
                Console.WriteLine("not taken: " + line.Trim());
            }
        }
    }
}
