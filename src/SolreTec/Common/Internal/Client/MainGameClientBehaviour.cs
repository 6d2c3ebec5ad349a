using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Tools.Internal;
using UnityEngine;

namespace SolreTec.Common.Internal.Client
{
    /// <summary>
    /// Creates the main game client from the scene's host, port and token, keeps it in the global
    /// model, ticks it every frame and lives on across scene loads; a copy in a reloaded scene
    /// gives way to it.
    /// </summary>
    public class MainGameClientBehaviour : MonoBehaviourTool
    {
        [SerializeField] private string _host = "127.0.0.1";
        [SerializeField] private int _port;
        [SerializeField] private string _token;

        private MainGameClient _client;

        public MainGameClientBehaviour()
        {
            AddAwake(AwakeThis);
            AddUpdate(UpdateThis);
            AddDestroy(DestroyThis);
        }

        private void AwakeThis()
        {
            if (GlobalModelFields.MainGameClient != null)
            {
                Destroy(gameObject);
                return;
            }
            _client = new MainGameClient(_token);
            _client.Init(new TcpConfig { Host = _host, Port = _port }, LogManager.GetLogger("CLIENT"));
            GlobalModelFields.MainGameClient = _client;
            DontDestroyOnLoad(gameObject);
        }

        private void UpdateThis()
        {
            _client?.DoUpdate(Time.deltaTime);
        }

        private void DestroyThis()
        {
            if (_client == null) return;
            _client.Dispose();
            GlobalModelFields.MainGameClient = null;
        }
    }
}
