// Stand-in for BepInEx, the plug-in loader: the plug-in attribute, the plug-in base class and its logger.
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
			this.Version = Version;
		}
		public string GUID { get; }
		public string Name { get; }
		public string Version { get; }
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
	/// <summary>
	/// Writes each entry to the console as "[Level  :Source] text".
	/// </summary>
	public class ManualLogSource
	{
		public ManualLogSource(string sourceName)
		{
			SourceName = sourceName;
		}
		public string SourceName { get; }
		public void LogMessage(object data) => Console.WriteLine($"[Message:{SourceName}] {data}");
		public void LogError(object data) => Console.WriteLine($"[Error  :{SourceName}] {data}");
	}
}
