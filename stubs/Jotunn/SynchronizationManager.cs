// Stand-in for Jotunn's SynchronizationManager: the admin state the server sends to a client.
using System;
using System.IO;
using System.Linq;

namespace Jotunn.Managers
{
    public class SynchronizationManager
    {
        private static SynchronizationManager instance;
        public static SynchronizationManager Instance => instance ??= new SynchronizationManager();

        // A local world has no server to say so: nobody is an admin until one does.
        public bool PlayerIsAdmin { get; private set; }

        public static event Action OnAdminStatusChanged;

        // Host hook: a client's server sends, once connected, its admin-only settings (its files in serverConfigPath)
        // and whether this player is an admin.
        public void Connect(string serverConfigPath, bool admin)
        {
            foreach (var info in BepInEx.Bootstrap.Chainloader.PluginInfos.Values.Where(info => info.Instance))
                info.Instance.Config.Receive(Path.Combine(serverConfigPath, info.Metadata.GUID + ".cfg"),
                    tags => tags.OfType<ConfigurationManagerAttributes>().Any(tag => tag.IsAdminOnly));
            PlayerIsAdmin = admin;
            OnAdminStatusChanged?.Invoke();
        }
    }
}
