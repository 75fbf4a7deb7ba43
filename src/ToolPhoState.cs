/*
 * Static helpers that classify game states and player play types.
 */
using UnityEngine;

public class ToolPhoState : MonoBehaviour
{
    /// <summary>
    /// The range is inclusive at both ends and follows the numeric order of the enum values.
    /// </summary>
    public static bool InStateRange(EnumState enState, EnumState enStateStart, EnumState enStateEnd)
    {
        if (enState < enStateStart) { return false; }
        if (enState > enStateEnd) { return false; }
        return true;
    }

    public static bool InSitSeat(EnumPlayType enumPlay)
    {
        // Every play type other than Emply and Guest counts as seated.
        if (enumPlay == EnumPlayType.Emply) { return false; }
        if (enumPlay == EnumPlayType.Guest) { return false; }
        return true;
    }

    public static bool InSitPlay(EnumPlayType enumPlay)
    {
        // Only Play and ShowCard count as playing.
        if (enumPlay == EnumPlayType.Play) { return true; }
        if (enumPlay == EnumPlayType.ShowCard) { return true; }
        return false;
    }
}
