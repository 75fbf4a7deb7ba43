/*
 * Draws one player's balance history as a line chart on a scrollable UI panel, and a scrolling
 * list of history entries. At each round the chart shows a balance label, a total-money label and
 * one score label per hand. DrawLine walks PokdengMain.Singleton.result in dictionary order, one
 * chart column per round, and takes its line and labels from PoolObject. DrawHistroyEntry instead
 * instantiates one HistoryEntry per round. CleanUpTemp deactivates the drawn labels and destroys
 * the history entries, so it is called before a redraw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Pokdeng;
using UnityEngine.UI;

[System.Serializable]
public class GraphDrawer 
{
    [Header("Setting")]
    public Rect space;
    public Color[] textColor;
    public AnimationCurve curve;
    public ScoreData[] scoreText;

    public float totalMoneyY = 10f;
    public float scoreHeight = 40f;

    public int maxEntryPerScreen = 10;
    

    /// <summary>
    /// These are the steps of the chart's vertical scale; a balance is plotted against the smallest
    /// step above it.
    /// </summary>
    int[] heights = new int[8] { 1000, 5000, 10000, 50000, 100000, 500000, 1000000, 10000000 };
    public Dictionary<string, string> dict;

    [Header("Prefabs")]
    public UILineRenderer prefabLine;
    public GameObject prefabScore;
    public Text textPrefab;
    public Text prefabText2;

    [Header("References")]
    public RectTransform root;
    public RectTransform content;
    public Transform content2;
    public ScrollRect scrollview;
    public ScrollRect scrollview2;
    public HistoryEntry prefabHistroyEntry;

    private float GetHeightClamp(float current)
    {
        // Example: 7200 gives 10000, and exactly 10000 gives 50000 because the test is strict;
        // 10000000 or more gives 0.
        for (int i = 0; i < heights.Length; i++)
            if (current < heights[i])
                return heights[i];
            
        return 0;
    }

    List<GameObject> lineTemp;
    List<GameObject> textTemp;
    List<GameObject> scoreTemp;
    public void CleanUpTemp()
    {
        if (textTemp == null)
            textTemp = new List<GameObject>();
        if (lineTemp == null)
            lineTemp = new List<GameObject>();
        if (scoreTemp == null)
            scoreTemp = new List<GameObject>();

        // Labels are only deactivated, while the history entries below are destroyed; the single
        // line object in lineTemp is kept for DrawLine to reuse.
        for (int i = 0; i < textTemp.Count; i++)
            textTemp[i].SetActive(false);
        textTemp.Clear();

        if (entries == null)
            entries = new List<GameObject>();

        for (int i = 0; i < entries.Count; i++)
            GameObject.Destroy(entries[i]);

        entries.Clear();
    }
    private void InitialDict()
    {
        if(dict == null)
            dict = new Dictionary<string, string>();
        // The table is rebuilt on each call, and a repeated Key in scoreText makes Dictionary.Add
        // throw.
        dict.Clear();
        for (int i = 0; i < scoreText.Length; i++)
            dict.Add(scoreText[i].Key, scoreText[i].Value);
    }
    [System.Serializable]
    public class DrawLineResult
    {
        public int money;
        public Vector3 point;
        public Vector3 offset;

        /// <summary>
        /// Pairs entries by index, summing money and taking point and offset from list1; list2
        /// needs at least as many entries as list1.
        /// </summary>
        public static List<DrawLineResult> Merge(List<DrawLineResult> list1, List<DrawLineResult> list2)
        {
            List<DrawLineResult> temp = new List<DrawLineResult>();
            for(int i = 0; i < list1.Count; i ++)
            {
                temp.Add(new DrawLineResult()
                {
                    money = list1[i].money + list2[i].money,
                    point = list1[i].point,
                    offset = list1[i].offset
                });
            }
            return temp;
        }
    }
    [System.Serializable]
    public class ScoreData
    {
        public string Key;
        public string Value;
    }
    public string ToVertical(string t)
    {
        string temp = string.Empty;
        // Puts each character on its own line, so "120" becomes "1\n2\n0" for a vertical label.
        for (int i = 0; i < t.Length - 1; i++)
            temp += t[i] + "\n";
        temp += t[t.Length - 1];
        return temp;
    }

    public void DrawHistroyEntry()
    {
        if (PokdengMain.Singleton.result == null)
            PokdengMain.Singleton.result = new Dictionary<string, PokdengMain.AGameResult>();

        if(entries == null)
            entries = new List<GameObject>();

        foreach (var r in PokdengMain.Singleton.result)
        {
            HistoryEntry temp = GameObject.Instantiate(prefabHistroyEntry);
            // Entries whose Set returns false are destroyed instead of shown.
            if (!temp.Set(r.Value))
            {
                GameObject.Destroy(temp.gameObject);
                continue;
            }
            temp.transform.SetParent(content2, false);
            temp.gameObject.SetActive(true);
            entries.Add(temp.gameObject);
        }

        // In a ScrollRect, 0 is the bottom, so the list opens at its last entries.
        scrollview2.verticalNormalizedPosition = 0;
    }

    public void DrawLine(string _playfab_id, float _balance)
    {
        InitialDict();

        if (PokdengMain.Singleton.result == null)
            PokdengMain.Singleton.result = new Dictionary<string, PokdengMain.AGameResult>();

        if (lineTemp == null)
            lineTemp = new List<GameObject>();

        // Only one line object is ever fetched; later calls redraw that same one.
        if (lineTemp.Count == 0)
        {
            lineTemp.Add(PoolObject.GetPoolItem(prefabLine.gameObject));
            lineTemp[0].transform.SetParent(content, false);
            lineTemp[0].SetActive(true);

        }

        UILineRenderer line = lineTemp[0].GetComponent<UILineRenderer>();

        List<Vector2> listPoint = new List<Vector2>();
        // The drawable area is the root rect minus the space margins; a width of 1000 with space.x
        // 50 and space.width 50 gives 900.
        float width = root.rect.width - space.x - space.width;
        float height = root.rect.height - space.y - space.height;

        float height_clamp = GetHeightClamp(_balance);
        // With 900 and 10 entries per screen, spacing is 90, and 20 rounds make the content
        // 20*90+100 = 1900 wide, so it scrolls.
        float spacing = width / maxEntryPerScreen;
        content.sizeDelta = new Vector2((PokdengMain.Singleton.result.Count * spacing) + space.x + space.width, height);

        int indexer = 0;
        float total_money = 0;
        Vector3 pos = Vector3.zero;

        // total_money restarts each round but pos does not, so a round with no entry for this
        // player reuses the previous point.
        foreach (var r in PokdengMain.Singleton.result)
        {
            total_money = 0;
            float balance = 0;

            // Walking backwards, the first matching entry with a nonzero balance fixes the point,
            // while every matching entry adds to total_money and gets a score label.
            for (int i = r.Value.results.Count - 1; i >= 0; i--)
            {
                var player = r.Value.results[i];
                if (player.playfab_id != _playfab_id)
                    continue;
                
                if (balance == 0)
                {
                    balance = player.balance;
                    // y is the balance over the clamp times the plot height, plus the margin
                    // offset; 7200 against 10000 on a 400-high area is 288 before the offset.
                    pos = new Vector3(space.x + (indexer * spacing), (player.balance / height_clamp * height) + space.height - space.y);
                }
                total_money += player.money;
                DrawScore(pos, player.cards, player.hand);
            }

            listPoint.Add(pos);
            // Labels in the upper half of the scale hang below the point and the others sit above
            // it; the color follows the sign of the round's money.
            DrawLineText(pos, ToVertical(((int)balance).ToString()), balance / height_clamp > 0.5f, GetColor((int)total_money));
            DrawTotalMoneyText(pos, total_money);
            indexer++;
        }

        // Assigning Points replaces the whole line with one point per round.
        line.Points = listPoint.ToArray();

        // 1 scrolls to the right end, where the latest round is drawn.
        scrollview.horizontalNormalizedPosition = 1;
    }

    public void DrawLineText(Vector3 position, string text,bool use_upper, Color color)
    {
        if (textTemp == null)
            textTemp = new List<GameObject>();

        GameObject newObj = PoolObject.GetPoolItem(textPrefab.gameObject);
        Text t = newObj.GetComponent<Text>();
        t.color = color;
        RectTransform rect = newObj.GetComponent<RectTransform>();
        // A top pivot with upper alignment makes the text extend down from position; a bottom
        // pivot makes it extend up.
        if (use_upper)
        {
            t.alignment = TextAnchor.UpperCenter;
            rect.pivot = new Vector2(0.5f,1f);
        }
        else
        {
            t.alignment = TextAnchor.LowerCenter;
            rect.pivot = new Vector2(0.5f, 0);
        }
        t.text = text;
        newObj.transform.SetParent(content, false);
        newObj.transform.localPosition = position;
        newObj.SetActive(true);
        textTemp.Add(newObj);
    }
    public void DrawTotalMoneyText(Vector3 position, float money)
    {
        if (textTemp == null)
            textTemp = new List<GameObject>();

        GameObject newObj = PoolObject.GetPoolItem(prefabText2.gameObject);
        Text t = newObj.GetComponent<Text>();
        // "N2" gives group separators and two decimals, so 1234.5 shows as 1,234.50.
        t.text = money.ToString("N2");
        t.color = GetColor((int)money);
        newObj.transform.SetParent(content, false);
        // All total labels share the row at totalMoneyY; only x follows the point.
        newObj.transform.localPosition = new Vector3(position.x, totalMoneyY, position.z);
        newObj.SetActive(true);
        textTemp.Add(newObj);
    }
   /// <summary>
   /// textColor needs at least three entries: 0 for losses, 1 for zero and 2 for gains.
   /// </summary>
   Color GetColor(int money)
    {
        if (money == 0)
            return textColor[1];
        else if (money > 0)
            return textColor[2];
        return textColor[0];
    }

    private void create_curve()
    {
        while (curve.length > 0)
            curve.RemoveKey(0);

        curve.AddKey(0, 0);
        curve.AddKey(9, 0.7f);
        curve.AddKey(10000, 1);
    }
    public void DrawScore(Vector3 position, PokdengHand.CurrentHand hand,int index)
    {
        if (textTemp == null)
            textTemp = new List<GameObject>();

        GameObject newObj = PoolObject.GetPoolItem(prefabScore.gameObject);
        string text = string.Empty;

        // With score 7 and type "none" the text is "7"; "pok" with score 9 gives "P9"; any other
        // type shows its first letter in capitals.
        if(string.IsNullOrEmpty(hand.type)||hand.type=="none")
            text = hand.score.ToString();
        else if(hand.type == "pok")
        {
            text = "P" + hand.score;
        }
        else
        {
            text = hand.type.Substring(0, 1).ToUpper();
        }

        newObj.GetComponentInChildren<Text>().text = text;
        newObj.transform.SetParent(content, false);
        // Score labels stack upward from the totals row, scoreHeight apart per hand index.
        newObj.transform.localPosition = new Vector3(position.x, totalMoneyY + (scoreHeight * index), position.z);
        newObj.SetActive(true);
        textTemp.Add(newObj);
    }
    List<GameObject> entries;



}
