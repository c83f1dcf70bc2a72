/*
 * Keeps a RawImage showing an NDI stream by giving the receiver a render texture that matches the
 * stream's size.
 */
using UnityEngine;
using UnityEngine.UI;
using Klak.Ndi;
using System.IO;

public class AlrotecTypeNDIRx : MonoBehaviour
{
    public UnityEngine.RenderTexture rt;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (gameObject.GetComponent<NdiReceiver>())
        {
            int width = gameObject.GetComponent<NdiReceiver>().streamWidth;
            int height = gameObject.GetComponent<NdiReceiver>().streamHeight;
            // A zero width or height means no frame has arrived yet, so the existing texture is
            // kept.
            if (width > 0 && height > 0)
            {
                // For example, when the stream changes from 1280x720 to 1920x1080, the old texture
                // is destroyed and a new 1920x1080 one with no depth buffer is bound to both the
                // image and the receiver.
                if (rt == null || width != rt.width ||  height != rt.height)
                {
                    if (rt != null)
                    {
                        Destroy(rt);
                    }
                    rt = new RenderTexture(gameObject.GetComponent<NdiReceiver>().streamWidth, gameObject.GetComponent<NdiReceiver>().streamHeight, 0);
                    rt.Create();
                    gameObject.GetComponent<RawImage>().texture = rt;
                    gameObject.GetComponent<NdiReceiver>().targetTexture = rt;
                }
            }
        }

    }

}
