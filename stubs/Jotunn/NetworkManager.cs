// Stand-in for the Jotunn library's RPCs (NetworkManager, CustomRPC): the handlers are kept; the world is one
// server with no peers.
using System.Collections;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class NetworkManager
    {
        private static NetworkManager instance;

        public static NetworkManager Instance => instance ??= new NetworkManager();

        private readonly Dictionary<string, CustomRPC> rpcs = new();

        public CustomRPC AddRPC(string name, CustomRPC.CoroutineHandler serverReceive, CustomRPC.CoroutineHandler clientReceive)
        {
            if (!rpcs.TryGetValue(name, out var rpc)) rpcs[name] = rpc = new CustomRPC(name);
            return rpc;
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomRPC
    {
        public delegate IEnumerator CoroutineHandler(long sender, ZPackage package);

        public string Name { get; }

        internal CustomRPC(string name) => Name = name;

        /// <summary>The server handles its own requests without a package (the code checks IsServer first),
        /// and the world has no other peers, so a package sent here reaches nobody.</summary>
        public void SendPackage(long target, ZPackage package) { }
    }
}
