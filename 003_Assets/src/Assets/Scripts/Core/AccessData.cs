/*
 * Loads a scene package from a local zip and also reads single JSON files from zips or Resources.
 * The zip loader first registers color-change data, or hides color change when there is none, then
 * registers action data, then reads the main and component JSON and hands them to
 * FromJsonMultiStreamAsync. That coroutine builds a SceneData, merges the component data into it,
 * sends it to the observer, and then creates its game objects. Every exit path of the zip loader
 * ends in observer.OnCompleted, either directly or through the finally block of
 * FromJsonMultiStreamAsync.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.ColorArrangement;
using Ionic.Zip;
using Ionic.Zlib;
using Assets.Scripts.TateguSimulation;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.Core
{
    static class AccessData
    {
        /// <summary>
        /// The steps run in a fixed order: color change, then actions, then main and component
        /// data. The zip is opened again for each step. When a resource is missing, the observer is
        /// completed without any OnNext.
        /// </summary>
        public static IEnumerator FromJsonMultiZipFileAsync(IObserver<SceneData> observer, CancellationToken token, string zipPath)
        {
            // Waits one frame before any file is read.
            yield return null;

            string color_change_filename = JsonManager.InColorChangeFileName;
            // FromJsonZipFile returns default (null here) when the zip or the entry cannot be
            // opened, so the null check below also covers a missing file.
            var colorchanges = FromJsonZipFile<JsonColorChanges>(zipPath, color_change_filename);

            // An empty colorchanges list is handled the same way as a missing file.
            if (colorchanges != null && colorchanges.colorchanges.Count != 0)
            {
                foreach (var color_change in colorchanges.colorchanges)
                {
                    // Every view point and target code is normalized in place before the data is
                    // passed to RegisterColorChangeAsync.
                    color_change.view_point.Normalize();

                    foreach (var color in color_change.colors)
                    {
                        foreach (var color_coord in color.target_codes)
                        {
                            color_coord.Normalize();
                        }
                    }
                }

                //  色変え登録
                yield return Observable.FromCoroutine(_ => Utils.SingletonMonoBehaviour<ColorChange>.Instance.RegisterColorChangeAsync(colorchanges, new ZipFileTexture2DLoader(zipPath), token))
                    .DoOnCancel(() => DebugWindow.Logging.Warning("RegisterColorChangeAsync Cancelled"))
                    .ToYieldInstruction(false, token);
            }
            else
            {

                // Hides any color change that is currently shown, so a scene without color-change
                // data does not keep the previous one.
                Utils.SingletonMonoBehaviour<ColorChange>.Instance.HideColorChange();
                DebugWindow.Logging.Warning($"There is no color change data.");
            }

            //  アニメーションデータを登録
            {
                string action_filename = JsonManager.InActionFileName;
                // When the action file is missing, registration is skipped. The only log is the
                // warning from FromJsonZipFile.
                var action = FromJsonZipFile<JsonActionData>(zipPath, action_filename);

                if (action != null)
                {
                    // KeepCompatibility runs before the units are normalized and registered, so
                    // both steps see the adjusted data.
                    action.KeepCompatibility();

                    foreach (var action_unit in action.ActionData)
                    {
                        foreach (var unit in action_unit.ActionUnit)
                        {
                            unit.Normalize();
                        }
                    }
                    Utils.SingletonMonoBehaviour<ActionFactory>.Instance.Register(action);
                }


            }

            // This zip stays open until the nested coroutine finishes, because the component
            // stream is read during MergeComponentData.
            using (var zip = Utils.DotNetZipUtils.GetZipFileFromLocalStorage(zipPath))
            {
                // Entries are opened with the password from appPrefs.DataPassword, the same one
                // the helper methods below use.
                using (var main_file_stream = Utils.DotNetZipUtils.OpenReader(zip, JsonManager.InResourceFileName, Utils.SingletonMonoBehaviour<Main>.Instance.appPrefs.DataPassword))
                {
                    if(zip == null)
                    {
                        DebugWindow.Logging.Warning("Failed to load resource '"+zipPath+"'");
                        observer.OnCompleted();
                        yield break;
                    }
                    if (main_file_stream == null)
                    {
                        DebugWindow.Logging.Warning("Failed to load resource '" + zipPath + "' -> '"+JsonManager.InResourceFileName+"'");
                        observer.OnCompleted();
                        yield break;
                    }

                    // The main JSON is read into a string. The component JSON stays a stream and
                    // is passed on unread.
                    string mainJson = string.Empty;
                    using (var main_stream_reader = new StreamReader(main_file_stream))
					{
						mainJson = main_stream_reader.ReadToEnd();
					}

					using (var sub_file_stream = Utils.DotNetZipUtils.OpenReader(zip, JsonManager.InComponentFileName, Utils.SingletonMonoBehaviour<Main>.Instance.appPrefs.DataPassword))
					{
						if (sub_file_stream == null)
						{
                            DebugWindow.Logging.Warning("Failed to load resource '" + zipPath + "' -> '" + JsonManager.InComponentFileName + "'");
                            observer.OnCompleted();
							yield break;
						}

						// The reader must not be disposed before FromJsonMultiStreamAsync has
						// finished with it, so the yield sits inside this using block.
						using (var sub_stream_reader = new StreamReader(sub_file_stream))
						{
                            // ToYieldInstruction(false, token) does not rethrow errors from the
                            // inner coroutine, and it stops waiting once the token is cancelled.
                            yield return Observable.FromCoroutine(_ => AccessData.FromJsonMultiStreamAsync(observer, token, mainJson, sub_stream_reader, new ZipFileTexture2DLoader(zipPath)))
                                .DoOnCancel(() => DebugWindow.Logging.Warning("FromJsonMultiStreamAsync Cancelled"))
                                .ToYieldInstruction(false, token);
                        }
					}
                }
            }
        }

        /// <summary>
        /// The finally block calls observer.OnCompleted on every exit, including cancellation and
        /// early yield breaks. OnNext is sent only when both JSON parts deserialize and no
        /// cancellation was requested.
        /// </summary>
        public static IEnumerator FromJsonMultiStreamAsync(IObserver<SceneData> observer, CancellationToken token, string mainJson, TextReader subStreamReader, ITexture2DLoader textureLoader)
        {
            try
            {
                // Checking first avoids parsing when the load was cancelled while waiting.
                if (token.IsCancellationRequested) yield break;

                //  main.json のデシリアライズ
                SceneData sceneData;
                try
                {
                    // A constructor exception (for example, malformed main JSON) is logged and
                    // ends the load with no OnNext.
                    sceneData = new SceneData(mainJson, textureLoader);
                }
                catch (Exception e)
                {
                    DebugWindow.Logging.Error($"{e}");
                    yield break;
                }

                //  component.json のデシリアライズ
                yield return sceneData.MergeComponentData(subStreamReader, token);

                //  デシリアライズ完了
                try
                {
                    // Checked again after the merge, which can take several frames.
                    if (token.IsCancellationRequested) yield break;
                    observer.OnNext(sceneData);
                    DebugWindow.Logging.Debug($"Json data has been deserialized.");
                }
                catch (Exception e)
                {
                    DebugWindow.Logging.Error($"{e}");
                    yield break;
                }

                //  GameObjectの生成
                {
                    // Game objects are created only after OnNext, so subscribers receive the
                    // SceneData before its objects exist.
                    var coroutine = sceneData?.CreateGameObjects(token);
                    yield return coroutine;
                }
            }
            finally
            {
                observer.OnCompleted();
                DebugWindow.Logging.Debug($"OnCompleted have been called.");
            }

            // Reached only when the try block runs to its end, after OnCompleted has already been
            // logged.
            DebugWindow.Logging.Debug($"All game objects have been created.");
        }

        /// <summary>
        /// Returns default when no TextAsset exists at the Resources path.
        /// </summary>
        public static T FromJsonResource<T>(string path)
        {
            var file = Resources.Load<TextAsset>(path);
            if (file == null)
            {
                return default;
            }

            using (var reader = new StringReader(file.text))
            {
                return FromJsonStream<T>(reader);
            }
        }

        /// <summary>
        /// Does the same as FromJsonZipFile, but the zip comes from Resources instead of local
        /// storage. Returns default when the zip or the entry cannot be opened.
        /// </summary>
        public static T FromJsonZipResource<T>(string zipPath, string fileName)
        {
            using (var zip = Utils.DotNetZipUtils.GetZipFileFromResource(zipPath))
            {
                using (var file_stream = Utils.DotNetZipUtils.OpenReader(zip, fileName, Utils.SingletonMonoBehaviour<Main>.Instance.appPrefs.DataPassword))
                {
                    if (zip==null)
                    {
                        DebugWindow.Logging.Warning("Failed to load resource '"+zipPath+"'");
                        return default;
                    }
                    if (file_stream == null)
                    {
                        DebugWindow.Logging.Warning("Failed to load resource '" + zipPath + "' -> '" + fileName + "'");
                        return default;
                    }

                    using (var reader = new StreamReader(file_stream))
                    {
                        return FromJsonStream<T>(reader);
                    }
                }
            }
        }

        public static T FromJsonZipFile<T>(string zipPath, string fileName)
        {
            using (var zip = Utils.DotNetZipUtils.GetZipFileFromLocalStorage(zipPath))
            {
                using (var file_stream = Utils.DotNetZipUtils.OpenReader(zip, fileName, Utils.SingletonMonoBehaviour<Main>.Instance.appPrefs.DataPassword))
                {
                    if (zip == null)
                    {
                        DebugWindow.Logging.Warning("Failed to load resource '" + zipPath + "'");
                        return default;
                    }
                    if (file_stream == null)
                    {
                        DebugWindow.Logging.Warning("Failed to load resource '" + zipPath + "' -> '" + fileName + "'");
                        return default;
                    }


                    using (var reader = new StreamReader(file_stream))
                    {
                        return FromJsonStream<T>(reader);
                    }
                }
            }
        }


        /// <summary>
        /// Reads the whole text and parses it with Unity's JsonUtility, so T must be a type
        /// JsonUtility can fill.
        /// </summary>
        static public T FromJsonStream<T>(TextReader reader)
        {
            var json = reader.ReadToEnd();
            return JsonUtility.FromJson<T>(json);
        }

        public static void ToJsonFileAsync()
        {
            throw new NotSupportedException();
        }
    }
}
