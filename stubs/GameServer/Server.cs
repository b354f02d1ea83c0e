// Stand-in for the game's backend (the api.example and cdn.example hosts of CD_Server.cs): answers on 127.0.0.1 from what it receives and stores.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using JsonFx.Json;

namespace GameServer
{
    public class Server
    {
        class Player { public string snId, name, lastName, photoUrl; public int score = -1; }
        class StoredChallenge { public string gameId, pattern; public DateTime createdDate, updatedDate; public Player[] players; }

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        HttpListener _listener;
        Thread _thread;
        readonly HashSet<string> _approvedOrders = new HashSet<string>();

        public int Port { get; private set; }
        public string StoreDir { get; private set; }
        public int RequiredVersion { get; set; } = DataPersister.GAME_VERSION;
        public int OptionalVersion { get; set; } = DataPersister.GAME_VERSION;

        // port 0 picks a free port
        public void Start(int port, string storeDir)
        {
            StoreDir = storeDir;
            Directory.CreateDirectory(Path.Combine(storeDir, "challenges"));
            for (int attempt = 0; ; attempt++)
            {
                Port = port != 0 ? port : FreePort();
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                try { _listener.Start(); break; }
                catch (HttpListenerException) when (port == 0 && attempt < 10) { _listener.Close(); }
            }
            _thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
        }

        // Test hook (the stand-in's own API): the purchase check accepts the receipt of this order; every other stays refused.
        public void ApproveReceipt(string orderId)
        {
            lock (_approvedOrders)
                _approvedOrders.Add(orderId);
        }

        public void Stop()
        {
            if (_listener == null)
                return;
            _listener.Close();
            _thread.Join();
            _listener = null;
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + ctx.Request.Url + ": " + e);
                    try { Reply(ctx, 500, "1", "text/plain"); } catch (Exception) { }
                }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (ctx.Request.HttpMethod == "GET")
            {
                if (path == "/version-android.txt")
                    Reply(ctx, 200, RequiredVersion + "," + OptionalVersion, "text/plain");
                else
                    Reply(ctx, 200, Png(path), "image/png");
                return;
            }
            PostData pd = ReadPostData(ctx.Request);
            string answer;
            switch (path)
            {
                case "/challenge/update": answer = ChallengeUpdate(pd); break;
                case "/challenge/list": answer = ChallengeList(pd); break;
                case "/utd/event2": answer = Append("events", pd); break;
                case "/utd/user": answer = Append("users", pd); break;
                case "/logs/postLog": answer = Append("logs", pd); break;
                case "/rv/a": answer = CheckReceipt(pd); break;
                default: Reply(ctx, 404, "", "text/plain"); return;
            }
            Reply(ctx, 200, answer, "text/plain");
        }

        static void Reply(HttpListenerContext ctx, int status, object body, string contentType)
        {
            byte[] bytes = body as byte[] ?? Encoding.UTF8.GetBytes((string)body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        // The form fields are PostData's own members by name (_guid, _json, ... hold the encoded values).
        static PostData ReadPostData(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body);
            var pd = (PostData)RuntimeHelpers.GetUninitializedObject(typeof(PostData));
            foreach (string key in form.AllKeys)
            {
                FieldInfo field = key == null ? null : typeof(PostData).GetField(key, BindingFlags.NonPublic | BindingFlags.Instance);
                PropertyInfo prop = key == null || key.StartsWith("_") ? null : typeof(PostData).GetProperty(key);
                if (field != null)
                    field.SetValue(pd, form[key]);
                else if (prop != null && prop.PropertyType == typeof(int))
                    prop.SetValue(pd, int.Parse(form[key]));
                else if (prop != null)
                    prop.SetValue(pd, form[key]);
            }
            return pd;
        }

        static bool HashOk(PostData pd)
        {
            return pd.hash != null && pd.hash == pd.GetHash();
        }

        string ChallengePath(string gameId)
        {
            return Path.Combine(StoreDir, "challenges", gameId + ".json");
        }

        string ChallengeUpdate(PostData pd)
        {
            Challenge ch = null;
            try { ch = HashOk(pd) ? JsonReader.Deserialize<Challenge>(pd.json) : null; }
            catch (Exception) { }
            string sender = ch == null ? null : ch.snId ?? pd.snId;
            if (string.IsNullOrEmpty(sender))
                return "1";

            DateTime now = DateTime.UtcNow;
            StoredChallenge sc;
            Player me, other;
            if (ch.gameId == "new")
            {
                me = new Player { snId = sender };
                other = new Player { snId = ch.otherSnId, score = ch.otherScore };
                sc = new StoredChallenge { gameId = Guid.NewGuid().ToString("N"), pattern = ch.pattern, createdDate = now, players = new[] { me, other } };
            }
            else
            {
                if (string.IsNullOrEmpty(ch.gameId) || Path.GetFileName(ch.gameId) != ch.gameId || !File.Exists(ChallengePath(ch.gameId)))
                    return "1";
                sc = JsonSerializer.Deserialize<StoredChallenge>(File.ReadAllText(ChallengePath(ch.gameId)), Options);
                me = sc.players.FirstOrDefault(p => p.snId == sender);
                if (me == null)
                    return "1";
                other = sc.players.First(p => p != me);
            }
            me.score = ch.yourScore;
            me.name = ch.yourName ?? me.name;
            other.name = ch.otherName ?? other.name;
            other.lastName = ch.otherLastName ?? other.lastName;
            other.photoUrl = ch.otherPhotoUrl ?? other.photoUrl;
            sc.updatedDate = now;
            File.WriteAllText(ChallengePath(sc.gameId), JsonSerializer.Serialize(sc, Options));
            return JsonWriter.Serialize(View(sc, me));
        }

        // The challenge as the given player sees it.
        static Challenge View(StoredChallenge sc, Player me)
        {
            Player other = sc.players.First(p => p != me);
            var ch = new Challenge
            {
                gameId = sc.gameId,
                pattern = sc.pattern,
                createdDate = sc.createdDate,
                updatedDate = sc.updatedDate,
                snId = me.snId,
                yourName = me.name,
                yourScore = me.score,
                otherSnId = other.snId,
                otherName = other.name,
                otherLastName = other.lastName,
                otherPhotoUrl = other.photoUrl,
                otherScore = other.score,
            };
            if (me.score >= 0 && other.score >= 0)
                ch.State = ChallengeState.finished;
            else if (me.score >= 0)
                ch.State = ChallengeState.theirTurn;
            else if (other.score >= 0)
                ch.State = ChallengeState.yourTurn;
            ch.SetHash();
            return ch;
        }

        string ChallengeList(PostData pd)
        {
            string sender = HashOk(pd) ? pd.snId : null;
            if (string.IsNullOrEmpty(sender))
                return "1";
            var list = new List<Challenge>();
            foreach (string file in Directory.GetFiles(Path.Combine(StoreDir, "challenges"), "*.json"))
            {
                var sc = JsonSerializer.Deserialize<StoredChallenge>(File.ReadAllText(file), Options);
                Player me = sc.players.FirstOrDefault(p => p.snId == sender);
                if (me != null)
                    list.Add(View(sc, me));
            }
            string json = JsonWriter.Serialize(list.OrderByDescending(c => c.updatedDate).ToArray());
            string hash = ValidatingMessage.GetHash(pd.deviceId + json);
            return (hash + "000000000000000000000000000000").Substring(0, 30) + json;
        }

        // One line per post: what arrived, decoded.
        string Append(string name, PostData pd)
        {
            bool hashOk = HashOk(pd);
            var line = new JsonObject
            {
                ["received"] = DateTime.UtcNow,
                ["hashValid"] = hashOk,
                ["guid"] = pd.guid,
                ["deviceId"] = pd.deviceId,
                ["snId"] = pd.snId,
                ["snType"] = pd.snType,
                ["gameVersion"] = pd.gameVersion,
                ["isError"] = pd.isError,
                ["env"] = pd.env,
                ["log"] = pd.log,
                ["json"] = Parse(pd.json),
            };
            File.AppendAllText(Path.Combine(StoreDir, name + ".jsonl"), line.ToJsonString() + "\n");
            return hashOk ? "0" : "1";
        }

        static JsonNode Parse(string json)
        {
            if (json == null)
                return null;
            try { return JsonNode.Parse(json); }
            catch (JsonException) { return json; }
        }

        // Purchase check (the order id comes as giftGuid): refuses, for the receipt it was sent, unless a test approved the order.
        string CheckReceipt(PostData pd)
        {
            bool valid;
            lock (_approvedOrders)
                valid = HashOk(pd) && _approvedOrders.Contains(pd.giftGuid);
            var response = new ReceiptVerificationResponse { valid = valid, receiptId = pd.log, guid = pd.guid, deviceId = pd.deviceId };
            response.SetHash();
            return JsonWriter.Serialize(response);
        }

        // A blank placeholder for missing art: 1x1, or the size that the file name says (e.g. FD_192x192.png).
        static byte[] Png(string path)
        {
            Match m = Regex.Match(Path.GetFileName(path), @"(\d{1,4})x(\d{1,4})");
            int w = m.Success ? Math.Clamp(int.Parse(m.Groups[1].Value), 1, 2048) : 1;
            int h = m.Success ? Math.Clamp(int.Parse(m.Groups[2].Value), 1, 2048) : 1;
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                z.Write(new byte[(w * 4 + 1) * h]);
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8;
            header[9] = 6;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
            }
            BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(data.Length + 8), ~crc);
            s.Write(chunk);
        }
    }
}
