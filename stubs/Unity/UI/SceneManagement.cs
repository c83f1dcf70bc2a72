// Stand-in for Unity's UnityEngine.SceneManagement (not Unity's code): there are no scene files here, so LoadScene
// hands the scene's build index to whatever the host set in sceneLoader (the host builds its scenes itself).
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static Action<int> sceneLoader;

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneLoader == null) Debug.LogWarning("SceneManager.LoadScene(" + sceneBuildIndex + "): the host set no sceneLoader");
            else sceneLoader(sceneBuildIndex);
        }
    }
}
