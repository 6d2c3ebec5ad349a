/*
 * Sends fruit slot and double game requests through a shared main requester and passes each
 * successful response to a fixed list of modules that write into a DynamicModel. Each Request
 * overload stamps the game request with a trx and the client token. It then wraps the game request
 * in an MwRequest and maps the reply on the main thread. A reply with a missing part or a non-Ok
 * status is thrown into the observable stream, so the modules never see it. ResponseHandle feeds
 * responses that arrive by other routes into the same modules without those checks, and SetModel
 * redirects every module to a new model.
 */
using System;
using System.Collections.Generic;
using SolreTec.Common.Internal.Client;
using org.ElvoMex.Core.Model;
using org.ElvoMex.Tools.Internal;
using SolreTec.Common.Internal.Middleware;
using ZalmeNo.Internal.Proto.Stellar;
using org.ElvoMex.Core;
using System.Linq;
using UniRx;

namespace FruitSlots.InternalFruit
{
    public class FruitGameClient : IGameClientHandler, IGameClientRequester<PInstantFruitSlotGameRequest>, IGameClientRequester<PDoubleGameRequest>
    {
        /// <summary>
        /// Token and player count are read from this requester at each call, so replacing it
        /// affects only later requests.
        /// </summary>
        public IGameClientMainRequester Client { get; set; }
        public MiddlewareConverter Converter { get; }

        /// <summary>
        /// The fruit slot module comes first and the double module second; every response is
        /// offered to both, and each ignores responses that lack its own part.
        /// </summary>
        private readonly List<AGameClientModule> _modules;

        public FruitGameClient(DynamicModel model, IGameClientMainRequester client)
        {
            Converter = new MiddlewareConverter();
            Client = client;

            _modules = new List<AGameClientModule>() {
                new GameClientFruitSlotModule(model),
                new GameClientDoubleModule(model)
            };
        }

        /// <summary>
        /// The modules keep the model given at construction, so without this call they would go on
        /// writing into the old model.
        /// </summary>
        public void SetModel(DynamicModel model)
        {
            foreach (AGameClientModule clientModule in _modules)
            {
                clientModule.Model = model;
            }
        }

        public IObservable<MwResponse> Request(PInstantFruitSlotGameRequest requestFruit, MwRequest request = null, bool addConnection = false, int place = 0, bool forceSubscribe = false)
        {
            if (requestFruit == null)
                throw new TcpException(ETcpExceptionType.RequestIsNull, "FruitSlotRequest Request is null");

            // The same trx is passed as the second argument to Client.Request below, so the game
            // request and the send carry one value.
            requestFruit.Trx = InternalUtils.CheckAndGetTrx(requestFruit.Trx);
            requestFruit.Token = Client.Token;
            // A caller-supplied MwRequest is reused, but its Module, game request, Connection and
            // PlayersCount are overwritten.
            if (request == null) request = new MwRequest();
            request.Module = PModule.PGamesFruitSlot;
            request.RequestFruitSlot = requestFruit;
            // A new PConnection replaces any connection already on a supplied request, so the
            // fruit slot request always goes out as a Subscribe for this module.
            request.Connection = new PConnection() { Type = PRequestType.Subscribe };
            request.Connection.Modules.Add(PModule.PGamesFruitSlot);
            request.PlayersCount = Client.GetPlayerCount();
            // With UniRx's ObserveOnMainThread, the Select below runs on the main thread, and so
            // do the module handlers that change the model.
            return Client.Request(request, requestFruit.Trx).ObserveOnMainThread()
                .Select(res =>
                {
                    if (res.ResponseFruit == null)
                        throw new TcpException(ETcpExceptionType.ResponseIsNull, "InstantFruitSlotResponse is null");
                    if (res.ResponseFruit.Status != PInstantFruitSlotsStatus.PInstantFruitSlotStatusOk)
                        throw new GameTcpException<PInstantFruitSlotsStatus>(res.ResponseFruit.Status, res.ResponseFruit.StatusDescription);

                    // This runs only after both checks pass, so a failed status leaves the model
                    // untouched.
                    _modules.ForEach(m => m.OnResponseHandler(res));
                    return res;
                });
        }

        /// <summary>
        /// This works like the fruit slot overload, but it adds no Connection block, and place sets
        /// PlaceId only when positive; with 0, a caller's PlaceId stays as it was.
        /// </summary>
        public IObservable<MwResponse> Request(PDoubleGameRequest requestDouble, MwRequest request = null, bool addConnection = false, int place = 0, bool forceSubscribe = false)
        {
            if (requestDouble == null)
                throw new TcpException(ETcpExceptionType.RequestIsNull, "DoubleGameRequest Request is null");

            requestDouble.Trx = InternalUtils.CheckAndGetTrx(requestDouble.Trx);
            requestDouble.Token = Client.Token;
            if (request == null) request = new MwRequest();
            request.Module = PModule.PGamesDouble;
            request.RequestDouble = requestDouble;
            request.PlayersCount = Client.GetPlayerCount();
            if (place > 0) request.PlaceId = place;
            return Client.Request(request, requestDouble.Trx).ObserveOnMainThread()
                .Select(res =>
                {
                    if (res.ResponseDouble == null)
                        throw new TcpException(ETcpExceptionType.ResponseIsNull, "DoubleGameResponse is null");
                    if (res.ResponseDouble.Status != PDoubleGameStatus.Ok)
                        throw new GameTcpException<PDoubleGameStatus>(res.ResponseDouble.Status, res.ResponseDouble.StatusDescription);

                    _modules.ForEach(m => m.OnResponseHandler(res));
                    return res;
                });
        }

        /// <summary>
        /// Responses pushed from outside Request take this path, with no null or status checks, so
        /// each module must tolerate a missing part.
        /// </summary>
        public void ResponseHandle(MwResponse clientResponse)
        {
            _modules.ForEach(m => m.OnResponseHandler(clientResponse));
        }

        public IObservable<MwResponse> RequestReconnect()
        {
            // This is an info-only fruit request; its response refills Info and States through the
            // modules, the same as any fruit reply.
            return Request(new PInstantFruitSlotGameRequest { Info = new PInstantFruitSlotInfo() });
        }

        public IObservable<MwResponse> RequestPin()
        {
            // This sends a bare request with only the module set: no trx, no token and no response
            // handling.
            return Client.Request(new MwRequest { Module = PModule.PGamesFruitSlot });
        }

        public string LogResponse(MwResponse res)
        {
            return "";
        }
    }
}
