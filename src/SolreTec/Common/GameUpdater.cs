/*
 * Base for the periodic balance poll against the game server and the connection-health checks
 * around it. Repeating loops call GetBalance, which runs the subclass Request, stamps
 * ResponseLastTime and hands non-expired responses with balances to ApplyResponse. CheckDisconnect
 * compares that stamp against a seven-second limit, and CheckConnectionProblem compares the
 * model's LastSuccessResponseTime against 2.5 seconds. Detected problems are counted and kept as
 * flags, which InsertMetric turns into a connection report on an outgoing request.
 */
using System;
using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools;
using SolreTec.Common.Tools.CacheDeviceNames;
using ZalmeNo.Internal.Proto.Stellar;
using UniRx;

namespace SolreTec.Common
{
    public abstract class GameUpdater : SimpleBehaviourTool
    {
        /// <summary>
        /// Time of the last accepted response or deliberate reset. CheckDisconnect measures its
        /// timeout from this value.
        /// </summary>
        private DateTime _responseLastTime = DateTime.Now;
        /// <summary>
        /// Starts at -1 so the first OnPlayersCountChanged with a real count is logged.
        /// </summary>
        private int _playersCountLast = -1;
        
        /// <summary>
        /// Signalled by Dispose. GetBalance subscriptions stop at this point through TakeUntil.
        /// </summary>
        private readonly Subject<Unit> _shutdown = new();
        protected const double WaitResultForDisconnect = 7;
        protected const double ConnectionProblemTimeMls = 2500;
        /// <summary>
        /// Hides the base Log with a logger named GAME for this class and its subclasses.
        /// </summary>
        protected new static readonly ILog Log = LogManager.GetLogger("GAME");
        /// <summary>
        /// Stays false until GetBalance first sends a request, so no disconnect is declared before
        /// polling has begun.
        /// </summary>
        private bool _startDisconnectCheck;
        private bool _needGoToDisconnect;
        /// <summary>
        /// True while a timed-out state lasts, so CountDisconnect and DisconnectMetric rise once
        /// per episode and not on every check.
        /// </summary>
        private bool _isDisconnected;
        protected bool ConnectionProblemMetric;
        public long CountDisconnect;
        public long CountConnectionProblem;
        protected IGameClientMainRequester GameClient { get; }
        /// <summary>
        /// Read from the model on every access. It is null when the model has no entry under that
        /// key.
        /// </summary>
        protected DeviceNamesCache DeviceNamesCache => Model.Get("DeviceNamesCache", (DeviceNamesCache)null);

        protected DynamicModel Model { get; }

        public DateTime ResponseLastTime
        {
            get => _responseLastTime;
            set => _responseLastTime = value;
        }

        // Для обмена с другими котроллерами с видимостью на уровне класса
        protected bool DisconnectMetric
        {
            get => Model.GetBool("DisconnectMetric");
            set => Model.Set("DisconnectMetric", value);
        }

        public GameUpdater(DynamicModel model, IGameClientMainRequester gameClient, bool needGoToDisconnect = true)
        {
            ResponseLastTime = DateTime.Now;
            GameClient = gameClient;
            Model = model;
            // When false, disconnects are still counted and logged, but no scene change happens.
            _needGoToDisconnect = needGoToDisconnect;

            // На изменения игроков в комнате.
            Model.EventManager.Bind("OnPlayersCountChanged", OnPlayersCountChanged);
            // Four repeating loops drive the class: balance polling, the connection-problem check,
            // the disconnect check and ping logging.
            AddLoop(GetBalance, 2, 0.9f);
            AddLoop(CheckConnectionProblem, 0.1f, 0.4f);
            AddLoop(CheckDisconnect, 0.5f, 0.4f);
            AddLoop(PingLog, 5, 4);
        }

        public virtual void Dispose()
        {
            Model.EventManager.UnBind("OnPlayersCountChanged", OnPlayersCountChanged);
            _shutdown.OnNext(Unit.Default);
            _shutdown.OnCompleted();
        }

        protected virtual void CheckConnectionProblem()
        {
            var problem = Model.GetBool("ConnectionProblem");
            // A missing LastSuccessResponseTime defaults to now and so reads as no problem.
            // Example: a last success 3000 ms ago exceeds 2500, so the flag becomes true.
            var newProblem = DateTime.Now
                                 .Subtract(Model.Get("LastSuccessResponseTime", DateTime.Now)).TotalMilliseconds >
                             ConnectionProblemTimeMls;
            Model.Set("ConnectionProblem", newProblem);
            // Only transitions are logged. Only a false-to-true transition sets the metric flag
            // and counts a problem.
            if (problem != newProblem)
            {
                Log.Warn($"Connection problem set {newProblem}");
                if (newProblem)
                {
                    ConnectionProblemMetric = true;
                    CountConnectionProblem++;
                }
            }
        }

        protected void InsertMetric(MwRequest request)
        {
            var report = new PConnectionReport();
            // A disconnect is reported if either the global or the model flag is set. Both flags
            // are then cleared so the next report does not repeat it.
            if (GlobalModelFields.DisconnectMetric || DisconnectMetric)
            {
                report.Problems.Add(new PConnectionProblem() { Name = "Disconnect" });
                DisconnectMetric = false;
                GlobalModelFields.DisconnectMetric = false;
            }
            if (ConnectionProblemMetric)
            {
                report.Problems.Add(new PConnectionProblem() { Name = "ConnectionProblem" });
                ConnectionProblemMetric = false;
                
            }
            
            // The report is attached only when at least one problem was recorded; otherwise the
            // request carries none.
            if (report.Problems.Count > 0)
            {
                request.ConnectionReport = report;
            }
        }
        
        protected abstract IObservable<MwResponse> Request();

        protected abstract void ApplyResponse(MwResponse res);

        protected virtual void ApplyError(Exception err)
        {
        }

        protected virtual bool CheckAvailableBalanceUpdate()
        {
            return true;
        }

        protected virtual void CheckDisconnect()
        {
            if (_startDisconnectCheck)
            {
                // Example: with the last response 8 seconds ago, 8 ≥ 7 and the disconnect path
                // runs. GoToDisconnect then repeats on every check until a response resets the
                // timer.
                if ((DateTime.Now).Subtract(ResponseLastTime) >= TimeSpan.FromSeconds(WaitResultForDisconnect))
                {
                    Log.Error($"Disconnect after timeout {WaitResultForDisconnect} sec.");
                    if (!_isDisconnected)
                    {
                        CountDisconnect++;
                        DisconnectMetric = true;
                    }
                    _isDisconnected = true;
                    GoToDisconnect();
                    return;
                }
            }

            // Reached when checking hasn't started or the timeout hasn't elapsed, which ends the
            // current disconnect episode.
            _isDisconnected = false;
        }

        protected virtual void PingLog()
        {
            Log.Info($"Current ping = [logic={Model.GetInt("Ping")}]");
        }

        protected virtual void GoToDisconnect()
        {
            if (_needGoToDisconnect)
            {
                SceneLogger.ChangeScene("Disconnect");
            }
        }

        protected void GetBalance()
        {
            var client = GameClient;
            // No client or no connection skips the poll without touching the timer, so a
            // disconnect check that has already started keeps running.
            if (client == null || !client.Connected) return;
            if (!CheckAvailableBalanceUpdate())
            {
                // When a subclass blocks updates, the timer is pushed forward so the pause is not
                // read as a disconnect.
                ResponseLastTime = DateTime.Now;
                return;
            }

            // The first real poll turns on disconnect checking and starts the timer fresh from
            // now.
            if (!_startDisconnectCheck)
            {
                _startDisconnectCheck = true;
                ResponseLastTime = DateTime.Now;
            }

            // Results are handled on the main thread and stop after Dispose. Exceptions thrown
            // while applying a response are caught and logged.
            Request()
                .TakeUntil(_shutdown)
                .ObserveOnMainThread()
                .Subscribe(res =>
                    {
                        try
                        {
                            if (GameClient == null || res == null)
                            {
                                return;
                            }
                            // Only an unexpired response resets the timer, and only one with
                            // balances reaches ApplyResponse.
                            if (res.IsExpired)
                                return;
                            ResponseLastTime = DateTime.Now;
                            if (res.Balances == null)
                            {
                                Log.Warn($"res.Balances IS NULL {res}");
                                return;
                            }

                            ApplyResponse(res);
                        }
                        catch (Exception e)
                        {
                            Log.Error($"Balance update error: {e}, stackTrace: {e.StackTrace}");
                        }
                    },
                    err =>
                    {
                        // A StateNotReady status resets both the disconnect timer and
                        // LastSuccessResponseTime, so neither check trips. Every error, this one
                        // included, is still logged and passed to ApplyError.
                        if (err is GameTcpException<PPilotStatus> gameTcpException &&
                            gameTcpException.Status == PPilotStatus.StateNotReady)
                        {
                            ResponseLastTime = DateTime.Now;
                            Model.Set("LastSuccessResponseTime", DateTime.Now);
                            Log.Error($"Handled StateNotReady, disconnect timer reset");
                        }

                        Log.Error("Fail to update balances " + err.Message);
                        ApplyError(err);
                    });
        }

        private void OnPlayersCountChanged()
        {
            if (Model.GetInt("PlayersCount") != _playersCountLast)
            {
                Log.Warn($"Change Players Count {Model.GetInt("PlayersCount")}");
                _playersCountLast = Model.GetInt("PlayersCount");
            }
        }
    }
}
