using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share PlayerPrefs, kept in a temporary file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The game's listener in the tests: records each call, by its method's name, with its arguments.
    public class RecordingListener : DispatchProxy
    {
        public readonly List<(string Name, object[] Args)> Calls = new List<(string Name, object[] Args)>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add((targetMethod.Name, args));
            return null;
        }

        [ModuleInitializer]
        internal static void UseTemporaryPlayerPrefs()
        {
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt"));
        }
    }
}
