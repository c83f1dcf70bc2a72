// Stand-in for the KlakNDI package (Klak.Ndi, the project's modified copy), not its code: the source list and the
// receiver that src/ uses. NDI is a device network: the sources are the names a host or test puts in
// NdiManager.SourceNames, and a receiver's stream size is what the host or test sets on it; no video is received.
using System.Collections.Generic;
using UnityEngine;

namespace Klak.Ndi
{
    public static class NdiManager
    {
        public static readonly List<string> SourceNames = new List<string>();

        public static string[] GetSourceNames() => SourceNames.ToArray();
    }

    public class NdiReceiver : MonoBehaviour
    {
        public string sourceName;
        public RenderTexture targetTexture;
        public int streamWidth, streamHeight;
    }
}
