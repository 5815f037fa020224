// Stand-in for the Unity engine's Resources (UnityEngine), written for this project's build; not the engine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Mesh> builtin = new Dictionary<string, Mesh>();
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

        static Resources() => Engine.Resetting += registered.Clear;

        // The host registers what the project keeps as assets under Resources (prefabs built in code).
        public static void HostRegister(string path, Object asset) => registered[path] = asset;

        // A registered asset, else an image file under Resources/ in the working directory; null when missing.
        public static T Load<T>(string path) where T : Object
        {
            if (registered.TryGetValue(path, out var asset))
                return asset as T;
            if (!typeof(T).IsAssignableFrom(typeof(Texture2D)))
                return null;
            foreach (var ext in imageExtensions)
            {
                string file = Path.Combine(Directory.GetCurrentDirectory(), "Resources", path + ext);
                if (!File.Exists(file))
                    continue;
                var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                return tex.LoadImage(File.ReadAllBytes(file)) ? (T)(Object)tex : null;
            }
            return null;
        }

        // The engine's built-in meshes, by their bounds: cube 1x1x1, sphere of diameter 1, cylinder 1x2x1.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            Vector3 size;
            switch (path)
            {
                case "Cube.fbx": size = Vector3.one; break;
                case "Sphere.fbx": size = Vector3.one; break;
                case "Cylinder.fbx": size = new Vector3(1f, 2f, 1f); break;
                default: throw new ArgumentException("The resource " + path + " could not be loaded from the resource file!");
            }
            lock (builtin)
            {
                if (!builtin.TryGetValue(path, out var mesh))
                    builtin[path] = mesh = new Mesh { name = Path.GetFileNameWithoutExtension(path), bounds = new Bounds(Vector3.zero, size) };
                return mesh as T;
            }
        }
    }
}
