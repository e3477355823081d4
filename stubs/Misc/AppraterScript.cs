// Stand-in for the app-rater asset's AppraterScript, written for this build: no store rating
// popup is shown; each request is counted (cleared on Host.Resetting) so a test can see it.
using UnityEngine;

public static class AppraterScript
{
    public static int PopupCount;

    static AppraterScript()
    {
        Host.Resetting += () => PopupCount = 0;
    }

    public static void ShowRaterPopup() => PopupCount++;
}
