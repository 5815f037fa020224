/*
 * A Unity component that loads raw bytes either from a local file or over the network through
 * UnityWebRequest, with helpers that decode the bytes as text or as an image. With localOnly set,
 * Load rejects non-local URIs with ArgumentException. Network and decoding failures throw
 * exceptions.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;

namespace com.jalbero.jm.unity.resource
{
    public class ResourceLoader : MonoBehaviour
    {
        public async Task<byte[]> Load(Uri uri)
        {
            var localResource = uri.IsFile && uri.IsLoopback;

            if (localOnly && !localResource)
            {
                throw new System.ArgumentException();
            }

            if (localResource)
            {
                return await File.ReadAllBytesAsync(uri.LocalPath);
            }
            
            using var request = UnityWebRequest.Get(uri);
            await request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                throw new System.Exception(request.error);
            }

            return request.downloadHandler.data;
        }

        private static readonly Encoding DEFAULT_ENCODING = Encoding.UTF8;

        /// <summary>
        /// Falls back to UTF-8 when no encoding is given.
        /// </summary>
        public async Awaitable<string> LoadText(Uri uri, Encoding encoding = null)
        {
            if (encoding == null)
            {
                encoding = DEFAULT_ENCODING;
            }

            var bytes = await Load(uri);
            return encoding.GetString(bytes);
        }

        public async Awaitable<Texture2D> LoadTexture2D(Uri uri)
        {
            var bytes = await Load(uri);
            // A 0×0 texture is created and LoadImage resizes it to the decoded image. If decoding
            // fails, the texture is destroyed before throwing.
            var texture = new Texture2D(0, 0);

            if (!texture.LoadImage(bytes))
            {
                Destroy(texture);
                throw new System.Exception();
            }

            return texture;
        }

        /// <summary>
        /// Does not go through Load, so localOnly is not applied here, and the content is always
        /// decoded as MPEG audio.
        /// </summary>
        public async Awaitable<AudioClip> LoadAudioClip(Uri uri)
        {
            using var request = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.MPEG);
            await request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                throw new System.Exception(request.error);
            }

            return DownloadHandlerAudioClip.GetContent(request);
        }

        [SerializeField]
        private bool localOnly;
    }
}
