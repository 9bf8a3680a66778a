using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CardCrawl.Tests
{
    /// <summary>A fresh device for each test: no objects, empty prefs in a file of its own, offline, quiet log.</summary>
    public abstract class Device : IDisposable
    {
        readonly string prefsFile = Path.GetTempFileName();

        protected Device()
        {
            EngineLoop.Reset();
            Debug.output = null;
            Application.server = null;
            PlayerPrefs.path = prefsFile;
            PlayerPrefs.Reload();
        }

        public virtual void Dispose()
        {
            Assert.Empty(EngineLoop.errors);
            File.Delete(prefsFile);
        }
    }
}
