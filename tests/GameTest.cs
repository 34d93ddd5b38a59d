using System;
using System.IO;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts from an empty stand-in with its own save folder; Boot starts the game as
    /// example/ does, and Run types example/ commands.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath = Directory.CreateTempSubdirectory("ninja").FullName;

        protected GameTest()
        {
            Host.Reset(DataPath);
        }

        protected void Boot() => Program.Start(DataPath);

        protected static void Run(params string[] lines)
        {
            foreach (var line in lines) Program.Run(line);
        }

        /// <summary>
        /// The names of the views shown now.
        /// </summary>
        protected static string[] Shown() => Engine.Live<AView>().Select(v => v.name).ToArray();

        /// <summary>
        /// The text of the label with that name under the component.
        /// </summary>
        protected static string Text(Component c, string child) =>
            c.GetComponentsInChildren<TMP_Text>().First(t => t.name == child).text;

        protected void SaveBestTime(string level, float time) =>
            File.WriteAllText(Path.Combine(DataPath, "levelTimes.json"),
                $"{{\"bestTimes\":[{{\"levelName\":\"{level}\",\"time\":{time}}}]}}");

        public void Dispose()
        {
            Host.Reset(DataPath);
            Directory.Delete(DataPath, true);
        }
    }
}
