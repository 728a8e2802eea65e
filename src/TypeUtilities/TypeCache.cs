using System;
using System.Collections.Generic;
using System.Reflection;

namespace TypeUtilities
{
	/// <summary>Finds types by full name in the registered assemblies, then through Type.GetType.</summary>
	public static class TypeCache
	{
		static List<Assembly> sAssemblies = new List<Assembly>();
		static Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

		public static void AddAssembly(Assembly assembly)
		{
			lock (sTypes)
			{
				if (!sAssemblies.Contains(assembly))
					sAssemblies.Add(assembly);
			}
		}

		/// <summary>The type of that full name (e.g. "System.Single", "BlockTerrain+TerrainGenerationType"), or null.</summary>
		public static Type FindType(string name)
		{
			lock (sTypes)
			{
				Type type;
				if (sTypes.TryGetValue(name, out type))
					return type;
				foreach (Assembly assembly in sAssemblies)
					if ((type = assembly.GetType(name)) != null)
						break;
				if (type == null)
					type = Type.GetType(name);
				if (type != null)
					sTypes[name] = type;
				return type;
			}
		}
	}
}
