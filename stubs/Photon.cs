// Stand-in for Photon PUN (Photon.Pun, Photon.Realtime): an offline room from the start, with the local player owning what it asks for.
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName;
        public override string ToString() => NickName;
    }

    public class Room
    {
        public Dictionary<object, object> CustomProperties = new Dictionary<object, object>();
    }
}

namespace Photon.Pun
{
    public enum OwnershipOption { Fixed, Takeover, Request }

    public static class PhotonNetwork
    {
        public static Player LocalPlayer = new Player { NickName = "local" };
        public static Room CurrentRoom = new Room();
        public static void Destroy(GameObject targetGo) => Object.Destroy(targetGo);
    }

    public class PhotonView : MonoBehaviour
    {
        public Player Owner = new Player();
        public OwnershipOption OwnershipTransfer = OwnershipOption.Takeover;
        public bool IsMine => Owner == PhotonNetwork.LocalPlayer;

        // Offline, a request is granted at once.
        public void RequestOwnership()
        {
            if (OwnershipTransfer != OwnershipOption.Fixed) Owner = PhotonNetwork.LocalPlayer;
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>() ?? gameObject.AddComponent<PhotonView>();
    }
}
