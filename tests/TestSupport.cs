/*
 * Shared helpers for the tests: finding the solution folder, making per-test temporary folders and
 * scratch drives, and reaching non-public members through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace SuiteTests
{
    static class TestSupport
    {
        public static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary's folder until it finds ClientSuite.slnx. Trimming a
            // trailing slash makes GetDirectoryName return the parent rather than the same folder.
            while (!File.Exists(Path.Combine(dir, "ClientSuite.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static string NewScratch()
        {
            // The GUID's N format gives 32 hex digits with no hyphens, so each call gets its own
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "suite-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A scratch drive one level down: the programs' backslash paths are cut by
        // Path.GetDirectoryName at the right place only under MONO_IOMAP=all.
        public static string NewDrive()
        {
            // Fails at once when the variable is unset, rather than letting path checks fail
            // later.
            Assert.Equal("all", Environment.GetEnvironmentVariable("MONO_IOMAP"));
            string drive = Path.Combine(NewScratch(), "C");
            Directory.CreateDirectory(drive);
            return drive;
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Finds an instance method by name, public or not, and runs it with the given
            // arguments.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(target, args);
        }

        public static T Field<T>(object target, string name)
        {
            // Finds only non-public instance fields.
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
