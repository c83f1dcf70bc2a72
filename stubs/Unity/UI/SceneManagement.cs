// Stand-in for Unity's UnityEngine.SceneManagement (not Unity's code): there are no built scenes here (the host
// builds its scene itself), so LoadScene only says so.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Debug.LogWarning("SceneManager.LoadScene(" + sceneBuildIndex + "): no built scenes in this host");
        }
    }
}
