using System;
using System.IO;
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

        protected World()
        {
            Environment.SetEnvironmentVariable("PROGRAM_DATA_PATH", _dataPath);
            PlayerPrefs.Reload();
            PlayerLoop.Reset();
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
