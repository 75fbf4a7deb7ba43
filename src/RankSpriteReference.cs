/*
 * Maps a rank to its sprite, clamping ranks past the end to the last sprite.
 */
using UnityEngine;

public class RankSpriteReference : MonoBehaviour {

    public Sprite[] ranks;
    
    public Sprite GetSprite(int rank) {
        if (rank >= ranks.Length) {
            return ranks[ranks.Length - 1];
        }
        return ranks[rank];
    }
}
