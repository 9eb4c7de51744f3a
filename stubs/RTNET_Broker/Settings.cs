// Stands in for the host program RTNET_Broker: its settings are read from environment variables.
using System;

namespace RTNET_Broker
{
    public static class Settings
    {
        public static string GetString(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }

        /// <summary>
        /// Returns the value as it is stored; nothing is unmasked here.
        /// </summary>
        public static string GetStringMasked(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }
    }
}
