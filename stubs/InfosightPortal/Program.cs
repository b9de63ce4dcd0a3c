// The portal stand-in's start, written for this project: serves what InfosightPortal.json beside
// it holds (the address that VallaNo.Modules.StoreServ's InfosightUrl setting names, the users, and each system with its
// node pairs and disks) until Enter is pressed.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace InfosightPortal
{
    static class Program
    {
        static void Main()
        {
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfosightPortal.json")));
            using (var portal = new InfosightPortal((string)data["address"]))
            {
                foreach (var user in data["users"]) portal.AddUser((string)user["userName"], (string)user["password"]);
                foreach (var system in data["systems"]) portal.AddSystem((JObject)system["summary"], (JArray)system["nodePairs"], (JArray)system["disks"]);
                Console.WriteLine($"Portal at {portal.BaseUrl}; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
