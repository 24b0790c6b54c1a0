/*
 * LoadAsync returns an IEnumerator, fit for a coroutine, over paths with a compress flag and a
 * cancel token.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// テクスチャの読み込み（Texture2DLoaderLoadedInfo を順に返す）
    /// </summary>
    public interface ITexture2DLoader
    {
        IEnumerator LoadAsync(IEnumerable<string> pathes, bool compress, CancellationToken token);
    }
}
