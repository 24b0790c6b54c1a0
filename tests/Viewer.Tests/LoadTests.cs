using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Core;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Platform.Storage;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class LoadTests
    {
        readonly ViewerWorld world;
        public LoadTests(ViewerWorld world) { this.world = world; }

        [Fact]
        public void CommandLineCopyAndLoad()
        {
            world.Errors.Clear();
            var zip = new HouseData().Write();
            Assert.True(world.Load(zip), string.Join("\n", world.Errors));
            ViewerWorld.Frames(10);
            var root = world.Main.SceneData.scene.gameObject;
            Assert.Equal("House", root.name);
            System.Console.WriteLine(Dump(root.transform, ""));
            System.Console.WriteLine(string.Join("\n", world.Errors));
        }

        [Fact]
        public void NotAZipShowsLoadError()
        {
            var bad = Path.GetTempFileName();
            File.WriteAllText(bad, "not a zip");
            world.Load(bad, 30);
            Assert.Equal("Load Error Dialog", world.Dialog?.name);
            world.Press();
            ViewerWorld.Frames(2);
            Assert.Null(world.Dialog);
            Assert.Equal(ToolShowMode.Show, ToolShowModeManager.Instance.Mode);
        }

        static string Dump(Transform t, string indent) =>
            indent + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + " [" + string.Join(",", t.gameObject.GetComponents<UnityEngine.Component>().Select(c => c.GetType().Name)) + "]\n"
            + string.Concat(t.Cast<Transform>().Select(c => Dump(c, indent + "  ")));
    }
}
