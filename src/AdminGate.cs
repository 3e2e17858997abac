using Jotunn.Managers;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// The rnr command changes the world, so it runs only for the server (the host of a local
    /// world is its server) and for players the server lists as admins.
    /// </summary>
    internal static class AdminGate
    {
        private static bool admin;

        /// <summary>
        /// The server tells each client whether it is an admin; the answer is kept for Allowed.
        /// </summary>
        internal static void Init() =>
            SynchronizationManager.OnAdminStatusChanged += () => admin = SynchronizationManager.Instance.PlayerIsAdmin;

        /// <summary>
        /// Prints the refusal itself, so the caller only returns on false.
        /// </summary>
        internal static bool Allowed(Terminal context)
        {
            if (ZNet.instance && (ZNet.instance.IsServer() || admin)) return true;
            context.AddString("Only the server or an admin may use rnr.");
            return false;
        }
    }
}
