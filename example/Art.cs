/*
 * Factory helpers that build the scene objects the example needs from code: materials on the URP
 * Lit shader, blank textures, silent audio clips, animator controllers from lists of state names,
 * and game objects for cameras, lights, particles, meshes and level blocks. Scenes calls these
 * helpers while it builds a scene. The only state kept here is the shared SfxIds list. Helpers
 * that take a parent attach with SetParent(parent, false), so the local position given is kept,
 * and a null parent leaves the object at the scene root.
 */
using System.Collections.Generic;
using Lanlerix.Audio;
using UnityEngine;

namespace Lanlerix.Example
{
    /// <summary>
    /// Blank placeholders for the missing art: plain materials, small blank textures, silent
    /// clips and animator controllers that list the states the code plays.
    /// </summary>
    public static class Art
    {
        /// <summary>
        /// Each call makes a new Material, so two calls with the same color give separate
        /// instances. Player keeps one result and assigns it to several slots so they share a
        /// single material.
        /// </summary>
        public static Material Mat(Color color) => new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = color };

        public static Texture2D Blank(int width = 16, int height = 9) => new Texture2D(width, height);

        /// <summary>
        /// The sample count is 44100 per second of mono audio, so the default 0.5 s gives 22050
        /// samples. The id becomes the clip's name.
        /// </summary>
        public static AudioClip Silence(string id, float seconds = 0.5f) => AudioClip.Create(id, (int)(44100 * seconds), 1, 44100, false);

        /// <summary>
        /// The states become the only entry of the outer array, while Player builds a controller
        /// with two entries directly. The floats are passed through as parameter names.
        /// </summary>
        public static RuntimeAnimatorController Controller(string[] states, params string[] floats)
            => new RuntimeAnimatorController(new[] { states }, floats);

        /// <summary>An Animator on a child of parent, as imported models carry it.</summary>
        public static Animator Animated(Transform parent, RuntimeAnimatorController controller)
        {
            var model = new GameObject("Model");
            model.transform.SetParent(parent, false);
            var a = model.AddComponent<Animator>();
            a.runtimeAnimatorController = controller;
            return a;
        }

        /// <summary>A primitive mesh with no collider: a look-only body part.</summary>
        public static GameObject Piece(string name, PrimitiveType type, Transform parent, Vector3 localPosition, Vector3 scale, Material material = null)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            // DestroyImmediate removes the collider at once rather than at the end of the frame,
            // so the piece never collides, even in the frame it is built.
            Object.DestroyImmediate(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localScale = scale;
            if (material != null) go.GetComponent<Renderer>().sharedMaterial = material;
            return go;
        }

        /// <summary>A solid block of the level: ground, wall or house.</summary>
        public static GameObject Block(string name, Vector3 position, Vector3 size, Material material)
        {
            // Unlike Piece, a block keeps its collider and is placed in world space with no
            // parent. Its scale is its size in metres, because a unit cube is 1 on each side.
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.position = position;
            go.transform.localScale = size;
            go.GetComponent<Renderer>().sharedMaterial = material;
            return go;
        }

        public static LanlerixSfx Sfx(params string[] ids)
        {
            var sfx = new GameObject("Sfx").AddComponent<LanlerixSfx>();
            foreach (var id in ids)
                sfx.banks.Add(new LanlerixSfx.Bank { id = id, clips = new[] { Silence(id), Silence(id + "_2") } });
            return sfx;
        }

        public static LanlerixMusic Music(string startTrack, params string[] ids)
        {
            var music = new GameObject("Music").AddComponent<LanlerixMusic>();
            music.startTrack = startTrack;
            foreach (var id in ids) music.tracks.Add(new LanlerixMusic.Track { id = id, clip = Silence(id, 60f) });
            return music;
        }

        public static Camera Cam(string name, Transform parent, bool main)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            if (main) go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        public static Light Lamp(string name, LightType type, Vector3 position, float intensity, Color color)
        {
            var light = new GameObject(name).AddComponent<Light>();
            light.type = type;
            light.transform.position = position;
            light.intensity = intensity;
            light.color = color;
            return light;
        }

        public static ParticleSystem Particles(string name, Transform parent, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.playOnAwake = false;
            ps.GetComponent<ParticleSystemRenderer>().sharedMaterial = Mat(new Color(1f, 0.48f, 0.1f));
            return ps;
        }

        /// <summary>
        /// These are the sixteen effect ids that Village and Limbo load in full. Menu and Execution
        /// pass shorter lists of their own.
        /// </summary>
        public static readonly List<string> SfxIds = new List<string>
        {
            "fire_burst", "swing", "punch_heavy", "punch_light", "explosion", "cloth", "land", "footstep_snow",
            "splash", "metal_clank", "blade", "hurt_hit", "wood_hit", "grunt", "death", "bow_release",
        };
    }
}
