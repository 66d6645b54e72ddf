// Stand-in for Unity Netcode (Unity.Netcode): the network roles that the host sets and the spawn state
// that the plug-in reads. Nothing is sent over a network.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual void OnDestroy()
        {
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public bool AutoObjectParentSync { get; set; } = true;
        public bool IsSpawned { get; private set; }

        public void Spawn()
        {
            if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsHost)
            {
                throw new InvalidOperationException("Only the host can spawn network objects.");
            }
            IsSpawned = true;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsHost { get; set; }

        private void Awake() => Singleton = this;
    }
}
