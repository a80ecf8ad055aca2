/*
 * Reaches AssemblyLoader's private static members by reflection: one test reads Newtonsoft.Json
 * straight from the embedded resources, the other checks that an unknown name resolves to null and
 * is recorded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Costura;
using Xunit;

namespace Update.Tests
{
    public class AssemblyLoaderTests
    {
        /// <summary>
        /// GetValue(null) works because the requested field is static.
        /// </summary>
        static object Field(string name) =>
            typeof(AssemblyLoader).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void ReadsNewtonsoftJsonFromTheEmbeddedResource()
        {
            // The test host has its own Newtonsoft.Json loaded, which ResolveAssembly would hand
            // back, so this goes to the loader's read of Update.dll's resource.
            var read = typeof(AssemblyLoader).GetMethod("ReadFromEmbeddedResources", BindingFlags.NonPublic | BindingFlags.Static);

            var assembly = (Assembly)read.Invoke(null, new[] { Field("assemblyNames"), Field("symbolNames"), new AssemblyName("Newtonsoft.Json, Culture=neutral") });

            Assert.Equal("Newtonsoft.Json", assembly.GetName().Name);
            // An empty Location means the assembly was loaded from bytes rather than from a file
            // on disk.
            Assert.Equal(string.Empty, assembly.Location);
            Assert.NotNull(assembly.GetType("Newtonsoft.Json.JsonConvert"));
        }

        [Fact]
        public void NameWithNoResourceResolvesToNull()
        {
            var name = "No.Such.Assembly, Version=1.0.0.0, Culture=neutral";

            Assert.Null(AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs(name)));
            // The failed lookup leaves the full requested name, version included, as a key in
            // nullCache.
            Assert.True(((Dictionary<string, bool>)Field("nullCache")).ContainsKey(name));
        }
    }
}
