/*
 * Singleton registry of ServerProxyManager components. It is seeded from the serialized list and
 * changed through the add and remove methods, and each proxy removes itself when destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class NetworkManager : SingletonMonoBehavior<NetworkManager>
{
    [SerializeField]
    private List<ServerProxyManager> ServerProxyManagers;

    public void AddServerProxyManager(ServerProxyManager serverProxyManager)
    {
        ServerProxyManagers.Add(serverProxyManager);
    }

    public void RemoveServerProxyManager(ServerProxyManager proxyManager)
    {
        ServerProxyManagers.Remove(proxyManager);
    }

    /// <summary>
    /// Linear search that returns the first proxy of the given type, or null when none is
    /// registered.
    /// </summary>
    public ServerProxyManager GetServerProxyManager(NetDefines.ServerType serverType)
    {
        foreach (ServerProxyManager proxy in ServerProxyManagers)
        {
            if (proxy.ServerType == serverType)
            {
                return proxy;
            }
        }

        return null;
    }

}
