using UnityEngine;

// Which player this is: the designer (Marquee) or the runtime-only player, which opens straight into run mode.
public class BuildManager : MonoBehaviour
{
    public enum buildType
    {
        bt_MARQUEE,
        bt_MARQUEERUNTIME
    };

    public buildType currentBuildType = buildType.bt_MARQUEE;
}
