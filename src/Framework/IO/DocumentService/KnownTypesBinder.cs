using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Framework.IO.DocumentService
{
    public class KnownTypesBinder : SerializationBinder
    {
        /// <summary>
        /// Writes a type under its full and assembly names, which BindToType reads back. (Json.NET
        /// on .NET Core takes a binder's empty answer literally instead of falling back to them.)
        /// </summary>
        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = serializedType.Assembly.FullName;
            typeName = serializedType.FullName;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Both names have the backend assembly name swapped for the running one, so types
            // written by the backend resolve here.
            typeName = typeName.Replace("ZooBackEnd", Assembly.GetExecutingAssembly().GetName().Name);
            assemblyName = assemblyName.Replace("ZooBackEnd", Assembly.GetExecutingAssembly().GetName().Name);

            // With no assembly name, or one equal to the type name, the type is looked up by name
            // alone; otherwise an assembly-qualified name is built.
            if (string.IsNullOrEmpty(assemblyName) || string.Compare(typeName, assemblyName) == 0)
            {
                return Type.GetType(typeName);
            }
            else
            {
                typeName = typeName + ", " + assemblyName;
                return Type.GetType(typeName);
            }
        }
    }

}
