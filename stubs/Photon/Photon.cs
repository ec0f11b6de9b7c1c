/*
 * Stand-in for Photon PUN: this machine stands for every client, so an RPC calls the named method
 * on the behaviours of the view's own GameObject at once.
 */
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient }

    public class PhotonView : MonoBehaviour
    {
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (var b in gameObject.GetComponents<MonoBehaviour>())
                b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, parameters);
        }
    }
}
