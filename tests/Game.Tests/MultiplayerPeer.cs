using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Game.Tests
{
    // A program of this repository (its newest build under <project>/bin) run with dotnet as a child process.
    public sealed class ChildProcess : IDisposable
    {
        readonly Process m_Process;
        readonly StringBuilder m_Output = new StringBuilder();

        public ChildProcess(string project, string dll, string args)
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test output folder to the repository root, the first folder
            // holding Game.csproj.
            while (!File.Exists(Path.Combine(dir, "Game.csproj")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            // Searches every build output under bin, whatever the configuration or framework, and
            // takes the most recently written match. First throws if nothing is built.
            string path = Directory.GetFiles(Path.Combine(dir, project, "bin"), dll, SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
            m_Process = Process.Start(new ProcessStartInfo("dotnet", "\"" + path + "\" " + args) { RedirectStandardOutput = true, UseShellExecute = false });
            // Output events arrive on another thread, so writes and the Output getter share one
            // lock. The final event carries null Data, which appends an empty line.
            m_Process.OutputDataReceived += (_, e) => { lock (m_Output) { m_Output.AppendLine(e.Data); } };
            m_Process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (m_Output) { return m_Output.ToString(); } }
        }

        public bool WaitForExit(double seconds)
        {
            bool exited = m_Process.WaitForExit((int)(seconds * 1000));
            if (exited)
            {
                // Once the timed wait reports an exit, the wait without a timeout also waits until
                // the redirected output has been fully handled, so Output is complete.
                m_Process.WaitForExit();
            }
            return exited;
        }

        public void Dispose()
        {
            if (!m_Process.HasExited)
            {
                // Kill(true) also ends the child's own child processes.
                m_Process.Kill(true);
            }
            m_Process.WaitForExit();
            m_Process.Dispose();
        }
    }

    // The routing-server stand-in (stubs/RoutingServer) on 127.0.0.1 with free ports.
    public sealed class RoutingServerProcess : IDisposable
    {
        readonly ChildProcess m_Process = new ChildProcess("stubs/RoutingServer", "RoutingServer.dll", "0 0 0");

        public string ServerListUrl { get; }
        public int LobbyPort { get; }
        public int GamePort { get; }

        public RoutingServerProcess()
        {
            var clock = Stopwatch.StartNew();
            // Polls every 10 ms for up to 20 s. The URL and lobby line are parsed from the same
            // snapshot, so they must be printed before the game relay line.
            while (!Output.Contains("game relay on") && clock.Elapsed.TotalSeconds < 20)
            {
                Thread.Sleep(10);
            }
            string head = Output;
            if (!head.Contains("game relay on"))
            {
                // The constructor is failing, so no caller will get an object to dispose, and the
                // child is stopped here instead.
                Dispose();
                throw new TimeoutException("the routing-server stand-in did not start: " + head);
            }
            ServerListUrl = Regex.Match(head, @"http://\S+").Value;
            LobbyPort = int.Parse(Regex.Match(head, @"lobby relay on 127\.0\.0\.1;(\d+)").Groups[1].Value);
            GamePort = int.Parse(Regex.Match(head, @"game relay on 127\.0\.0\.1;(\d+)").Groups[1].Value);
        }

        public string Output => m_Process.Output;

        public void Dispose() => m_Process.Dispose();
    }

    // A second player on one socket, speaking the wire protocol as the other game client would: frames of
    // "SR71", command, size and target; payload = int32 message type + body. Chunked messages (25) are
    // joined, handshake requests (101 + 3k) answered with "RESPONSE", responses acknowledged with "ACK".
    public sealed class RawPeer : IDisposable
    {
        public const byte Live = 18;
        readonly TcpClient m_Client;
        readonly Thread m_Reader;
        readonly object m_Write = new object();
        /// <summary>
        /// Filled by the reader thread and emptied by Take on the test's thread, always under its
        /// own lock.
        /// </summary>
        readonly List<(int Type, int Sender, string Body)> m_Received = new List<(int, int, string)>();
        /// <summary>
        /// Touched only from Receive on the reader thread, so it takes no lock.
        /// </summary>
        readonly Dictionary<string, SortedDictionary<int, byte[]>> m_Chunks = new Dictionary<string, SortedDictionary<int, byte[]>>();

        public int Id { get; }
        public bool AutoHandshake = true;

        public RawPeer(int port, int id)
        {
            Id = id;
            m_Client = new TcpClient("127.0.0.1", port);
            // The identify frame is command 16 to target 0, with a 64-byte payload whose first
            // four bytes hold the id.
            var payload = new byte[64];
            BitConverter.TryWriteBytes(payload, id);
            SendFrame(16, 0, payload);
            var header = new byte[16];
            // The answer is read here, before the reader thread starts, so Read never sees it. It
            // must be command 17 and echo the id. Bytes 8 to 11 of the header give the payload
            // size.
            m_Client.GetStream().ReadExactly(header);
            var answer = new byte[BitConverter.ToInt32(header, 8)];
            m_Client.GetStream().ReadExactly(answer);
            if (header[6] != 17 || BitConverter.ToInt32(answer, 0) != id)
            {
                throw new InvalidDataException("no command-17 answer to the identify frame");
            }
            m_Reader = new Thread(Read) { IsBackground = true };
            m_Reader.Start();
        }

        /// <summary>
        /// Removes and returns the oldest queued message of that type whose body passes match, so
        /// each message is taken once. It returns null when none has arrived yet, leaving callers
        /// to poll.
        /// </summary>
        public (int Type, int Sender, string Body)? Take(int type, Func<string, bool> match = null)
        {
            lock (m_Received)
            {
                int i = m_Received.FindIndex(m => m.Type == type && (match == null || match(m.Body)));
                if (i < 0)
                {
                    return null;
                }
                var found = m_Received[i];
                m_Received.RemoveAt(i);
                return found;
            }
        }

        public void Send(int type, int target, string body)
        {
            // The payload is the 4-byte type followed by the ASCII body.
            SendFrame(Live, target, BitConverter.GetBytes(type).Concat(Encoding.ASCII.GetBytes(body)).ToArray());
        }

        void SendFrame(byte command, int target, byte[] payload)
        {
            // Header layout: bytes 0 to 3 hold the magic, byte 6 the command, bytes 8 to 11 the
            // payload size and bytes 12 to 15 the target. Bytes 4, 5 and 7 stay zero.
            var frame = new byte[16 + payload.Length];
            Encoding.ASCII.GetBytes("SR71").CopyTo(frame, 0);
            frame[6] = command;
            BitConverter.TryWriteBytes(frame.AsSpan(8), payload.Length);
            BitConverter.TryWriteBytes(frame.AsSpan(12), target);
            payload.CopyTo(frame, 16);
            // Both the test thread and the reader thread, through handshake replies, send frames,
            // and the lock keeps two frames from interleaving on the stream.
            lock (m_Write)
            {
                m_Client.GetStream().Write(frame);
            }
        }

        void Read()
        {
            var header = new byte[16];
            // The filter ends the loop quietly once the socket is closed, including the
            // end-of-stream IOException from ReadExactly, so the Join in Dispose returns. A wrong
            // magic throws InvalidDataException, which the filter does not catch.
            try
            {
                while (true)
                {
                    m_Client.GetStream().ReadExactly(header);
                    if (Encoding.ASCII.GetString(header, 0, 4) != "SPEK")
                    {
                        throw new InvalidDataException("bad magic from the server");
                    }
                    var payload = new byte[BitConverter.ToInt32(header, 8)];
                    m_Client.GetStream().ReadExactly(payload);
                    if (header[6] != 17)
                    {
                        // Command 17 frames are skipped. For other incoming frames, bytes 12 to 15
                        // name the sender rather than a target.
                        Receive(payload, BitConverter.ToInt32(header, 12));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        void Receive(byte[] payload, int sender)
        {
            int type = BitConverter.ToInt32(payload, 0);
            string body = Encoding.ASCII.GetString(payload, 4, payload.Length - 4);
            if (type == 25)
            {
                // A chunk's body starts with a JSON header ending at its first '}'. The body
                // starts at payload byte 4, so the data begins at byte 4 + end and is _length
                // bytes long.
                int end = body.IndexOf('}') + 1;
                Match m = Regex.Match(body.Substring(0, end), "\"_index\":(\\d+),\"_total\":(\\d+),\"_length\":(\\d+),\"_identifier\":\"([^\"]+)\"");
                if (!m_Chunks.TryGetValue(m.Groups[4].Value, out SortedDictionary<int, byte[]> parts))
                {
                    m_Chunks[m.Groups[4].Value] = parts = new SortedDictionary<int, byte[]>();
                }
                // Parts are keyed by _index in a SortedDictionary, so they are joined in index
                // order whatever order they arrive in, and a repeated index replaces its part
                // instead of counting twice. For example, with _total 3, parts 2, 0 and 1 complete
                // on the third arrival. The joined bytes are fed back in as one whole payload, and
                // the chunk itself is never queued.
                parts[int.Parse(m.Groups[1].Value)] = payload.Skip(4 + end).Take(int.Parse(m.Groups[3].Value)).ToArray();
                if (parts.Count == int.Parse(m.Groups[2].Value))
                {
                    m_Chunks.Remove(m.Groups[4].Value);
                    Receive(parts.Values.SelectMany(p => p).ToArray(), sender);
                }
                return;
            }
            // Example: 104 gives (104 - 101) % 3 = 0, so 105 "RESPONSE" is sent. 105 gives 1, so
            // 106 "ACK" is sent. 106 gives 2, so nothing is sent. These messages are queued as
            // well, and setting AutoHandshake to false lets a test answer by hand.
            if (AutoHandshake && type >= 101 && (type - 101) % 3 < 2)
            {
                Send(type + 1, sender, (type - 101) % 3 == 0 ? "RESPONSE" : "ACK");
            }
            lock (m_Received)
            {
                m_Received.Add((type, sender, body));
            }
        }

        public void Dispose()
        {
            // Closing the client breaks the reader's blocking read, which ends the thread, so Join
            // can return.
            m_Client.Dispose();
            m_Reader.Join();
        }
    }
}
