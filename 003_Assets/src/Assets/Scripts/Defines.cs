/*
 * Holds the fixed application mode and EffectOffWhileMoving, a read-only switch that the static
 * constructor sets to false.
 */
using UnityEngine;

namespace Assets.Scripts
{
	public static class Defines
	{
        /// <summary>
        /// ビューワーで動作するアプリケーションモード
        /// </summary>
        public const ApplicationMode AppMode = ApplicationMode.As3DViewer;

        public static bool EffectOffWhileMoving { get; }

		static Defines()
        {
            EffectOffWhileMoving = false;
        }
	}
}
