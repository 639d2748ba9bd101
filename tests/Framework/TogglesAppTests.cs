using System.Collections.Generic;
using Mitosis;
using Mitosis.UnitTests.Toggles;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
    public class TogglesAppTests
    {
        [Fact]
        public void TheTogglesUtilityAppRunsItsChecksFromTheFrameLoop()
        {
            Engine.Fresh();
            var log = new List<string>();
            Application.LogCallback record = (text, stack, type) => log.Add(type + " " + text);
            Application.logMessageReceived += record;
            try
            {
                MitosisApp.Status = MitosisApp.AppStatus.Launched;
                Bootstrap.CreateApp(typeof(TestTogglesApp));
                Assert.DoesNotContain("Log Running Toggles Test", log);
                Engine.Frames(3);
            }
            finally { Application.logMessageReceived -= record; }
            Assert.Contains("Log Running BasicToggleTest Test", log);
            Assert.Contains("Log Testing group toggles 2 complete.", log);
            Assert.Contains("Log Running ActionToggleTest Test", log);
            Assert.DoesNotContain(log, l => l.StartsWith("Error") || l.StartsWith("Exception") || l.StartsWith("Assert"));
        }
    }
}
