/*
 * Obtains a browser visitor ID for WebGL builds through native plugin functions and turns their
 * callbacks into observables. Init calls the plugin's initializer and polls until initialization
 * is flagged, either by the plugin's callback or by a 5-second timer. GetVisitorId then returns a
 * cached ID or requests one, falling back to a basic fingerprint and finally to a locally
 * generated key. Plugin replies arrive at a GameObject created after scene load, and its handler
 * forwards them into two shared subjects. GetVisitorId fails at once unless Init has completed.
 */
using System;
using System.Runtime.InteropServices;
using org.ElvoMex.Tools;
using UnityEngine;
using UniRx;
using Google.Protobuf;

namespace SolreTec.Common.ToolsWebGL
{
    // Модель для результата фингерпринта
    [System.Serializable]
    public class FingerprintResult
    {
        /// <summary>
        /// Filled from the plugin's JSON in OnFingerprintSuccessInternal or by
        /// GenerateFallbackFingerprint. Only visitorId is read by this service.
        /// </summary>
        public string visitorId;
        public string requestId;
        public Confidence confidence;
        public bool isBasic;
        public string userAgent;
        public string platform;
        public string language;
        public string screenResolution;
        public string timezone;
        public bool touchSupport;

        [System.Serializable]
        public class Confidence
        {
            public float score;
        }
    }

    // Сервис для работы с WebGL плагином
    public static class FingerprintService
    {
        private static string _apiKey = "YOUR_FINGERPRINT_API_KEY";
        /// <summary>
        /// Last result, set by a successful plugin reply or by the fallback. Once it holds a
        /// visitorId, GetVisitorId answers from it without calling the plugin.
        /// </summary>
        private static FingerprintResult _currentFingerprint;
        /// <summary>
        /// Delay before the basic fingerprint is tried. The locally generated fallback follows 5
        /// seconds later.
        /// </summary>
        private static float _timeoutSeconds = 10f;
        private static bool _isInitialized = false;
        private static bool _initializationInProgress = false;
        
        /// <summary>
        /// Shared by all pending GetVisitorId calls, each of which takes the first ID pushed after
        /// it subscribed.
        /// </summary>
        private static Subject<string> _visitorIdSubject = new Subject<string>();
        /// <summary>
        /// Any message here fails every GetVisitorId call waiting at that moment, even if a later
        /// fallback would have produced an ID.
        /// </summary>
        private static Subject<string> _errorSubject = new Subject<string>();

        // Внешние функции из JavaScript
        [DllImport("__Internal")]
        private static extern void InitializeFingerprint(string apiKey);

        [DllImport("__Internal")]
        private static extern void GetFingerprint();

        [DllImport("__Internal")]
        private static extern void GetBasicFingerprint();

        // Инициализация плагина
        public static IObservable<Unit> Init()
        {
            return Observable.Create<Unit>(observer =>
            {
                // Already initialized, so success is signalled immediately.
                if (_isInitialized)
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                    return Disposable.Empty;
                }

                // A second caller during initialization polls every 0.1 s until the in-progress
                // flag clears. It then reports success or an error, depending on whether
                // initialization finished.
                if (_initializationInProgress)
                {
                    return Observable.Repeat(Observable.Timer(System.TimeSpan.FromSeconds(0.1f)))
                        .TakeWhile(_ => _initializationInProgress)
                        .Finally(() =>
                        {
                            if (_isInitialized)
                            {
                                observer.OnNext(Unit.Default);
                                observer.OnCompleted();
                            }
                            else
                            {
                                observer.OnError(new Exception("Initialization failed"));
                            }
                        })
                        .Subscribe();
                }

                _initializationInProgress = true;

                try
                {
                    InitializeFingerprint(_apiKey);

                    // If no OnInitialized callback arrives within 5 seconds, the service marks
                    // itself initialized anyway, so the polling below ends in success.
                    var timeoutDisposable = Observable.Timer(System.TimeSpan.FromSeconds(5f))
                        .Subscribe(_ =>
                        {
                            if (!_isInitialized)
                            {
                                OnInitializedInternal();
                            }
                        });

                    // Polls every 0.1 s. When polling ends the 5-second timer is disposed, and
                    // success is reported only if the flag was set.
                    return Observable.Repeat(Observable.Timer(System.TimeSpan.FromSeconds(0.1f)))
                        .TakeWhile(_ => !_isInitialized)
                        .Finally(() =>
                        {
                            timeoutDisposable.Dispose();
                                                
                            if (_isInitialized)
                            {
                                observer.OnNext(Unit.Default);
                                observer.OnCompleted();
                            }
                            else
                            {
                                observer.OnError(new Exception("Initialization timeout"));
                            }
                        })
                        .Subscribe();
                }
                catch (Exception ex)
                {
                    // A throwing native call clears the in-progress flag so a later Init can try
                    // again.
                    _initializationInProgress = false;
                    observer.OnError(ex);
                    return Disposable.Empty;
                }
            }).ObserveOnMainThread();
        }

        // Основной метод для получения visitorId
        public static IObservable<string> GetVisitorId()
        {
            return Observable.Create<string>(observer =>
            {
                if (!_isInitialized)
                {
                    observer.OnError(new Exception("FingerprintService not initialized. Call Init() first."));
                    return Disposable.Empty;
                }

                // A cached ID is returned without calling the plugin.
                if (_currentFingerprint != null && !string.IsNullOrEmpty(_currentFingerprint.visitorId))
                {
                    observer.OnNext(_currentFingerprint.visitorId);
                    observer.OnCompleted();
                    return Disposable.Empty;
                }

                var successDisposable = _visitorIdSubject
                    .Take(1)
                    .Subscribe(
                        visitorId =>
                        {
                            observer.OnNext(visitorId);
                            observer.OnCompleted();
                        },
                        error => observer.OnError(error));

                var errorDisposable = _errorSubject
                    .Take(1)
                    .Subscribe(
                        error => observer.OnError(new Exception("Fingerprint error: " + error)));

                // Таймаут - если основной фингерпринт не пришёл, пробуем базовый
                var timeoutDisposable = Observable.Timer(System.TimeSpan.FromSeconds(_timeoutSeconds))
                    .Subscribe(_ =>
                    {
                        TryGetBasicFingerprint();
                    });

                // Финальный таймаут - генерируем fallback visitorId
                var finalTimeoutDisposable = Observable.Timer(System.TimeSpan.FromSeconds(_timeoutSeconds + 5))
                    .Subscribe(_ =>
                    {
                        GenerateFallbackFingerprint();
                    });

                // Requested only after all subscriptions exist, so a reply pushed during this call
                // is still received.
                RequestFingerprint();

                return new CompositeDisposable(successDisposable, errorDisposable, timeoutDisposable, finalTimeoutDisposable);
            }).ObserveOnMainThread();
        }

        private static void RequestFingerprint()
        {
            try
            {
                GetFingerprint();
            }
            catch (Exception ex)
            {
                // A failed native call becomes an error message, which fails the waiting
                // GetVisitorId calls.
                _errorSubject.OnNext(ex.Message);
            }
        }

        private static void TryGetBasicFingerprint()
        {
            try
            {
                // If the basic call throws, the fallback is generated at once instead of waiting
                // for the final timer.
                GetBasicFingerprint();
            }
            catch (Exception)
            {
                // Если и базовый фингерпринт не работает, генерируем fallback
                GenerateFallbackFingerprint();
            }
        }

        /// <summary>
        /// Builds an ID from KeyGenUtils.GenerateKey, stores it as a basic result with a fixed
        /// confidence and a new request GUID, and emits it. A failure while generating goes to the
        /// error subject.
        /// </summary>
        private static void GenerateFallbackFingerprint()
        {
            try
            {
                // Используем KeyGenUtils для генерации visitorId
                var fallbackVisitorId = KeyGenUtils.ToKeyString(ByteString.CopyFrom(KeyGenUtils.GenerateKey()));
                
                _currentFingerprint = new FingerprintResult
                {
                    visitorId = fallbackVisitorId,
                    confidence = new FingerprintResult.Confidence { score = 0.333f },
                    isBasic = true,
                    requestId = Guid.NewGuid().ToString()
                };
                
                _visitorIdSubject.OnNext(fallbackVisitorId);
            }
            catch (Exception ex)
            {
                _errorSubject.OnNext("Fallback generation failed: " + ex.Message);
            }
        }

        // Автоматически создаем GameObject для callback'ов при инициализации
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void CreateCallbackHandler()
        {
            // Kept across scene loads so plugin callbacks sent to this object keep arriving after
            // scene changes.
            var callbackObject = new GameObject("FingerprintServiceCallbackHandler");
            callbackObject.AddComponent<FingerprintServiceCallbackHandler>();
            UnityEngine.Object.DontDestroyOnLoad(callbackObject);
        }

        // Внутренние методы для обработки callback'ов
        internal static void OnInitializedInternal()
        {
            // Also clears the in-progress flag, which ends the polling of any concurrent Init
            // callers.
            _isInitialized = true;
            _initializationInProgress = false;
        }

        internal static void OnFingerprintSuccessInternal(string jsonData)
        {
            try
            {
                // An empty visitorId is replaced with a generated key, so subscribers always
                // receive a non-empty ID. A parse failure goes to the error subject instead.
                _currentFingerprint = JsonUtilityPro.Deserialize<FingerprintResult>(jsonData);
                
                // Проверяем что visitorId не пустой, если пустой - генерируем fallback
                if (string.IsNullOrEmpty(_currentFingerprint.visitorId))
                {
                    _currentFingerprint.visitorId = KeyGenUtils.ToKeyString(ByteString.CopyFrom(KeyGenUtils.GenerateKey()));
                }
                
                _visitorIdSubject.OnNext(_currentFingerprint.visitorId);
            }
            catch (Exception ex)
            {
                _errorSubject.OnNext("JSON parsing failed: " + ex.Message);
            }
        }

        internal static void OnFingerprintFailedInternal(string error)
        {
            _errorSubject.OnNext(error);
        }
    }
    
    // Компонент для обработки callback'ов от JavaScript
    public class FingerprintServiceCallbackHandler : MonoBehaviour
    {
        // Callback функции - должны быть публичными для SendMessage
        public void OnInitialized()
        {
            FingerprintService.OnInitializedInternal();
        }

        public void OnFingerprintSuccess(string jsonData)
        {
            FingerprintService.OnFingerprintSuccessInternal(jsonData);
        }

        public void OnFingerprintFailed(string error)
        {
            FingerprintService.OnFingerprintFailedInternal(error);
        }
    }
}
