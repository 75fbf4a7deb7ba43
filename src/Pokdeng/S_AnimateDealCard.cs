/*
 * Plays the two-card deal animation and then moves the game to ViewDealCard. OnEnter starts the
 * animating coroutine on PokdengMain unless the player joined mid game. It always arms an 8-second
 * fallback that lets the master change state if the animation has not. The coroutine first waits
 * for the local hands' values, then deals each card from the dealer's position, staggered by hand
 * and by round. The movement itself runs in AnimateDealCard on the shared m_animateDealCard
 * instance, so its curves come from that object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Pokdeng
{
    [System.Serializable]
    public class S_AnimateDealCard
    {
        public bool IsDone;
        
        public AnimationCurve scaleCurve;
        
        public AnimationCurve positionCurve;
        
        public MyTimeout timeout;

        public float AnimateTime = 0.5f;
        
        public float Delay = 0.1f;

        public void OnEnter()
        {
            if(PokdengMain.Singleton.JoinMidGame)
                MainTextUI.SetText = string.Empty;
            else
                PokdengMain.Singleton.StartCoroutine(animating());

            if(timeout == null) timeout = new MyTimeout();
            
            // The fallback only fires when Update_AnimatedTimeout drives the timer, and only the
            // master client changes state.
            timeout.Reset(8f, ()=> {
                if(PokdengMain.IsMine) PokdengMain.Singleton.gameState = PokdengMain.State.ViewDealCard;
            }, 5);
        }

        public void Update_AnimatedTimeout()
        {
            if(timeout != null) timeout.Update();
        }

        IEnumerator animating()
        {
            IsDone = false;
            
            var hands = PokdengMain.Hands;

            // max counts the local hands and count counts their finished value callbacks; dealing
            // starts only when the two match.
            int max = 0;
            int count = 0;
            for (int i = 0; i < hands.Count; i++)
            {
                if(hands[i].IsMyHand)
                {
                    max++;
                    hands[i].GetCurrentHandValue(()=> count++);
                }
            }

            while(max != count) yield return null;

            PokdengHand.UpdateDealer();

            for (int c = 0; c < 2; c++)
            {
                for (int i = 0; i < hands.Count; i++)
                {
                    // Cards are staggered by Delay times their deal order: with 4 hands and Delay
                    // 0.1, hand 2 gets its first card at 0.2 s and its second at (1*4+2)*0.1 = 0.6
                    // s.
                    DealACard(
                        hands[i], c, AnimateTime, Delay * (c * hands.Count + i)
                        , PokdengHand.Dealer.GetPosition
                    );
                }
            }
            // Waits until the last card has landed: with 4 hands, Delay 0.1 and AnimateTime 0.5
            // this is 0.8 + 0.5 + 0.1 = 1.4 s.
            yield return new WaitForSeconds(hands.Count * 2 * Delay + AnimateTime + 0.1f);
            IsDone = true;
            yield return new WaitForSeconds(0.1f);
            if(PokdengMain.IsMine) PokdengMain.Singleton.gameState = PokdengMain.State.ViewDealCard;
        }

        public static void DealACard(PokdengHand hand, int card_index, float time, float delay, Vector3 dealer_position)
        {
            var go = hand.refer.cards[card_index];

            // Only the first card of the local player's own hand shows its face; every other dealt
            // card gets -1.
            if(card_index == 0)
            {
                if(hand.IsMyHand)
                    CardReference.SetCard(go, hand.localData.Hand1);
                else
                    CardReference.SetCard(go, -1); // back side
            }

            if(card_index == 1)
            {
                CardReference.SetCard(go, -1);
            }

            if(card_index == 2)
            {
                CardReference.SetCard(go, -1);
            }
            
            // The rate passed on is 1/time, so an AnimateTime of 0.5 gives 2 and the card travels
            // for about half a second.
            PokdengMain.Singleton.StartCoroutine(
                PokdengMain.Singleton.m_animateDealCard.AnimateDealCard(
                    go, dealer_position, hand.refer.cardPositions[card_index], delay, 1/time)
            );
        }

        public IEnumerator AnimateDealCard(GameObject go, Vector3 from, Transform target, float delay, float speed)
        {
            // The card starts at the dealer with zero scale and stays there, invisible, through
            // the delay.
            go.transform.position = from;
            go.transform.localScale = Vector3.zero;
            go.SetActive(true);
            Vector3 target_scale = target.localScale;

            yield return new WaitForSeconds(delay);
            AudioManager.Play("deal_card", Vector3.zero);

            for (float i = 0; i < 1; )
            {
                // i climbs from 0 toward 1 at speed per second, and the curves map it to scale and
                // travel fraction; z scale is held at the target value.
                i += Time.deltaTime * speed;
                Vector3 cur_scale = target_scale * scaleCurve.Evaluate(i);
                go.transform.localScale = new Vector3(cur_scale.x, cur_scale.y, target_scale.z);
                go.transform.position = Vector3.Lerp(from, target.position, positionCurve.Evaluate(i));
                yield return null;
            }

            // Snaps to the exact end state, since the last step can pass 1.
            go.transform.localScale = target_scale;
            go.transform.position = target.position;
        }

        public static void SendCardBack(PokdengHand hand, int card_index, float time, float delay, Vector3 dealer_position)
        {
            var go = hand.refer.cards[card_index];

            // Cards that are not shown are left alone.
            if(go.activeSelf == false) return;

            go.transform.position = hand.refer.cardPositions[card_index].position;

            // The card shrinks over the last 20 percent of its move: with time 1 and delay 0, the
            // linear move runs from 0 to 1 s and the scaling from 0.8 to 1.0 s.
            iTween.ScaleTo(go, iTween.Hash("scale", Vector3.zero, "time", time * 0.2f, "delay", delay + time*0.8f));

            iTween.MoveTo(go, iTween.Hash("position", dealer_position, "time", time, "delay", delay, "easetype", iTween.EaseType.linear));
        }
    }
}
