// Stand-in for the Jotunn library's RPCs (NetworkManager, CustomRPC): the handlers are kept, and a package sent reaches
// its target's handler in this same process, which is the server and also its one client.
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
            if (!rpcs.TryGetValue(name, out var rpc)) rpcs[name] = rpc = new CustomRPC(name, serverReceive, clientReceive);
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

        private readonly CoroutineHandler serverReceive;
        private readonly CoroutineHandler clientReceive;

        internal CustomRPC(string name, CoroutineHandler serverReceive, CoroutineHandler clientReceive)
        {
            Name = name;
            this.serverReceive = serverReceive;
            this.clientReceive = clientReceive;
        }

        /// <summary>Sent to the server peer, the server's handler runs with this client as the sender; sent to anyone
        /// else, that is this client, the client's handler runs with the server as the sender.</summary>
        public void SendPackage(long target, ZPackage package)
        {
            var server = ZNet.instance ? ZNet.instance.GetServerPeer() : null;
            var toServer = server != null && target == server.m_uid;
            var run = (toServer ? serverReceive : clientReceive)?.Invoke(toServer ? ZDOMan.GetSessionID() : server?.m_uid ?? 0L, package);
            while (run != null && run.MoveNext()) { }
        }
    }
}
