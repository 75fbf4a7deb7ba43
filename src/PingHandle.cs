/*
 * Shows the Photon round-trip time in colour and can disconnect when it stays too high. Start
 * waits for PlayFab data, reads max_ping from the title data if present, and then sets up two
 * MyTimeouts. One refreshes the text every updateRate seconds, and the other fires after timeLimit
 * seconds of net high ping.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PingHandle : MonoBehaviour
{
    public Text text;
    public Color[] colors;
    public int Ping;

    public int maxPing = 250;
    public float timeLimit = 5;
    public float updateRate = 1;

    public float green = 100;
    public float yellow = 200;

    public bool KickOnTooHigh = true;

    float _current_time;

    MyTimeout timeout;
    MyTimeout update;

    IEnumerator Start()
    {
        // wait for playfab data
        while (PF_User.info == null)
            yield return null;

        if (PF_User.info.TitleData != null && PF_User.info.TitleData.ContainsKey("max_ping"))
        {
            maxPing = int.Parse(PF_User.info.TitleData["max_ping"]);
        }

        update = new MyTimeout();
        update.Reset(updateRate, () =>
        {
            Ping = PhotonNetwork.networkingPeer.RoundTripTime;
            text.text = "PING " + Ping.ToString("N0");

            // With the default thresholds, a ping of 150 takes colors[1], because it is not below
            // 100 but is below 200.
            if (Ping < green) text.color = colors[0];
            else if (Ping < yellow) text.color = colors[1];
            else text.color = colors[2];

        }, updateRate);

        timeout = new MyTimeout();
        timeout.Reset(timeLimit, () =>
        {
            timeout.Stop = true;
            if (KickOnTooHigh)
            {
                PhotonNetwork.Disconnect();
            }

        }, extra_time: 5);
    }

    void Update()
    {
        if (update != null) update.Update();
        if (timeout != null && PhotonNetwork.networkingPeer != null)
        {
            // Time above maxPing counts toward the limit and time at or below it winds the count
            // back, so short spikes do not reach the disconnect.
            if (PhotonNetwork.networkingPeer.RoundTripTime > maxPing)
            {
                timeout.Update();
            }
            else
            {
                timeout.ReverseUpdate();
            }
        }
    }
}
