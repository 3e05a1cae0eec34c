// Stand-in for the game's ad plugins (banner and interstitial): they keep the feed's ad text and
// never have an ad ready.
using UnityEngine;

public class NorvitiaAdBanner : MonoBehaviour
{
    public string TextFile { get; private set; }

    public bool IsReady { get { return false; } }

    public void ProcessTextFile(string text)
    {
        TextFile = text;
    }

    public void ButtonClickedAd()
    {
    }
}

public class NorvitiaAdInterstitial : MonoBehaviour
{
    public string TextFile { get; private set; }

    public void ProcessTextFile(string text)
    {
        TextFile = text;
    }
}
