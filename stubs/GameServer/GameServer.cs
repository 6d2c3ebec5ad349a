// Stand-in for the game server: a small TCP server on a loopback port with the game's framing
// (4-byte little-endian length, PHTTPPacket, gzip when the packet says so). It keeps a balance per
// place, answers Info, and plays a round for every fruit request without Info, bets or none: a
// random stop sector with random lucky sectors, paid from its own pay table. It doubles or loses a
// place's last win at random, and names device ids.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Google.Protobuf;
using org.ElvoMex.Tools.Internal;
using org.ElvoMex.Tools.Internal.Proto;
using org.ElvoMex.Tools.Internal.Proto.PHttp;
using SolreTec.Common.Internal.Middleware;
using ZalmeNo.Internal.Proto;
using ZalmeNo.Internal.Proto.Stellar;

namespace Stubs.GameServer
{
    public class GameServer : IDisposable
    {
        /// <summary>
        /// The ring by server sector id: the client's ring read backwards.
        /// </summary>
        private static readonly string[] Ring =
        {
            "Bar", "Plum", "Double", "Grapes", "Grapes", "Orange", "Orange", "Plum", "Cherry", "Cherry", "Bar", "Seven",
            "Seven", "Plum", "Watermelon", "Pineapple", "Pineapple", "Orange", "Plum", "Plum", "Lemon", "Lemon", "Bar", "Seven",
        };

        /// <summary>
        /// The fruit a bet's symbol stands for, and what one bet on it pays per stop sector showing it.
        /// </summary>
        private static readonly (string fruit, int pay)[] Symbols =
        {
            ("Cherry", 2), ("Orange", 3), ("Banana", 4), ("Bell", 5), ("Watermelon", 6), ("Grapes", 4), ("Triple", 20), ("Bar", 10),
        };

        private const int Places = 5;
        /// <summary>
        /// The chance, 0 to 1, that a round stops on extra lucky sectors.
        /// </summary>
        private const double LuckyChance = 0.2;

        private readonly object _lock = new object();
        private readonly List<(TcpClient client, NetworkStream stream)> _clients = new List<(TcpClient, NetworkStream)>();
        private readonly Dictionary<uint, long> _balances = new Dictionary<uint, long>();
        private readonly Dictionary<uint, ulong> _lastWins = new Dictionary<uint, ulong>();
        private readonly Random _random;
        private TcpListener _listener;
        private ulong _stateId = 1;
        private PInstantFruitSlotState _prevState = new PInstantFruitSlotState();

        /// <summary>
        /// A seed makes the rounds and double-ups repeat; without one they differ every run.
        /// </summary>
        public GameServer(int? seed = null)
        {
            _random = seed.HasValue ? new Random(seed.Value) : new Random();
        }

        public long StartBalance { get; set; } = 1000;
        public PInstantFruitSlotInfo Info { get; } = new PInstantFruitSlotInfo { StateName = "fruit", ValueFormat = "N0", Language = "en", Bet = 10 };
        public int Port { get; private set; }
        public Action<string> Log { get; set; } = _ => { };

        public void Start(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer-Accept" }.Start();
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.client.Close());
                _clients.Clear();
            }
        }

        public void Dispose() => Stop();

        public long Balance(uint place)
        {
            lock (_lock) return BalanceOf(place);
        }

        /// <summary>
        /// Sends a message without a trx to every connected client, as the server does with game events.
        /// </summary>
        public void Broadcast(MwResponse push)
        {
            (TcpClient client, NetworkStream stream)[] clients;
            lock (_clients) clients = _clients.ToArray();
            foreach (var (_, stream) in clients) Write(stream, push);
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    var stream = client.GetStream();
                    lock (_clients) _clients.Add((client, stream));
                    new Thread(() => Serve(client, stream)) { IsBackground = true, Name = "GameServer-Client" }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client, NetworkStream stream)
        {
            try
            {
                var header = new byte[4];
                while (ReadExactly(stream, header))
                {
                    var payload = new byte[BitConverter.ToInt32(header, 0)];
                    if (!ReadExactly(stream, payload)) break;
                    var packet = PHTTPPacket.Parser.ParseFrom(payload);
                    var data = packet.Compression == PHTTPCompressionType.Gzip ? InternalUtils.Decompress(packet.Payload) : packet.Payload.ToByteArray();
                    Write(stream, Handle(MwRequest.Parser.ParseFrom(data)));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (_clients) _clients.RemoveAll(c => c.client == client);
                client.Close();
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private static void Write(NetworkStream stream, MwResponse response)
        {
            var packet = new PHTTPPacket { Payload = response.ToByteString() };
            if (packet.Payload.Length > 1024)
            {
                packet.Compression = PHTTPCompressionType.Gzip;
                packet.Payload = ByteString.CopyFrom(InternalUtils.Compress(packet.Payload));
            }
            var bytes = packet.ToByteArray();
            lock (stream)
            {
                try
                {
                    stream.Write(BitConverter.GetBytes(bytes.Length).Concat(bytes).ToArray());
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private MwResponse Handle(MwRequest request)
        {
            lock (_lock)
            {
                if (request.ConnectionReport != null)
                {
                    Log($"connection report: {string.Join(", ", request.ConnectionReport.Problems.Select(p => p.Name))}");
                }
                var response = new MwResponse { Trx = request.Trx };
                lock (_clients) response.PlayersCount = _clients.Count;
                if (request.RequestFruitSlot != null) response.ResponseFruit = Fruit(request.RequestFruitSlot);
                if (request.RequestDouble != null) response.ResponseDouble = Double((uint)request.PlaceId);
                if (request.Names != null) response.DeviceNames = Names(request.Names);
                for (uint place = 1; place <= Places; place++)
                {
                    response.Balances.Add(new PBalance { Place = place, Value = BalanceOf(place) });
                }
                return response;
            }
        }

        private long BalanceOf(uint place) => _balances.TryGetValue(place, out var balance) ? balance : StartBalance;

        private PInstantFruitSlotGameResponse Fruit(PInstantFruitSlotGameRequest request)
        {
            var response = new PInstantFruitSlotGameResponse { Status = PInstantFruitSlotsStatus.PInstantFruitSlotStatusOk };
            if (request.Info != null)
            {
                response.Info = Info;
            }
            else
            {
                var refused = Refusal(request.PlaceBet);
                if (refused != null)
                {
                    Log($"bet refused: {refused}");
                    return new PInstantFruitSlotGameResponse { Status = PInstantFruitSlotsStatus.PInstantFruitSlotStatusBetRefused, StatusDescription = refused };
                }
                Play(request.PlaceBet);
            }
            response.States = new PInstantFruitSlotStates { CurrentState = new PInstantFruitSlotState { Id = _stateId }, PrevState = _prevState };
            return response;
        }

        private string Refusal(IEnumerable<PInstantFruitSlotBet> bets)
        {
            foreach (var bet in bets)
            {
                if (bet.StateId != _stateId) return $"place {bet.PlaceId}: state {bet.StateId} is not the current state {_stateId}";
                if (bet.PlaceId < 1 || bet.PlaceId > Places) return $"no place {bet.PlaceId}";
                if (bet.Places.Any(p => p.Symbol < 0 || p.Symbol >= Symbols.Length)) return $"place {bet.PlaceId}: unknown symbol";
                var cost = (long)bet.Places.Sum(p => (long)p.BetCount) * (long)Info.Bet;
                if (cost > BalanceOf(bet.PlaceId)) return $"place {bet.PlaceId}: bet {cost} is over the balance {BalanceOf(bet.PlaceId)}";
            }
            return null;
        }

        private void Play(IEnumerable<PInstantFruitSlotBet> bets)
        {
            var sectors = new List<uint> { (uint)_random.Next(Ring.Length) };
            if (_random.NextDouble() < LuckyChance)
            {
                var lucky = _random.Next(1, 4);
                while (sectors.Count <= lucky)
                {
                    var sector = (uint)_random.Next(Ring.Length);
                    if (!sectors.Contains(sector)) sectors.Add(sector);
                }
            }

            var state = new PInstantFruitSlotState { Id = _stateId };
            state.Sectors.AddRange(sectors);
            foreach (var bet in bets)
            {
                var played = new PInstantFruitSlotBet { PlaceId = bet.PlaceId, StateId = _stateId };
                foreach (var place in bet.Places)
                {
                    var (fruit, pay) = Symbols[place.Symbol];
                    var hits = sectors.Count(s => Ring[s] == fruit);
                    var win = (ulong)(place.BetCount * Info.Bet * (ulong)pay * (ulong)hits);
                    played.Places.Add(new PInstantFruitSlotBetPlace { Symbol = place.Symbol, BetCount = place.BetCount, Win = win });
                    played.TotalBet += place.BetCount * Info.Bet;
                    played.TotalWin += win;
                }
                _balances[bet.PlaceId] = BalanceOf(bet.PlaceId) - (long)played.TotalBet + (long)played.TotalWin;
                _lastWins[bet.PlaceId] = played.TotalWin;
                state.Bets.Add(played);
            }
            Log($"state {_stateId}: stop {string.Join(", ", sectors.Select(s => $"{s} {Ring[s]}"))}; " +
                string.Join("; ", state.Bets.Select(b => $"place {b.PlaceId} bet {b.TotalBet} win {b.TotalWin}")));
            _prevState = state;
            _stateId++;
        }

        private PDoubleGameResponse Double(uint place)
        {
            if (!_lastWins.TryGetValue(place, out var win) || win == 0)
            {
                return new PDoubleGameResponse { Status = PDoubleGameStatus.NothingToDouble, StatusDescription = $"place {place} has no win to double" };
            }
            var won = _random.Next(2) == 0;
            _balances[place] = BalanceOf(place) + (won ? (long)win : -(long)win);
            _lastWins[place] = won ? win * 2 : 0;
            Log($"double place {place}: {win} -> {_lastWins[place]}");
            return new PDoubleGameResponse { Status = PDoubleGameStatus.Ok, Win = _lastWins[place] };
        }

        private static PDeviceNames Names(PDeviceNames asked)
        {
            var names = new PDeviceNames();
            foreach (var id in asked.DeviceIds)
            {
                names.DeviceIds.Add(new PDeviceName { ClientId = id.ClientId, DeviceId = id.DeviceId, Name = $"{id.ClientId} seat {id.DeviceId}" });
            }
            return names;
        }
    }
}
