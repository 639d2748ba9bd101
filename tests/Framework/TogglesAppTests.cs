/*
 * Starts the toggles utility app on a fresh engine, records every Unity log message as its type
 * and text, and checks that its checks run from the frame loop without errors. The second test
 * builds the app's sources with Roslyn after one comparison is altered, and expects exactly one
 * error line naming it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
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
            List<string> log = RunTogglesApp(typeof(TestTogglesApp));
            Assert.Contains("Log Running BasicToggleTest Test", log);
            Assert.Contains("Log Testing group toggles 2 complete.", log);
            Assert.Contains("Log Running ActionToggleTest Test", log);
            Assert.DoesNotContain(log, l => l.StartsWith("Error") || l.StartsWith("Exception") || l.StartsWith("Assert"));
        }

        [Fact]
        public void AWrongComparisonLogsAnError()
        {
            // A scratch build of the toggles app whose IntComparisonToggle takes GreaterOrEqual for Greater.
            var sources = new[] { "IntComparisonToggle.cs", "UnitTests/Toggles/Mitosis.Toggles.Test.cs", "UnitTests/Toggles/ActionToggleTest.cs", "UnitTests/Toggles/TestTogglesApp.cs" }
                .Select(file => File.ReadAllText(Path.Combine(Engine.RepoRoot, "src/Mitosis", file)).Replace("Value = (observed >= LowValue);", "Value = (observed > LowValue);"))
                .Select(text => CSharpSyntaxTree.ParseText(text));
            // The references are every assembly the runtime lists as trusted platform assemblies,
            // so the build sees the types the tests run with.
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Select(path => MetadataReference.CreateFromFile(path));
            var build = CSharpCompilation.Create("ScratchToggles", sources, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var image = new MemoryStream();
            Assert.True(build.Emit(image).Success);

            // The app is looked up by the same full name in the loaded scratch assembly.
            List<string> log = RunTogglesApp(Assembly.Load(image.ToArray()).GetType(typeof(TestTogglesApp).FullName));
            // With >, an observed 10 against GreaterOrEqual 10 is false, and the app logs that as
            // the one error.
            Assert.Equal(new[] { "Error IntComparisonToggle GreaterOrEqual of 10 is False, expected True" }, log.Where(l => l.StartsWith("Error")));
        }

        static List<string> RunTogglesApp(Type app)
        {
            Engine.Fresh();
            var log = new List<string>();
            Application.LogCallback record = (text, stack, type) => log.Add(type + " " + text);
            Application.logMessageReceived += record;
            try
            {
                MitosisApp.Status = MitosisApp.AppStatus.Launched;
                Bootstrap.CreateApp(app);
                // Creating the app runs no checks; they start once frames run.
                Assert.DoesNotContain("Log Running Toggles Test", log);
                Engine.Frames(3);
            }
            finally { Application.logMessageReceived -= record; }
            return log;
        }
    }
}
