/*
 * Reports whether a plugin with the given key is loaded, by checking each entry in BepInEx's
 * Chainloader plugin table for an exact, case-sensitive key match.
 */
using BepInEx;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace CalraTec
{
    internal class ModCompatibility
    {
        internal static bool Enabled(string modinfo)
        {
            foreach (KeyValuePair<string, PluginInfo> pair in Chainloader.PluginInfos)
            {
                if (pair.Key == modinfo)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
