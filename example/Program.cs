using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The example host: loads the level named on the command line, then reads a line of input a frame: the keys held
/// together for that frame; one second of frames follows and the state is printed.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        LevelScene.Load("Level", File.ReadAllLines(args[0]));
        Console.WriteLine(LevelScene.Describe());

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var keys = new List<KeyCode>();
            string unknown = null;
            foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse(word, out KeyCode key) && Enum.IsDefined(key))
                {
                    keys.Add(key);
                }
                else
                {
                    unknown ??= word;
                }
            }
            if (unknown != null)
            {
                Console.WriteLine($"no such key: {unknown}, line skipped");
                continue;
            }
            LevelScene.Play(keys);
            Console.WriteLine(LevelScene.Describe());
        }
    }
}
