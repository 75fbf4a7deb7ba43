/*
 * Syncs a set of named values over a Photon view: the owner writes every PUN_Var in Var to the
 * stream and other clients read them back in the same loop order, so both sides need matching
 * entries added the same way. IsInitial is true on the owner from Awake and on other clients after
 * their first received update.
 */
using Photon;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class PUN_VarSerialize : PunBehaviour
{
    public Dictionary<string, PUN_Var> Var;
    public bool IsInitial;

    void Awake()
    {
        Var = new Dictionary<string, PUN_Var>();
        if (photonView.isMine)
        {
            IsInitial = true;
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            foreach (var item in Var)
            {
                item.Value.Write(stream);
            }
        }
        else
        {
            foreach (var item in Var)
            {
                item.Value.Read(stream);
            }
            IsInitial = true;
        }
    }
}

[System.Serializable]
public class PUN_Var
{
    public MyEvent OnValueChange;
    object _old_value;
    object _value;

    public PUN_Var(object value)
    {
        _value = value;
        OnValueChange = new MyEvent();
    }

    public object Value
    {
        get { return _value; }
        set
        {
            _value = value;
            // Listeners get the new value and the previous one; the first set passes null as
            // previous, and Read fires this on every received update even when the value is
            // unchanged.
            OnValueChange.Invoke(value, _old_value);
            _old_value = _value;
        }
    }

    public void Write (PhotonStream stream)
    {
        stream.SendNext(Value);
    }

    public void Read(PhotonStream stream)
    {
        Value = stream.ReceiveNext();
    }

    public override string ToString()
    {
        if (Value == null)
        {
            return string.Empty;
        }
        return Value.ToString();
    }

    [System.Serializable]
    public class MyEvent : UnityEngine.Events.UnityEvent<object, object>
    {

    }
}
