/*
 * Extension methods that reconfigure a Standard-shader material at run time. SetMode looks up the
 * row for the requested rendering mode in a fixed table and applies each setting that mode depends
 * on. These are the mode float, RenderType tag, blend factors, depth write, three alpha keywords
 * and render queue. SetMainTex and SetAlphaTex assign textures, and SetAlphaTex also turns on a
 * keyword.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Scripts.Lib.Shader
{
    public static class StandardShaderLib
    {
        /// <summary>
        /// StandardShaderのレンダリングモード定義
        /// </summary>
        public enum Mode : byte
        {
            // https://docs.unity3d.com/Manual/StandardShaderMaterialParameterRenderingMode.html
            // https://docs.unity3d.com/Manual/StandardShaderMaterialParameterSmoothness.html
            Opaque   = 0,
            Cutout   = 1,
            Fade     = 2,
            Transparent = 3
        }

        /// <summary>
        /// モードごとに設定しなければならない値の対応表
        /// </summary>
        private sealed class ModeInfo
        {
            public readonly Mode Mode;
            public readonly string RenderType;
            public readonly BlendMode SrcBlend;
            public readonly BlendMode DstBlend;
            /// <summary>
            /// A value of 1 enables depth writes and 0 disables them; the int is passed straight to
            /// _ZWrite.
            /// </summary>
            public readonly int ZWrite;
            public readonly bool AlphaTestOn;
            public readonly bool AlphaBlendOn;
            public readonly bool AlphaPreMultiplyOn;
            public readonly RenderQueue RenderQueue;

            public ModeInfo(
                Mode mode,
                string renderType,
                BlendMode srcBlend,
                BlendMode dstBlend,
                int zWrite,
                bool alphaTestOn,
                bool alphaBlendOn,
                bool alphaPreMultiplyOn,
                RenderQueue renderQueue)
            {
                this.Mode = mode;
                this.RenderType = renderType;
                this.SrcBlend = srcBlend;
                this.DstBlend = dstBlend;
                this.ZWrite = zWrite;
                this.AlphaTestOn = alphaTestOn;
                this.AlphaBlendOn = alphaBlendOn;
                this.AlphaPreMultiplyOn = alphaPreMultiplyOn;
                this.RenderQueue = renderQueue;
            }

            public int RenderQueueInt { get { return (int)RenderQueue; } }


            public void SetModeTo(Material mat)
            {
                // Setting _Mode alone is not enough, so each value below is also set explicitly to
                // make the material match the chosen mode.
                mat.SetFloat("_Mode", (byte)Mode);
                mat.SetOverrideTag("RenderType", RenderType);
                mat.SetInt("_SrcBlend", (int)SrcBlend);
                mat.SetInt("_DstBlend", (int)DstBlend);
                mat.SetInt("_ZWrite", ZWrite);

                // Each keyword is switched both ways, so changing from Cutout to Fade turns
                // _ALPHATEST_ON off as well as _ALPHABLEND_ON on.
                OnOffKeyword(mat, "_ALPHATEST_ON", AlphaTestOn);
                OnOffKeyword(mat, "_ALPHABLEND_ON", AlphaBlendOn);
                OnOffKeyword(mat, "_ALPHAPREMULTIPLY_ON", AlphaPreMultiplyOn);

                // For Opaque the table stores −1, which tells Unity to use the shader's own queue.
                mat.renderQueue = (int)RenderQueue;
            }

            /// <summary>
            /// The three keyword lines share this helper so that each flag maps to either an enable
            /// or a disable call.
            /// </summary>
            private static void OnOffKeyword(Material mat, string keyword, bool val)
            {
                if (val)
                    mat.EnableKeyword(keyword);
                else
                    mat.DisableKeyword(keyword);
            }
        }

        /// <summary>
        /// シェーダー既定のレンダーキューを使う指定
        /// </summary>
        private const RenderQueue ShaderDefaultRenderQueue = (RenderQueue)(-1);

        /// <summary>
        /// The table has one row per Mode value. Opaque and Cutout write depth with One/Zero
        /// blending, and Fade blends with SrcAlpha/OneMinusSrcAlpha. Transparent uses
        /// One/OneMinusSrcAlpha with premultiplied alpha. Both transparent rows share the
        /// Transparent tag and queue.
        /// </summary>
        private static readonly ModeInfo[] ModeInfos = new ModeInfo[]
        {
            new ModeInfo(Mode.Opaque,
                         "Opaque",
                         BlendMode.One,
                         BlendMode.Zero,
                         1,
                         false,
                         false,
                         false,
                         ShaderDefaultRenderQueue),
            new ModeInfo(Mode.Cutout,
                         "TransparentCutout",
                         BlendMode.One,
                         BlendMode.Zero,
                         1,
                         true,
                         false,
                         false,
                         RenderQueue.AlphaTest),
            new ModeInfo(Mode.Fade,
                         "Transparent",
                         BlendMode.SrcAlpha,
                         BlendMode.OneMinusSrcAlpha,
                         0,
                         false,
                         true,
                         false,
                         RenderQueue.Transparent),
            new ModeInfo(Mode.Transparent,
                         "Transparent",
                         BlendMode.One,
                         BlendMode.OneMinusSrcAlpha,
                         0,
                         false,
                         false,
                         true,
                         RenderQueue.Transparent)
        };

        public static void SetMainTex(this Material mat, Texture tex)
        {
            mat.SetTexture("_MainTex", tex);
        }

        public static void SetAlphaTex(this Material mat, Texture tex)
        {
            mat.SetTexture("_AlphaTex", tex);
            // Unlike SetMainTex, this also enables the _ALPHATEX_ON keyword.
            mat.EnableKeyword("_ALPHATEX_ON");
        }

        public static void SetMode(this Material mat, Mode mode)
        {
            // A mode value outside the table, such as a byte cast to 4, finds no row and leaves
            // the material unchanged.
            var info = ModeInfos.FirstOrDefault(i => i.Mode == mode);
            if (info != null) info.SetModeTo(mat);
        }
    }
}
