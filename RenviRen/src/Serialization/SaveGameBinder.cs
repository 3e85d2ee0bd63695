using System;
using System.Runtime.Serialization;

namespace RenviRen.Serialization
{
	/// <summary>
	/// Lets a saved simulation's reader make only the types a save holds: those of the engine and
	/// its shared library, and from the framework the plain values (numbers, enums, dates, points,
	/// colours, strings) and the generic collections of them. A file naming any other type is
	/// refused with a SerializationException before anything of that type is made.
	/// </summary>
	public class SaveGameBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !Allowed(type))
				throw new SerializationException("A saved simulation holds no " + typeName + ".");
			return type;
		}

		private static bool Allowed(Type type)
		{
			if (type.IsArray) return Allowed(type.GetElementType());
			foreach (Type argument in type.GetGenericArguments())
				if (!Allowed(argument)) return false;
			string assembly = type.Assembly.GetName().Name;
			if (assembly == "RenviRen" || assembly == "Common") return true;
			return (assembly == "mscorlib" || assembly == "System" || assembly == "System.Drawing")
				&& (type.IsValueType || type == typeof(string) || type.Namespace == "System.Collections.Generic");
		}
	}
}
