/*
 * Holds one serial device entry: its display label, its port name, and the number parsed from that
 * name, which callers sort by.
 */
using System;

namespace PokayokeToolsSettings
{
    public class ComPortDefinition
    {
        public string DeviceName { get; }

        public string ComName { get; }

        public int No { get; }

        public ComPortDefinition(string deviceName, string comName)
        {
            this.DeviceName = deviceName;
            this.ComName = comName;
            this.No = Convert.ToInt32(ComName.Replace("COM", ""));
        }
    }
}
