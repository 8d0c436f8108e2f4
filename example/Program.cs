/*
 * Sets the light controller's channel count from the first argument, puts each later argument on
 * its channel, and sends them all with one TurnOn before disconnecting; returns 1 without sending
 * anything when the port cannot be opened.
 */
using BudsBondingViewer;
using BudsBondingViewer.Data;
using System;

namespace AltLightExample
{
    /// <summary> Usage: AltLightExample.exe CHANNELS VALUE... (e.g. 4 10 20 30 40) </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            var light = new AltLight();
            if (!light.Connect())
            {
                Console.WriteLine("The port in App.config (LightPort) could not be opened.");
                return 1;
            }
            light.SetChannelType((LightChannelTypes)int.Parse(args[0]));
            // Values holds one entry per channel, so channel c takes args[c + 1].
            for (int channel = 0; channel < light.Values.Count; channel++)
            {
                light.On(channel, int.Parse(args[channel + 1]));
            }
            light.TurnOn();
            light.Disconnect();
            Console.WriteLine($"Sent {light.Values.Count} channels: {string.Join(" ", light.Values)}");
            return 0;
        }
    }
}
