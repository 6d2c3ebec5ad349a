// Stand-in for the browser's fingerprint plugin, managed half: maps DllImport("__Internal") to the
// small C library built beside this assembly, and answers its calls as the page would, with a
// fingerprint of this machine sent through SendMessage on the engine's main thread.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Stubs.Fingerprint
{
    public static class FingerprintPlugin
    {
        private const string Receiver = "FingerprintServiceCallbackHandler";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void InitCallback(IntPtr apiKey);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void RequestCallback(int basic);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void Register(IntPtr init, IntPtr request);

        private static readonly InitCallback Init = OnInit;
        private static readonly RequestCallback Request = OnRequest;
        private static IntPtr _library;

        [ModuleInitializer]
        internal static void Install()
        {
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += Resolve;
        }

        private static IntPtr Resolve(Assembly assembly, string name)
        {
            if (name != "__Internal") return IntPtr.Zero;
            if (_library != IntPtr.Zero) return _library;

            var dir = Path.GetDirectoryName(typeof(FingerprintPlugin).Assembly.Location) ?? ".";
            _library = NativeLibrary.Load(Path.Combine(dir, "libfingerprint.so"));
            var register = Marshal.GetDelegateForFunctionPointer<Register>(NativeLibrary.GetExport(_library, "fp_register"));
            register(Marshal.GetFunctionPointerForDelegate(Init), Marshal.GetFunctionPointerForDelegate(Request));
            return _library;
        }

        private static void OnInit(IntPtr apiKey) => Answer("OnInitialized", null);

        private static void OnRequest(int basic) => Answer("OnFingerprintSuccess", Fingerprint(basic != 0));

        /// <summary>
        /// The page answers later, from its own event loop: the reply is posted to the main thread.
        /// </summary>
        private static void Answer(string method, string value)
        {
            Engine.Post(_ => GameObject.Find(Receiver)?.SendMessage(method, value));
        }

        private static string Fingerprint(bool basic)
        {
            var platform = RuntimeInformation.OSDescription;
            var language = CultureInfo.CurrentCulture.Name;
            var timezone = TimeZoneInfo.Local.Id;
            var screen = $"{Screen.width}x{Screen.height}";
            var userAgent = $"{RuntimeInformation.FrameworkDescription} ({platform}; {RuntimeInformation.OSArchitecture})";
            var seed = string.Join("|", Environment.MachineName, platform, language, timezone, screen);
            var visitorId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)))[..32].ToLowerInvariant();

            return JsonSerializer.Serialize(new
            {
                visitorId,
                requestId = Guid.NewGuid().ToString(),
                confidence = new { score = basic ? 0.5f : 0.99f },
                isBasic = basic,
                userAgent,
                platform,
                language,
                screenResolution = screen,
                timezone,
                touchSupport = false,
            });
        }
    }
}
