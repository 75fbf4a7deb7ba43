/*
 * Runs the local player's card-peeling phase. OnEnter collects the local hands that are playing
 * and starts Viewing3D. That coroutine zooms each hand's cards toward the camera and lets the
 * player drag upward to reveal a hidden card through an Animator "Blend" value. It then shows the
 * score, plays audio, moves the cards back and finally sets each hand to the requested end state.
 * OnUpdate polls about every 0.3 seconds of network time; once every hand at the table is past
 * viewing, or the MyTimeout started in OnEnter fires, the owning client advances the game to
 * TestPok. Subclasses reuse Viewing3D with other hands and end states.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pokdeng
{
    [System.Serializable]
    public class SS_View2Card
    {
        /// <summary>
        /// Set only at the end of a full OnEnter and cleared once the phase completes; while false
        /// OnUpdate does nothing, so a mid-game joiner never polls.
        /// </summary>
        public bool is_initial;
        /// <summary>
        /// Created on first use and reset on every entry, so a re-entered phase restarts its
        /// countdown instead of stacking a second one.
        /// </summary>
        protected MyTimeout timeout;
        public List<PokdengHand> hands;
        public RoomInfoStruct room_setting;
        /// <summary>
        /// Handle of the running Viewing3D coroutine, kept so a new entry can stop the previous run
        /// before starting another.
        /// </summary>
        protected Coroutine c_viewing;

        /// <summary>
        /// The peel window in seconds is baseTime + multiplyTime * room_setting.time; for example 5
        /// + 2 * 3 gives 11 seconds.
        /// </summary>
        public float baseTime;
        public float multiplyTime;

        /// <summary>
        /// Network time at which card textures are set and the peel window opens.
        /// </summary>
        protected double _start_time;

        /// <summary>
        /// Per-second rise of a card's blend value when it reveals itself; at Speed 2 a card goes
        /// from 0 to 1 in half a second.
        /// </summary>
        public float Speed;
        /// <summary>
        /// Multiplies drag distance, which is measured as a fraction of screen width.
        /// </summary>
        public float DragFingerSpeed;
        /// <summary>
        /// A percentage: once a card's value passes this divided by 100, the card keeps opening
        /// without further dragging; 40 means past 0.4.
        /// </summary>
        public float IfReleaseOverPercent;

        public virtual void OnEnter()
        {
            is_initial = false;

            // Read fresh on each entry so the room's current time setting feeds both the timeout
            // and the peel window.
            room_setting = RoomInfoHelper.GetInfo(PhotonNetwork.room);
            // A player who joined mid-game only has the main text and fill cleared; is_initial
            // stays false, so no polling or timeout runs for them.
            if (PokdengMain.Singleton.JoinMidGame)
            {
                MainTextUI.SetText = string.Empty;
                MainTextUI.Fill = 0;
                return;
            }

            // The list is reused and cleared so hands from an earlier round do not carry over.
            if (hands == null) hands = new List<PokdengHand>();
            hands.Clear();

            hands.AddRange(PokdengMain.Hands.FindAll(h => h.IsMyHand && h.IsPlaying));

            // Runs before the coroutine starts so disconnected own hands are already counted as
            // done.
            ForceDCHandtoDoneViewing();
            if (c_viewing != null) PokdengMain.Singleton.StopCoroutine(c_viewing);
            c_viewing = PokdengMain.Singleton.StartCoroutine(Viewing3D(PokdengHand.State.EndView2Card, true, false));

            if (timeout == null) timeout = new MyTimeout();
            // Eight seconds longer than the peel window, leaving room for the score display and
            // return animation after the window closes.
            float timeoutDuration = baseTime + multiplyTime * room_setting.time + 8;
            timeout.Reset(timeoutDuration, () =>
            {
                // Only the client where PokdengMain.IsMine holds changes the game state; other
                // clients let the timeout lapse.
                if (PokdengMain.IsMine)
                {
                    PokdengMain.Singleton.gameState = PokdengMain.State.TestPok;
                }
            }, 5);

            is_initial = true;

            // Starting at the current time makes the first OnUpdate pass run at once.
            _next_time = PhotonNetwork.time;
        }

        protected double _next_time;

        public virtual void OnUpdate()
        {
            if (!is_initial) return;

            // Throttles the checks below, including the timeout tick, to one pass per 0.3 seconds
            // of network time.
            if (PhotonNetwork.time < _next_time) return;

            ForceDCHandtoDoneViewing();

            _next_time = PhotonNetwork.time + 0.3;

            // Counts every hand at the table, not only local ones. With four hands where three are
            // in EndView2Card and one is still viewing, the count is 3 and nothing advances.
            int finish_2_card = 0;
            for (int i = 0; i < PokdengMain.Hands.Count; i++)
            {
                if (PokdengMain.Hands[i].state == PokdengHand.State.EndView2Card
                    || PokdengMain.Hands[i].state == PokdengHand.State.CallCard
                    || PokdengMain.Hands[i].state == PokdengHand.State.EndOrRecievedCallCard)
                {
                    finish_2_card++;
                }
            }
            if (finish_2_card == PokdengMain.Hands.Count)
            {
                // Cleared first so the transition is made only once.
                is_initial = false;
                if (PokdengMain.IsMine) PokdengMain.Singleton.gameState = PokdengMain.State.TestPok;
            }

            if (timeout != null) timeout.Update();
        }

        /// <summary>
        /// Coroutine behind the peel: view_2_card true hides and peels cards[1]; false peels
        /// cards[2]. Only hands in the hands list are moved, and end_state is applied to each of
        /// them at the very end.
        /// </summary>
        protected IEnumerator Viewing3D(PokdengHand.State end_state, bool view_2_card, bool view_3_card)
        {
            // Gives the table a second before the cards start moving.
            yield return new WaitForSeconds(1);

            for (int i = 0; i < hands.Count; i++)
            {
                // A hand without a positive number has no zoom slot, so that hand is not moved.
                if (hands[i].hand <= 0) continue;

                // Stops any tween still running on the card group so the zoom move does not
                // compete with it, then lays the three cards out in their default positions.
                iTween.Stop(hands[i].refer.cardGroup.gameObject, true);
                hands[i].refer.SetCardToDefaultPosition(3);

                TableRefer.Singleton.ResetZoomActive(hands.Count);

                // Zoom slot is the hand number minus one, so hand 1 uses zoomView[0] and hand 2
                // uses zoomView[1]. A lone hand is moved instead to the centred zoomView[2] with
                // only the third hint arrow shown.
                Transform viewPos = TableRefer.Singleton.zoomView[hands[i].hand - 1];
                if (hands.Count == 1)
                {
                    TableRefer.Singleton.hintArrows[0].SetActive(false);
                    TableRefer.Singleton.hintArrows[1].SetActive(false);
                    TableRefer.Singleton.hintArrows[2].SetActive(true);

                    viewPos = TableRefer.Singleton.zoomView[2];

                }
                else
                {
                    TableRefer.Singleton.hintArrows[0].SetActive(true);
                    TableRefer.Singleton.hintArrows[1].SetActive(true);
                    TableRefer.Singleton.hintArrows[2].SetActive(false);
                }

                iTween.MoveTo(hands[i].refer.cardGroup.gameObject, iTween.Hash(
                    "position", viewPos.position,
                    "time", .5f
                ));
                iTween.ScaleTo(hands[i].refer.cardGroup.gameObject, iTween.Hash(
                    "scale", viewPos.localScale,
                    "time", .5f
                ));
            }
            // Waits slightly longer than the 0.5 second tweens so the cards arrive before their
            // faces are set.
            yield return new WaitForSeconds(.6f);

            for (int i = 0; i < hands.Count; i++)
            {
                CardReference.SetTexture(hands[i].refer.cards[0], hands[i].localData.Hand1);
                CardReference.SetTexture(hands[i].refer.cards[1], hands[i].localData.Hand2);
                CardReference.SetTexture(hands[i].refer.cards[2], hands[i].localData.Hand3);
                // In two-card mode the three cards get view values 0, -1, -2; otherwise 0, 0, -1.
                if (view_2_card)
                {
                    CardReference.SetView(hands[i].refer.cards[0], 0);
                    CardReference.SetView(hands[i].refer.cards[1], -1);
                    CardReference.SetView(hands[i].refer.cards[2], -2);
                }
                else
                {
                    CardReference.SetView(hands[i].refer.cards[0], 0);
                    CardReference.SetView(hands[i].refer.cards[1], 0);
                    CardReference.SetView(hands[i].refer.cards[2], -1);
                }
            }

            _start_time = PhotonNetwork.time;
            room_setting = RoomInfoHelper.GetInfo(PhotonNetwork.room);
            // Deadline for manual dragging; after it every unfinished card opens on its own.
            double _end_time = _start_time + baseTime + multiplyTime * room_setting.time;

            // The peel hint is shown only for a timed room with at least one hand.
            if (room_setting.time != 0 && hands.Count > 0)
            {
                TableRefer.Singleton.hintViewCard.SetActive(true);
            }

            Animator[] anims = new Animator[hands.Count];
            // The animated card matches the hidden one: index 1 in two-card mode, index 2
            // otherwise.
            int card_index = view_2_card ? 1 : 2;
            for (int i = 0; i < anims.Length; i++)
            {
                anims[i] = hands[i].refer.cards[card_index].GetComponentInChildren<Animator>();
            }

            float[] view_value = new float[hands.Count];
            bool[] release_finger = new bool[hands.Count];
            float avg_value = 0;

            // Index of the zoom hand last pressed, or -1; it persists across frames until the next
            // press.
            int click_on = -1;

            Vector3 last_mouse_pos = Input.mousePosition;

            // Loops once per frame until every card is fully open. With no hands the loop is
            // skipped, so the average below never divides by a zero length.
            while (avg_value < 1 && hands.Count > 0)
            {
                // With zero room time or autoplay each card opens by itself at Speed per second,
                // twice as fast while the mouse is held; at Speed 1 that is 1 second, or 0.5
                // seconds held.
                if (room_setting.time == 0
                    || PokdengPlayerScript.LocalPlayer.autoplay.IsAutoplay)
                {
                    for (int i = 0; i < view_value.Length; i++)
                    {
                        view_value[i] += Time.deltaTime * Speed;

                        if (Input.GetMouseButton(0))
                        {
                            view_value[i] += Time.deltaTime * Speed;
                        }
                    }
                }
                else
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // A press selects which zoom hand the drag applies to; the tap sound plays
                        // only if that index has a card value.
                        click_on = RayZoomHand();
                        if (click_on > -1)
                        {
                            if (click_on < view_value.Length)
                            {
                                AudioManager.Play("tap", Vector3.zero);
                            }

                            last_mouse_pos = Input.mousePosition;
                        }
                    }

                    if (Input.GetMouseButton(0) && click_on > -1)
                    {
                        // Drag counts only before the deadline and only until the card has been
                        // released.
                        if (release_finger[click_on] == false && PhotonNetwork.time <= _end_time)
                        {
                            // Vertical movement is scaled by screen width: 270 pixels up on a
                            // 1080-wide screen gives 0.25, and with DragFingerSpeed 2 adds 0.5.
                            // Dragging down lowers the value, which is clamped to 0 later.
                            float delta = Input.mousePosition.y - last_mouse_pos.y;
                            float def = delta / Screen.width;
                            if (click_on < view_value.Length)
                            {
                                view_value[click_on] += def * DragFingerSpeed;
                                if (view_value[click_on] > IfReleaseOverPercent / 100)
                                {
                                    release_finger[click_on] = true;
                                }
                            }

                            last_mouse_pos = Input.mousePosition;
                        }
                    }

                    // On lifting the finger, every card already past the threshold is released to
                    // finish opening.
                    if (Input.GetMouseButtonUp(0))
                    {
                        for (int i = 0; i < view_value.Length; i++)
                        {
                            if (view_value[i] > IfReleaseOverPercent / 100)
                            {
                                release_finger[i] = true;
                            }
                        }
                    }
                }


                for (int i = 0; i < view_value.Length; i++)
                {
                    // A released card, or any card after the deadline, rises at Speed per second
                    // regardless of input.
                    if (PhotonNetwork.time > _end_time || release_finger[i])
                    {
                        view_value[i] += Time.deltaTime * Speed;
                    }

                    // Clamping keeps each value in 0..1, so the average reaches 1 only when every
                    // card is fully open.
                    view_value[i] = Mathf.Clamp(view_value[i], 0, 1);
                }

                for (int i = 0; i < anims.Length; i++)
                {
                    if (anims[i] != null)
                    {
                        anims[i].SetFloat("Blend", view_value[i]);
                    }
                }

                avg_value = 0;

                for (int i = 0; i < view_value.Length; i++)
                {
                    avg_value += view_value[i];
                }

                avg_value /= view_value.Length;

                yield return null;
            }

            for (int i = 0; i < hands.Count; i++)
            {
                // Forces the final frame to fully open in case the loop ended between animator
                // updates.
                anims[i].SetFloat("Blend", 1);
            }

            TableRefer.Singleton.hintViewCard.SetActive(false);

            for (int i = 0; i < TableRefer.Singleton.hintArrows.Length; i++)
            {
                TableRefer.Singleton.hintArrows[i].SetActive(false);
            }

            yield return new WaitForSeconds(.1f);

            // Audio is chained: each hand's clips start after the previous hands' clip lengths
            // plus one second each.
            float audio_delay = 0;
            for (int i = 0; i < hands.Count; i++)
            {
                hands[i].refer.scoreRoot.SetActive(true);
                hands[i].refer.score.text = hands[i].localData.toString();

                string fx_type = hands[i].localData.type;
                // Pok effects carry the score in their name, so type "pok" with score 9 requests
                // "pok9".
                if (hands[i].localData.type == "pok") fx_type += hands[i].localData.score;
                FxUI.GetFx(fx_type, hands[i].GetPosition);


                // The hand number selects the audio label; a non-positive number falls back to the
                // position in the list plus one.
                int index = hands[i].hand;
                if (index <= 0) index = i + 1;
                string[] audio_file = TextData.hand_audio_value(hands[i].localData, PokdengPlayerScript.LocalPlayer, index);
                AudioManager.Play(audio_file, Vector3.zero, audio_delay);
                audio_delay += AudioManager.GetClipsTime(audio_file) + 1f;
            }

            yield return new WaitForSeconds(1f);

            // These return tweens ignore time scale.
            for (int i = 0; i < hands.Count; i++)
            {
                iTween.MoveTo(hands[i].refer.cardGroup.gameObject, iTween.Hash(
                    "position", hands[i].refer.normalView.position,
                    "time", .5f,
                    "ignoretimescale", true
                ));
                iTween.ScaleTo(hands[i].refer.cardGroup.gameObject, iTween.Hash(
                    "scale", hands[i].refer.normalView.localScale,
                    "time", .5f,
                    "ignoretimescale", true
                ));
            }

            yield return new WaitForSeconds(.6f);

            // The state is set only after the return animation, so OnUpdate's completion count
            // waits for the whole sequence.
            for (int i = 0; i < hands.Count; i++)
            {
                hands[i].state = end_state;
                hands[i].refer.SetCardToDefaultPosition(3);
            }
        }


        /// <summary>
        /// Casts a ray from the mouse through all colliders and returns for the first hit named as
        /// a zoom view: "Zoom View Hand 1" and "Zoom View Hand 3" give 0, "Zoom View Hand 2" gives
        /// 1, and no match gives -1.
        /// </summary>
        protected int RayZoomHand()
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit[] hits = Physics.RaycastAll(ray);
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.name == "Zoom View Hand 1") return 0;
                if (hits[i].collider.name == "Zoom View Hand 2") return 1;
                if (hits[i].collider.name == "Zoom View Hand 3") return 0;
            }

            return -1;
        }

        /// <summary>
        /// Marks this client's own disconnected hands as EndView2Card, including ones outside the
        /// hands list, so OnUpdate's completion count can reach the full table without them.
        /// </summary>
        protected virtual void ForceDCHandtoDoneViewing()
        {
            var my_viewing = PokdengMain.Hands.FindAll(h =>
                h.photonView.isMine
                && h.state != PokdengHand.State.EndView2Card
                && h.IsDisconnected
            );

            foreach (var ph in my_viewing)
            {
                ph.state = PokdengHand.State.EndView2Card;
            }
        }
    }
}
