/*
 * Exposes the light that is enabled only while ThumbnailCamera renders.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.Thumbnail
{
	public class ThumbnailSunLight : SingletonMonoBehaviour<ThumbnailSunLight>
	{
		public Light Light
		{
			get { return GetComponent<Light>(); }
		}
	}
}
