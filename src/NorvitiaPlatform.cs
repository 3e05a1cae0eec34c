/*
 * Holds the build platform in a static field, PC by default, and on construction runs
 * platform-specific setup. It then hands itself to the IAP system's Setup when that instance
 * exists. For PC-like platforms the setup instantiates the matching platform prefab from
 * Globals.sceneLoad and keeps it across scene loads; the iOS and Android setups do nothing.
 */
using UnityEngine;
using System.Security.Cryptography;

/// <summary>
/// Some platform differences take place, and one can compile for a special platform.
/// </summary>
public class NorvitiaPlatform {
    public enum PlatformType {
        iOS = 0x0,
        GooglePlay = 0x1,
        Amazon = 0x2,
        PC = 0x5,
        MacAppStore = 0x6,
        Web = 0xC,
        WindowsUniversal = 0x10,
        AmazonUnderground = 0x11,
        None = 100
    };
    /// <summary>
    /// Read by the constructor and by the URL switches in the network code, so it must be set
    /// before a platform object is constructed.
    /// </summary>
    public static NorvitiaPlatform.PlatformType platformType = NorvitiaPlatform.PlatformType.PC;

    public NorvitiaPlatform() {

        // AmazonUnderground has no case, so it skips initialisation but still reaches the IAP
        // Setup below.
        switch (platformType)
        {
            case PlatformType.iOS:
                InitIOS();
                break;
            case PlatformType.GooglePlay:
            case PlatformType.Amazon:
                InitAndroid();
                break;
            case PlatformType.PC:
            case PlatformType.MacAppStore:
            case PlatformType.Web:
            case PlatformType.WindowsUniversal:
                InitPC();
                break;
            case PlatformType.None:
                {
                    Globals.Log("Wrong NorvitiaPlatform type.");
                }
                break;
        }

        if (NorvitiaIapSystem.Instance != null)
        {
            NorvitiaIapSystem.Instance.Setup(this);
        }
    }

    void InitIOS()
    {

    }

    void InitAndroid()
    {

    }

    void InitPC()
    {
        // The platform is similar in every way for PC as for Web version.
        GameObject gameObj = null;

        // MacAppStore, PC, Web and WindowsUniversal each map to their own prefab; a null prefab
        // leaves gameObj null and creates nothing.
        if (platformType == PlatformType.MacAppStore)
        {
            if (Globals.sceneLoad.PrefabPlatformMacAppStore != null)
            {
                gameObj = (GameObject)GameObject.Instantiate(Globals.sceneLoad.PrefabPlatformMacAppStore);
            }
        }
        else
        if (platformType == PlatformType.PC)
        {
            if (Globals.sceneLoad.PrefabPlatformPc != null)
            {
                gameObj = (GameObject)GameObject.Instantiate(Globals.sceneLoad.PrefabPlatformPc);
            }
        }
        else
        if (platformType == PlatformType.Web)
        {
            if (Globals.sceneLoad.PrefabPlatformWeb != null)
            {
                gameObj = (GameObject)GameObject.Instantiate(Globals.sceneLoad.PrefabPlatformWeb);
            }
        }
        else
        if (platformType == PlatformType.WindowsUniversal)
        {
            if (Globals.sceneLoad.PrefabPlatformWindowsUniversal != null)
            {
                gameObj = (GameObject)GameObject.Instantiate(Globals.sceneLoad.PrefabPlatformWindowsUniversal);
            }
        }
        if (gameObj != null)
        {
            // Applied to the new instance so the platform object outlives scene changes.
            GameObject.DontDestroyOnLoad(gameObj);
        }
    }
}
