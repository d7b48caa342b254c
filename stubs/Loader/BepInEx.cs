// Stand-in for the BepInEx plugin loader: the plugin attribute, and the plugin base class with a log
// named after the plugin that writes to the host's console. The loader's part (adding the plugin to a
// GameObject, destroying it to unload) is done by the example and the tests.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogWarning(object data) => Console.WriteLine("[Warning:" + SourceName + "] " + data);
        public void LogError(object data) => Console.WriteLine("[Error  :" + SourceName + "] " + data);
    }
}
