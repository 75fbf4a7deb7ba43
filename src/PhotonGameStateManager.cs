/*
 * Makes state changes networked. Only the owner of the PhotonView may call SetState, which sends
 * an RPC to all clients, including the sender, so each client applies the same OnSetState.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class PhotonGameStateManager : GameStateManager
{
    private PhotonView _view;

    public bool IsMine
    {
        get
        {
            return this.photonView.isMine;
        }
    }

    public PhotonView photonView
    {
        get
        {
            if (_view == null)
            {
                _view = GetComponent<PhotonView>();
            }
            return _view;
        }
    }

    public override void SetState(string to_state)
    {
        if (IsMine)
            photonView.RPC("RpcOnSetState", PhotonTargets.All, to_state);
    }

    [PunRPC]
    void RpcOnSetState(string to_state)
    {
        OnSetState(to_state);
    }
}
