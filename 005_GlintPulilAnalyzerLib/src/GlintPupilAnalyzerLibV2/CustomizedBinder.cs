/*
 * Resolves a serialized type by matching only the simple assembly name against the assemblies
 * already loaded, so version and culture in the stored name are ignored.
 */
using System;
using System.Linq;
using System.Reflection;

namespace GlintPupilAnalyzerLibV2
{
    /// <summary>
    /// Serializer
    /// </summary>
    [Serializable]
    sealed class CustomizedBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The first loaded assembly with a matching simple name decides the result; null is
            // returned if it lacks the type or if none matches.
            string sShortAssemblyName = assemblyName.Split(',')[0];
            Assembly[] ayAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            return (from ayAssembly in ayAssemblies where sShortAssemblyName == ayAssembly.FullName.Split(',')[0] select ayAssembly.GetType(typeName)).FirstOrDefault();
        }
    }
}
