/*
 * Reads a cast unit from a text file, inserts it into the model and runs the three ElementArea
 * plug-ins on its identifier in turn. After each run it prints the user property named after the
 * plug-in's class, or "not set" when the cast unit has none. In the file, text after '#' is
 * dropped. A "part" line adds a part to the current assembly, a "loop" line gives the last part a
 * loop of x,y points, and a "subassembly" line starts a new assembly under the cast unit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;

namespace ElementAreaHost
{
    /// <summary>
    /// Plays Tekla Structures' part: builds a cast unit from a file in the open model,
    /// applies the three area plug-ins to it and prints what they wrote.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ElementAreaHost FILE");
                return 2;
            }

            Assembly castUnit = ReadCastUnit(args[0]);
            // Insert has to come before the plug-ins run, because it assigns the Identifier passed
            // to them as input; until then Identifier is null.
            castUnit.Insert();

            PluginBase[] plugins = { new ElementArea.GROSS_AREA(), new ElementArea.OPENINGS_AREA(), new ElementArea.SHADOW_AREA() };
            foreach (PluginBase plugin in plugins)
            {
                List<PluginBase.InputDefinition> input = new List<PluginBase.InputDefinition>();
                input.Add(new PluginBase.InputDefinition(castUnit.Identifier));
                bool result = plugin.Run(input);

                string name = plugin.GetType().Name;
                double value = 0.0;
                string text = castUnit.GetUserProperty(name, ref value) ? value.ToString("F2", CultureInfo.InvariantCulture) : "not set";
                Console.WriteLine("{0} = {1} (Run returned {2})", name, text, result);
            }
            return 0;
        }

        private static Assembly ReadCastUnit(string path)
        {
            Assembly castUnit = new Assembly();
            // current is the assembly that part lines fill. It starts as the cast unit, switches
            // to each new subassembly and never switches back.
            Assembly current = castUnit;
            Part part = null;

            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                switch (words[0])
                {
                    case "part":
                        part = new Part(double.Parse(words[1], CultureInfo.InvariantCulture), double.Parse(words[2], CultureInfo.InvariantCulture));
                        // The first part read into an assembly becomes its main part, and every
                        // later one a secondary.
                        if (current.GetMainPart() == null)
                            current.SetMainPart(part);
                        else
                            current.Add(part);
                        break;
                    case "loop":
                        List<Point> loop = new List<Point>();
                        for (int i = 1; i < words.Length; i++)
                        {
                            string[] xy = words[i].Split(',');
                            loop.Add(new Point(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture)));
                        }
                        // A loop belongs to the most recently read part, which may sit in an
                        // earlier assembly; "loop 0,0 4,0 4,3" adds three points, each written as
                        // x,y with no space.
                        part.Loops.Add(loop);
                        break;
                    case "subassembly":
                        current = new Assembly();
                        castUnit.Add(current);
                        break;
                    default:
                        throw new FormatException("Unknown line: " + line);
                }
            }
            return castUnit;
        }
    }
}
