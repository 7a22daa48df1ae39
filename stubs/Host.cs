// The host's part of the engine stand-in (not Unity's API): what Unity's player or editor does
// around the scripts. It loads a scene that a callback builds, runs frames in real time, passes on
// the player's keys and drags, and switches to edit mode.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace EngineStandIn
{
    public static class Host
    {
        /// <summary>
        /// Unloads the scene before, builds the new one and wakes its behaviours once all its
        /// objects stand; sceneLoaded follows in play mode.
        /// </summary>
        public static void LoadScene(string name, Action build)
        {
            Engine.Unload();
            Triggers.Step(false);
            Engine.Loading = true;
            try
            {
                build();
            }
            finally
            {
                Engine.LoadFinished();
            }

            if (Application.isPlaying) SceneManager.RaiseSceneLoaded(new Scene(name));
        }

        /// <summary>
        /// A GameObject kept out of the scene, as a prefab asset is: its children with it.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            return new GameObject(name) { isPrefab = true };
        }

        public static void SetEditMode(bool editMode)
        {
            Application.isEditor = editMode;
            Application.isPlaying = !editMode;
        }

        /// <summary>
        /// Each frame: the trigger messages, Start where due, Update of every running behaviour,
        /// then Time.time moves on by Time.deltaTime; a frame takes at least deltaTime of real
        /// time.
        /// </summary>
        public static void RunFrames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                var frameTime = Stopwatch.StartNew();
                if (Application.isPlaying) Triggers.Step(true);
                var behaviours = Engine.RunningBehaviours();
                foreach (var behaviour in behaviours.Where(b => !b.started).ToList())
                {
                    if (!Engine.Runs(behaviour) || !behaviour.enabled) continue;
                    behaviour.started = true;
                    Engine.Send(behaviour, "Start");
                }

                foreach (var behaviour in behaviours.Where(b => b.started))
                {
                    if (Engine.Runs(behaviour) && behaviour.enabled) Engine.Send(behaviour, "Update");
                }

                Time.time += Time.deltaTime;
                Input.keysDown.Clear();
                var rest = TimeSpan.FromSeconds(Time.deltaTime) - frameTime.Elapsed;
                if (rest > TimeSpan.Zero) Thread.Sleep(rest);
            }
        }

        public static void RunSeconds(float seconds)
        {
            RunFrames((int)Math.Ceiling(seconds / Time.deltaTime));
        }

        /// <summary>
        /// Holds the key down for one frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            Input.keysDown.Add(key);
            RunFrames(1);
        }

        /// <summary>
        /// Drags the pointer from where it is to the screen position over the given frames:
        /// OnBeginDrag, OnDrag in each frame of the move, then OnEndDrag, as the event system
        /// calls the target's handlers.
        /// </summary>
        public static void Drag(GameObject target, Vector3 screenPosition, int frames)
        {
            var eventData = new PointerEventData();
            var start = Input.mousePosition;
            foreach (var handler in target.GetComponents<IBeginDragHandler>()) handler.OnBeginDrag(eventData);
            RunFrames(1);
            for (var i = 1; i <= frames; i++)
            {
                Input.mousePosition = start + (screenPosition - start) * ((float)i / frames);
                foreach (var handler in target.GetComponents<IDragHandler>()) handler.OnDrag(eventData);
                RunFrames(1);
            }

            foreach (var handler in target.GetComponents<IEndDragHandler>()) handler.OnEndDrag(eventData);
            RunFrames(1);
        }
    }
}
