using System.Collections.Generic;

/// <summary>
/// Rank from experience, by the thresholds of title data rank1..rank5.
/// </summary>
public static class Rank
{
    static int[] thresholds = new int[0];

    public static void Init(Dictionary<string, string> titleData)
    {
        var list = new List<int>();
        for (int i = 1; i <= 5; i++)
        {
            string value;
            if (titleData != null && titleData.TryGetValue("rank" + i, out value))
                list.Add(int.Parse(value));
        }
        thresholds = list.ToArray();
    }

    /// <summary>
    /// The number of thresholds the experience has reached: 0 below rank1, 5 at rank5 or more.
    /// </summary>
    public static int GetRank(int exp)
    {
        int rank = 0;
        foreach (int threshold in thresholds)
        {
            if (exp >= threshold)
                rank++;
        }
        return rank;
    }
}
