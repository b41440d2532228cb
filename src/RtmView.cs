/*
 * Network view component that gives an object a byte id, forwards messages addressed to that id to
 * its subscribers, and sends PlayerState snapshots unreliably to every peer under the same id.
 */
using UnityEngine;

public class RtmView : MonoBehaviour
{

    private byte mViewId;
    

    public RtmView()
    {
    }

    public enum EnViewId : int
    {
        AllViews = 0,
        NoViews = 255,
    };

    public byte ViewId
    {
        set
        {
            // Setting the id also registers this view with NetworkUtils.Rtm, replacing any view
            // already registered under that id.
            mViewId = value;
            NetworkUtils.Rtm.UpdateViewDictionary(this);
        }
        get
        {
            return mViewId;
        }
    }

    public RtmParticipant OwnerParticipant { get; set; }

	void Start () {


	}

    public event MessageIncomeHandler MessageIncomeEvent;

    public void OnMessageToView(bool isReliable, string senderId, RtmMessages.Message message)
    {
        if (MessageIncomeEvent != null)
        {
            MessageIncomeEvent(isReliable, senderId, message);
        }
    }

	void OnDestroy() {


	}
    public void Serialize(RtmMessages.PlayerState state)
    {
        NetworkUtils.Rtm.SendToAll(false, state, ViewId);
    }
}
