// Stand-in for the game's routing server (not a rebuild of it): a plain relay on 127.0.0.1 that lets the
// client code in src/Torletro/RoutingServer run. It serves the server list over HTTP (two ignored lines,
// the lobby ip;port, the game ip;port) and relays frames on a lobby port and a game port, each with its
// own table: command 16 registers the sender's id and is answered with a command-17 frame, pings (17) are
// answered the same way, any other frame goes to its target (0: every other registered player) with the
// magic "SPEK", the sender's id in the header and the payload byte for byte.
// Usage: RoutingServer [httpPort lobbyPort gamePort] (defaults 7776 7777 7778; 0 picks a free port).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Main binds three loopback listeners, starts both relays unawaited and blocks on the HTTP loop,
/// which reads each request to its blank line and sends the fixed list. Each relay serves every
/// client on a pool task, reading each 16-byte header (magic "SR71", command at byte 6, payload
/// size at 8, target id at 12) and its payload; frames other than 16 and 17 from an unregistered
/// client are dropped. The id table is locked on every access, each Peer locks itself while writing
/// so frames don't interleave, and a closing connection leaves the table only if its id still maps
/// to that peer.
/// </summary>
static class Program
{
    static readonly object s_Print = new object();

    static void Main(string[] args)
    {
        int[] ports = args.Length >= 3 ? args.Take(3).Select(int.Parse).ToArray() : new[] { 7776, 7777, 7778 };
        TcpListener http = Listen(ports[0]);
        var lobby = new Relay("lobby", Listen(ports[1]));
        var game = new Relay("game", Listen(ports[2]));
        string list = "ROUTING-SERVER-STAND-IN\n1\n127.0.0.1;" + lobby.Port + "\n127.0.0.1;" + game.Port + "\n";
        Print("server list on http://127.0.0.1:" + Port(http) + "/");
        Print("lobby relay on 127.0.0.1;" + lobby.Port);
        Print("game relay on 127.0.0.1;" + game.Port);
        _ = lobby.Run();
        _ = game.Run();
        ServeList(http, list).GetAwaiter().GetResult();
    }

    static TcpListener Listen(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        return listener;
    }

    static int Port(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

    public static void Print(string line)
    {
        lock (s_Print)
        {
            Console.WriteLine(line);
        }
    }

    static async Task ServeList(TcpListener http, string list)
    {
        byte[] body = Encoding.ASCII.GetBytes(list);
        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
        while (true)
        {
            using TcpClient client = await http.AcceptTcpClientAsync();
            try
            {
                NetworkStream stream = client.GetStream();
                var request = new StringBuilder();
                var buffer = new byte[4096];
                while (!request.ToString().Contains("\r\n\r\n"))
                {
                    int n = await stream.ReadAsync(buffer);
                    if (n <= 0)
                    {
                        break;
                    }
                    request.Append(Encoding.ASCII.GetString(buffer, 0, n));
                }
                Print("http: " + request.ToString().Split('\r')[0] + " -> server list");
                await stream.WriteAsync(head);
                await stream.WriteAsync(body);
            }
            catch (System.IO.IOException)
            {
            }
        }
    }

    sealed class Peer
    {
        public TcpClient Client;
        public int Id;
        public bool Identified;

        public void Send(byte command, int sender, byte[] payload)
        {
            var frame = new byte[16 + payload.Length];
            Encoding.ASCII.GetBytes("SPEK").CopyTo(frame, 0);
            frame[6] = command;
            BitConverter.TryWriteBytes(frame.AsSpan(8), payload.Length);
            BitConverter.TryWriteBytes(frame.AsSpan(12), sender);
            payload.CopyTo(frame, 16);
            lock (this)
            {
                try
                {
                    Client.GetStream().Write(frame);
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
            }
        }

        public void Answer() => Send(17, Id, BitConverter.GetBytes(Id).Concat(BitConverter.GetBytes(1)).ToArray());
    }

    sealed class Relay
    {
        readonly string m_Name;
        readonly TcpListener m_Listener;
        readonly Dictionary<int, Peer> m_Table = new Dictionary<int, Peer>();

        public Relay(string name, TcpListener listener)
        {
            m_Name = name;
            m_Listener = listener;
        }

        public int Port => Program.Port(m_Listener);

        public async Task Run()
        {
            while (true)
            {
                TcpClient client = await m_Listener.AcceptTcpClientAsync();
                client.NoDelay = true;
                _ = Task.Run(() => Serve(new Peer { Client = client }));
            }
        }

        void Serve(Peer peer)
        {
            NetworkStream stream = peer.Client.GetStream();
            var header = new byte[16];
            try
            {
                while (true)
                {
                    stream.ReadExactly(header);
                    if (Encoding.ASCII.GetString(header, 0, 4) != "SR71")
                    {
                        Print(m_Name + ": bad magic, closing connection");
                        break;
                    }
                    byte command = header[6];
                    int size = BitConverter.ToInt32(header, 8);
                    int target = BitConverter.ToInt32(header, 12);
                    var payload = new byte[size];
                    stream.ReadExactly(payload);
                    Handle(peer, command, target, payload);
                }
            }
            catch (Exception e)
            {
                if (!(e is System.IO.IOException || e is ObjectDisposedException))
                {
                    Print(m_Name + ": dropping a connection: " + e.Message);
                }
            }
            lock (m_Table)
            {
                if (peer.Identified && m_Table.TryGetValue(peer.Id, out Peer current) && current == peer)
                {
                    m_Table.Remove(peer.Id);
                }
            }
            Print(m_Name + ": " + (peer.Identified ? "player " + peer.Id : "unidentified client") + " disconnected");
            peer.Client.Dispose();
        }

        void Handle(Peer peer, byte command, int target, byte[] payload)
        {
            if (command == 16)
            {
                peer.Id = BitConverter.ToInt32(payload, 0);
                peer.Identified = true;
                lock (m_Table)
                {
                    m_Table[peer.Id] = peer;
                }
                Print(m_Name + ": player " + peer.Id + " registered");
                peer.Answer();
            }
            else if (command == 17)
            {
                peer.Answer();
            }
            else if (peer.Identified)
            {
                Peer[] destinations;
                lock (m_Table)
                {
                    destinations = target == 0 ? m_Table.Values.Where(p => p != peer).ToArray()
                        : m_Table.TryGetValue(target, out Peer p) ? new[] { p } : new Peer[0];
                }
                string type = payload.Length >= 4 ? BitConverter.ToInt32(payload, 0).ToString() : "-";
                Print(m_Name + ": " + peer.Id + " -> " + (target == 0 ? "all" : target.ToString()) + " type " + type + ", " + payload.Length + " bytes, " + destinations.Length + " delivered");
                foreach (Peer destination in destinations)
                {
                    destination.Send(command, peer.Id, payload);
                }
            }
        }
    }
}
