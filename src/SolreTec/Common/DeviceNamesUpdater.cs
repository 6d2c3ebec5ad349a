/*
 * Fills in device names missing from a shared cache by polling it and asking the game client for
 * them. Each loop tick reads the IDs that still lack names and sends at most one request at a
 * time. On reply it writes each returned name into the cache on the main thread, then raises
 * OnDeviceNamesUpdated on the model so listeners can refresh.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools.CacheDeviceNames;
using ZalmeNo.Internal.Proto.Stellar;
using System;
using UniRx;

namespace SolreTec.Common
{
    public class DeviceNamesUpdater : SimpleBehaviourTool
    {
        private DeviceNamesCache _cache;
        /// <summary>
        /// Guards against overlapping requests. It is set before sending and cleared in Finally on
        /// both success and error.
        /// </summary>
        private bool _requesting = false;
        private PModule _module;
        private DynamicModel _model;
        private IGameClientMainRequester _gameClient;

        public DeviceNamesUpdater(
            DeviceNamesCache cache,
            IGameClientMainRequester gameClient,
            PModule module,
            DynamicModel model)
        {
            _cache = cache;
            _gameClient = gameClient;
            _module = module;
            _model = model;
            
            AddLoop(RequestNames, 0.5f);
        }

        private void RequestNames()
        {
            if (_requesting)
                return;
            
            var notCachedNames = _cache.GetNotCachedNames();
            
            // Nothing is requested when the cache returns null or an empty ID list, and the
            // in-flight flag stays clear.
            if (notCachedNames == null || notCachedNames.DeviceIds.Count == 0)
                return;
            
            _requesting = true;
            _gameClient
                .Request(new MwRequest()
                {
                    Module = _module,
                    Names = notCachedNames
                })
                .ObserveOnMainThread()
                .Finally(() => _requesting = false)
                .Subscribe(res =>
                    {
                        // A reply without DeviceNames changes nothing and raises no event. Errors
                        // only reach Log.Error.
                        if (res.DeviceNames != null)
                        {
                            foreach (var name in res.DeviceNames.DeviceIds)
                            {
                                _cache.UpdateNameId(
                                    name.ClientId,
                                    name.DeviceId,
                                    name.Name);
                            }
                            _model.EventManager.Invoke(
                                "OnDeviceNamesUpdated");
                        }
                    },
                    Log.Error);
        }
    }
}
