// The start scene as Unity would load it: registers the scenes and prefabs that the game's code
// loads by name, then loads the first scene and runs a first frame.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Boot
    {
        public const string FirstScene = "Start";

        /// <summary>Registers everything and loads the first scene.</summary>
        public static void Start()
        {
            Engine.Reset();
            Register();
            SceneManager.StartFirstScene(FirstScene);
            Engine.Step();
        }

        static void Register()
        {
            Engine.RegisterScene(FirstScene, () => { new GameObject("Main Camera"); });
        }
    }
}
