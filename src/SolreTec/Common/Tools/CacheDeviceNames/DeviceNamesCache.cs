using System.Collections.Generic;
using ZalmeNo.Internal.Proto;

namespace SolreTec.Common.Tools.CacheDeviceNames
{
    /// <summary>
    /// Names of the devices by client and device id. An id asked for and not known yet waits in
    /// GetNotCachedNames until its answer is stored.
    /// </summary>
    public class DeviceNamesCache
    {
        private readonly Dictionary<(string clientId, string deviceId), string> _names = new Dictionary<(string, string), string>();
        private readonly HashSet<(string clientId, string deviceId)> _wanted = new HashSet<(string, string)>();

        /// <summary>
        /// The cached name, or null; an unknown id is asked for on the next update.
        /// </summary>
        public string GetName(string clientId, string deviceId)
        {
            if (_names.TryGetValue((clientId, deviceId), out var name)) return name;
            _wanted.Add((clientId, deviceId));
            return null;
        }

        public PDeviceNames GetNotCachedNames()
        {
            var names = new PDeviceNames();
            foreach (var (clientId, deviceId) in _wanted)
            {
                names.DeviceIds.Add(new PDeviceName { ClientId = clientId, DeviceId = deviceId });
            }
            return names;
        }

        public void UpdateNameId(string clientId, string deviceId, string name)
        {
            _names[(clientId, deviceId)] = name;
            _wanted.Remove((clientId, deviceId));
        }
    }
}
