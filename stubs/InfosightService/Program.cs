// The sizing service stand-in's start, written for this project: serves on the address that
// InfosightService.json beside it names (VallaNo.Modules.Nimble's InfosightServiceUri) until Enter is pressed.
using System;

namespace InfosightService
{
    static class Program
    {
        static void Main()
        {
            using (var service = new InfosightStandIn((string)InfosightStandIn.Data["address"]))
            {
                Console.WriteLine($"Sizing service at {service.BaseAddress}; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
