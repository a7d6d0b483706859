using System;
using System.Diagnostics;
using System.IO;
using Example;
using Microsoft.Win32;
using PVR;
using UnityEngine;
using Xunit;

// The scene and the program's singletons are static: tests run one at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Builds each test's scene through the start's own code and drives it as a wearer does.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected Runner runner;

        protected Runner Start(string scene)
        {
            runner = new Runner(scene, TextWriter.Null);
            return runner;
        }

        /// <summary>
        /// The boundary setup with the runtime tracking (mode 1), a tracked head at 1.6 m and the
        /// right controller connected, run until the floor is found and Create ground's Next unlocks.
        /// </summary>
        protected Runner Guardian(int frames = 130)
        {
            Start("guardian");
            Lines("config slam_tracking_mode 1", "head 0 1.6 0", "hand right 0.2 1.2 0.3 0 0", "frames " + frames);
            return runner;
        }

        public void Dispose()
        {
            runner?.End();
        }

        protected void Lines(params string[] lines)
        {
            runner.Lines(lines);
        }

        protected string Screen => runner.CurrentScreen();

        protected static GameObject Find(string name) => Runner.Find(name);

        /// <summary>Aims the hand at the named object, then a short trigger press and release.</summary>
        protected void Click(string name, string hand = "right")
        {
            Lines("aim " + hand + " " + name, "frames 1");
            Trigger(hand);
        }

        protected void Trigger(string hand = "right", int held = 2)
        {
            Lines("press " + hand + " trigger", "frames " + held, "release " + hand + " trigger", "frames 2");
        }

        /// <summary>Turns the hand, where it stands, toward a point (e.g. on the floor).</summary>
        protected static void AimAt(Vector3 point, string hand = "right")
        {
            Runner.Aim(hand == "left" ? pvrTrackedDeviceType.LeftController : pvrTrackedDeviceType.RightController, point);
        }

        /// <summary>
        /// The program's language setting, HKCU\Software\Belmetro Language (Mono keeps a registry).
        /// Dispose reloads the texts in English for the tests after, then puts the setting back as it was.
        /// </summary>
        protected sealed class LanguageSetting : IDisposable
        {
            private const string KeyPath = @"Software\Belmetro";
            private readonly bool existed;
            private readonly object old;
            private readonly RegistryKey key;

            public LanguageSetting()
            {
                using (var found = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    existed = found != null;
                }
                key = Registry.CurrentUser.CreateSubKey(KeyPath);
                old = key.GetValue("Language");
            }

            public void Set(int language)
            {
                key.SetValue("Language", language);
            }

            public void Dispose()
            {
                Set(1);
                LocalizationManager.Instance.LoadLanguage();
                if (old != null)
                {
                    key.SetValue("Language", old);
                }
                else
                {
                    key.DeleteValue("Language", false);
                }
                key.Dispose();
                if (!existed)
                {
                    Registry.CurrentUser.DeleteSubKey(KeyPath, false);
                }
            }
        }

        /// <summary>Runs the start as a user does, with a script on standard input; returns its output.</summary>
        protected static string RunStart(string arguments, string script)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                process.StandardInput.Write(script);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
