// Stand-in for UnityEngine: the few engine types the plug-in and the game's stand-ins use, with plain behaviour.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Object
	{
		public string name;
	}

	public class MonoBehaviour : Object
	{
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
		public float magnitude => MathF.Sqrt(x * x + y * y);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t));
		public override string ToString() => $"({x:0.00}, {y:0.00})";
	}

	public struct Vector4
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
		public override string ToString() => $"({x:0.000}, {y:0.000}, {z:0.000}, {w:0.000})";
	}

	public static class Mathf
	{
		public static int Min(int a, int b) => Math.Min(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static int RoundToInt(float f) => (int)MathF.Round(f);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
		public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Math.Clamp((value - a) / (b - a), 0f, 1f);
	}

	/// <summary>
	/// Gives one id per property name and keeps global shader values by id, so they can be read back.
	/// </summary>
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		private static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id))
			{
				id = ids[name] = ids.Count + 1;
			}
			return id;
		}
		public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
		public static void SetGlobalVectorArray(int nameID, Vector4[] values) => globals[nameID] = (Vector4[])values.Clone();
		public static Vector4 GetGlobalVector(int nameID) => globals.TryGetValue(nameID, out object value) ? (Vector4)value : default;
		public static Vector4[] GetGlobalVectorArray(int nameID) => globals.TryGetValue(nameID, out object value) ? (Vector4[])value : null;
	}

	/// <summary>
	/// A bundle file holds no real assets here: each loaded asset is named after its file.
	/// </summary>
	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;
		public T LoadAsset<T>(string name) where T : Object, new() => new T { name = Path.GetFileNameWithoutExtension(name) };
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}
}
