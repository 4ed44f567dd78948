/*
 * Takes the data folder from the first argument, builds a new host environment, registers the
 * lights with its device manager and activates them all. It then runs one command per
 * standard-input line until input ends. Main splits the line on spaces, Run picks the LightHub
 * call from the first word, and Main prints what that call returns as JSON, with enum values
 * written as names. Any exception from parsing or from the hub prints the usage text instead.
 */
using System;
using System.Collections.Generic;
using Aurora;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VisionCommon;

namespace VisionLight.Example
{
    /// <summary>
    /// Does the host's part: loads the library as the device framework does, activates every light,
    /// then passes one command a line from standard input to LightHub and prints its result.
    /// </summary>
    public static class Program
    {
        private const string USAGE = "usage: on|off|get|info <id> <ch> | level <id> <ch> <value> | save <id> <ch> <level> | ids | params <camId>";

        public static void Main(string[] args)
        {
            // With no argument this throws before the command loop, outside its catch, so the
            // program stops.
            ApplicationExt.DataPath = args[0];
            VisionEnv.AuroraEnv = new AuroraEnv();
            LightFactory.Register(VisionEnv.AuroraEnv.DeviceManager);
            VisionEnv.AuroraEnv.DeviceManager.ActivateAll();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    // An empty or all-space line gives an empty array, so words[0] in Run throws
                    // and the usage text is printed.
                    Console.WriteLine(JsonConvert.SerializeObject(Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)), new StringEnumConverter()));
                }
                catch (Exception)
                {
                    Console.WriteLine(USAGE);
                }
            }
        }

        private static object Run(string[] words)
        {
            LightHub hub = LightHub.Instance;
            switch (words[0])
            {
                case "on":
                    return hub.SetOn(words[1], int.Parse(words[2]));
                case "off":
                    return hub.SetOff(words[1], int.Parse(words[2]));
                case "level":
                    // The command gives the value last, but SetLevel takes it before the channel:
                    // "level Light1 2 128" passes 128, then 2.
                    return hub.SetLevel(words[1], int.Parse(words[3]), int.Parse(words[2]));
                case "get":
                    return hub.GetOnOff(words[1], int.Parse(words[2]));
                case "ids":
                    return hub.GetLightIds();
                case "params":
                    // Enum.Parse accepts a name such as Cam1 or a number such as 0; an unknown
                    // name throws and prints the usage text.
                    return hub.GetLightParams(Enum.Parse<eCamId>(words[1]));
                case "info":
                    return hub.GetLightConfigInfo(Enum.Parse<eLightId>(words[1]), int.Parse(words[2]));
                case "save":
                    // Builds a single LightConfigInfo from the id, channel and level on the line
                    // and saves it as a one-item list.
                    var changed = new LightConfigInfo { LightId = Enum.Parse<eLightId>(words[1]) };
                    changed.ChConfig.Ch = int.Parse(words[2]);
                    changed.ChConfig.Level = int.Parse(words[3]);
                    hub.SaveLightConfigInfo(new List<LightConfigInfo> { changed });
                    // Main serializes this as the JSON string "saved".
                    return "saved";
                default:
                    throw new ArgumentException(words[0]);
            }
        }
    }
}
