// The Player: does the host's part of the Unity engine. It starts the game (UnityStandIn.Engine), then reads commands,
// one a line, from the script file named on the command line or from standard input:
//   frames N | seconds S | tree | send OBJECT METHOD [ARG] | click OBJECT | type OBJECT TEXT
// (OBJECT: a name, a path of names A/B/C from an ancestor, NAME#N for the Nth of several, as tree shows them)
//   touch X Y | drag X1 Y1 X2 Y2 [X3 Y3 X4 Y4] (a second finger: a pinch or a twist) | hold X Y | quit
using System;
using System.Globalization;
using System.IO;
using UnityStandIn;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            Engine.Start();
            string line;
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (!Run(words)) Console.WriteLine("player: cannot do '" + line + "'");
                }
                catch (Exception e)
                {
                    Console.WriteLine("player: '" + line + "' failed: " + e.GetType().Name + ": " + e.Message);
                }
                if (words[0] == "quit") break;
            }
            return 0;
        }

        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

        static bool Run(string[] words)
        {
            switch (words[0])
            {
                case "frames": Engine.Frames(int.Parse(words[1], CultureInfo.InvariantCulture)); return true;
                case "seconds": Engine.Seconds(Number(words[1])); return true;
                case "tree": Console.Write(Engine.Tree()); return true;
                case "send":
                    string[] call = words[2].Split(new[] { ' ' }, 2);
                    return Engine.Send(words[1], call[0], call.Length > 1 ? call[1] : null);
                case "click": return Engine.Click(words[1]);
                case "type": return Engine.Type(words[1], words.Length > 2 ? words[2] : "");
                case "touch":
                case "hold":
                case "drag":
                    string[] n = string.Join(" ", words, 1, words.Length - 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words[0] == "touch") Engine.Touch(Number(n[0]), Number(n[1]));
                    else if (words[0] == "hold") Engine.Hold(Number(n[0]), Number(n[1]));
                    else if (n.Length < 8) Engine.Drag(Number(n[0]), Number(n[1]), Number(n[2]), Number(n[3]));
                    else Engine.Drag(Number(n[0]), Number(n[1]), Number(n[2]), Number(n[3]), Number(n[4]), Number(n[5]), Number(n[6]), Number(n[7]));
                    return true;
                case "quit": return true;
                default: return false;
            }
        }
    }
}
