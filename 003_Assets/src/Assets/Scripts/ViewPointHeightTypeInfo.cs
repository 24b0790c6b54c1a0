/*
 * Fixed table linking each viewpoint height type to an eye height and a display name, with lookups
 * in both directions.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Scripts
{
	public sealed class ViewPointHeightTypeInfo
	{
		public static readonly ViewPointHeightTypeInfo[] Infos =
		{
			new ViewPointHeightTypeInfo(ViewPointHeightType.Man, 1.55f, "男性視点"),
			new ViewPointHeightTypeInfo(ViewPointHeightType.Woman, 1.40f, "女性視点"),
			new ViewPointHeightTypeInfo(ViewPointHeightType.Child, 1.05f, "子供視点")
		};

		public readonly ViewPointHeightType Type;
		public readonly float Height;
		public readonly string Name;

		public ViewPointHeightTypeInfo(ViewPointHeightType type, float height, string name)
		{
			Type = type;
			Height = height;
			Name = name;
		}

		public static ViewPointHeightTypeInfo FindInfo(ViewPointHeightType type)
		{
			// Types missing from Infos, such as ViewPointHeightType.None, give null, which
			// GetHeight and GetName turn into 0 and an empty string.
			return Infos.FirstOrDefault(i => i.Type == type);
		}

		public static float GetHeight(ViewPointHeightType type)
		{
			var info = FindInfo(type);
			return info?.Height ?? 0f;
		}

		public static string GetName(ViewPointHeightType type)
		{
			var info = FindInfo(type);
			return info?.Name ?? "";
		}

		public static ViewPointHeightType GetTypeFromHeight(float height)
		{
			// Approximate matching lets a computed 1.4f still map to Woman, and any other height
			// gives None.
			var info = Infos.FirstOrDefault(i => Mathf.Approximately(i.Height, height));
			return info?.Type ?? ViewPointHeightType.None;
		}
	}
}
