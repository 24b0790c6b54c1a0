using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Assets.Scripts.Core;
using Ionic.Zip;

namespace Viewer.Tests
{
    // A small house data file (zip) written in code: two floors, an outer wall (Siding) and two floors (Wood, textures/wood.png), two point lights.
    // Entries are plain strings/bytes by name: replace or add any (With), drop any (Without), then Write.
    public sealed class HouseData
    {
        public static readonly int Wall = (int)BuzaiType.外壁, Floor = (int)BuzaiType.床;
        public readonly Dictionary<string, byte[]> Entries = new Dictionary<string, byte[]>();
        public string Password;

        public HouseData(string dataVersion = "1.3.1")
        {
            With("app.json", "{\"data_version\":\"" + dataVersion + "\",\"product_name\":\"Example\",\"product_version\":\"1.0.0\"}");
            With("plan.json", "{\"plan\":{\"owner_name\":\"山田\",\"owner_name_suffix\":\"様邸\",\"floors\":[" + PlanFloor(1, 0.5) + "," + PlanFloor(2, 3.3) + "]}}");
            With("model.json", "{\"name\":\"House\",\"component\":[],\"light\":{\"point_light\":[" + PointLight("PL1", 2.3) + "," + PointLight("PL2", 5.2) + "],\"spot_light\":[]},\"billboard\":[]}");
            With("components.json",
                Component("3D立体(壁)", Part("外壁", "", 10001, MeshPart("外壁", "W1", Wall, "0,0,0,6,0,0,6,5.6,0,0,5.6,0", "0,0,-1,0,0,-1,0,0,-1,0,0,-1"))) + "\n" +
                Component("3D立体(床)", Part("1F床", "wood.png", 10002, MeshPart("1F床", "F1", Floor, "0,0.5,0,6,0.5,0,6,0.5,5,0,0.5,5", "0,1,0,0,1,0,0,1,0,0,1,0")) + "," +
                                       Part("2F床", "wood.png", 10002, MeshPart("2F床", "F2", Floor, "0,3.3,0,6,3.3,0,6,3.3,5,0,3.3,5", "0,1,0,0,1,0,0,1,0,0,1,0"))));
            Entries["textures/wood.png"] = Png(8, 4, Color.SaddleBrown);
        }

        public HouseData With(string name, string json) { Entries[name] = Encoding.UTF8.GetBytes(json); return this; }
        public HouseData Without(string name) { Entries.Remove(name); return this; }

        public static string PlanFloor(int floor, double floorBase) =>
            $"{{\"floor\":{floor},\"coords\":[0,0,6,0,6,5,0,5],\"num_of_coords\":[4],\"floor_height\":2.8,\"floor_base\":{floorBase},\"is_koyaura\":false}}";
        public static string PointLight(string name, double y) =>
            $"{{\"name\":\"{name}\",\"article_name\":\"DL\",\"intensity\":2,\"color\":\"#FFF0E0\",\"shadow_mode\":false,\"position\":[3,{y},2.5]}}";
        // One line of components.json.
        public static string Component(string name, params string[] parts) => $"{{\"name\":\"{name}\",\"parts\":[{string.Join(",", parts)}]}}";
        public static string Part(string name, string textureUrl, int baseMaterial, params string[] meshParts) =>
            $"{{\"name\":\"{name}\",\"texture_url\":\"{textureUrl}\",\"base_material\":{baseMaterial},\"mesh_part\":[{string.Join(",", meshParts)}],\"sphere_part\":[],\"cylinder_part\":[]}}";
        // A quad: 4 positions, uvs and normals, 2 triangles.
        public static string MeshPart(string name, string code, int buzaiType, string positions, string normals) =>
            $"{{\"name\":\"{name}\",\"code\":\"{code}\",\"buzai_type\":{buzaiType},\"positions\":[{positions}],\"uvs\":[0,0,1,0,1,1,0,1],\"normals\":[{normals}],\"indices\":[0,2,1,0,3,2]}}";

        public static byte[] Png(int width, int height, Color color)
        {
            using (var bmp = new System.Drawing.Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(color);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        // Writes the zip (entries at the root, ASCII names; encrypted with Password when set) and returns its path.
        public string Write(string path = null)
        {
            path = path ?? Path.Combine(Path.GetTempPath(), "house_" + Guid.NewGuid().ToString("N") + ".asvf");
            using (var zip = new ZipFile())
            {
                if (Password != null) { zip.Password = Password; zip.Encryption = EncryptionAlgorithm.PkzipWeak; }
                foreach (var e in Entries) zip.AddEntry(e.Key, e.Value);
                zip.Save(path);
            }
            return path;
        }
    }
}
