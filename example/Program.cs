// Starts the game as Unity would, then reads one command a line from standard input (see README).
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        RuntimePlatform platform = args.Contains("ios") ? RuntimePlatform.IPhonePlayer : args.Contains("webgl") ? RuntimePlatform.WebGLPlayer : RuntimePlatform.Android;
        Host.Start(online: !args.Contains("offline"), tablet: args.Contains("tablet"), platform: platform);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            if (!Host.Command(line))
                break;
        }
    }
}
