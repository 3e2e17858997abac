// Stand-in for Jotunn's SynchronizationManager: the admin state the server sends to a client.
using System;

namespace Jotunn.Managers
{
    public class SynchronizationManager
    {
        private static SynchronizationManager instance;
        public static SynchronizationManager Instance => instance ??= new SynchronizationManager();

        // A local world has no server to say so: nobody is an admin until one does.
        public bool PlayerIsAdmin { get; private set; }

        public static event Action OnAdminStatusChanged;

        // Host hook: a client's server says, once connected, whether this player is an admin.
        public void ReceiveAdminStatus(bool admin)
        {
            PlayerIsAdmin = admin;
            OnAdminStatusChanged?.Invoke();
        }
    }
}
