/*
 * Labels a button with a report's game id and server time, and makes each click toggle its detail
 * object's visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReportButton : MonoBehaviour {

    public Text title;
    public GameObject detail;

    public void Set(FirebaseMonitor.report report) {
        title.text = report.game_id + " " + report.server_time;
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick() {
        detail.SetActive(!detail.activeSelf);
    }
}
