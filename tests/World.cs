using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh engine for each test, its data in a new temporary folder, driven by the start's input lines.</summary>
    public abstract class World : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Commands _commands = new Commands(TextWriter.Null);

        /// <summary>The game's static fields as a new process has them, before any test ran.</summary>
        private static readonly List<(FieldInfo field, object value)> FreshStatics = typeof(MainMenuInit).Assembly.GetTypes()
            .Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => (f, Copy(f.GetValue(null))))
            .ToList();

        protected World()
        {
            Environment.SetEnvironmentVariable("PROGRAM_DATA_PATH", _dataPath);
            PlayerPrefs.Reload();
            PlayerLoop.Reset();
            // The game keeps its run, its caches and its singletons in static fields: each test starts as a new
            // process would.
            foreach ((FieldInfo field, object value) in FreshStatics)
            {
                field.SetValue(null, Copy(value));
            }
        }

        /// <summary>A collection is copied, so that what a test adds to it is not kept for the next.</summary>
        private static object Copy(object value)
        {
            switch (value)
            {
                case Array array:
                    return array.Clone();
                case ICollection _ when !(value is Delegate):
                    return Activator.CreateInstance(value.GetType(), value);
                default:
                    return value;
            }
        }

        protected void Input(string line)
        {
            _commands.Execute(line);
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            if (Directory.Exists(_dataPath))
            {
                Directory.Delete(_dataPath, true);
            }
        }
    }
}
