/*
 * Maintains a TCP link to a routing server. The constructor connects, starts a background receive
 * thread, sends a handshake carrying the local player ID and starts a ping coroutine on the
 * supplied manager. The receive thread reads 16-byte headers, checks the "SPEK" magic and reads
 * the payload length the header gives. It logs command 17 as a player-state notice and queues
 * every other payload with its sender for another thread to dequeue. The shared _status field
 * coordinates the threads, and KillConnection sets it to Killing to stop both loops.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Torletro.RoutingServer
{
	public class NetServerConnection
    {
        /// <summary>
        /// Moves from Established after connecting, to Connected once the receive thread handles
        /// its first message, to Killing from KillConnection; it is read by both the receive thread
        /// and the ping coroutine.
        /// </summary>
        private NetServerConnectionStatus _status;
        /// <summary>
        /// Invoked on the receive thread when the magic check fails, or when a read fails while no
        /// kill was requested.
        /// </summary>
        public Action OnConnectionFailed;

        private TcpListener _listener;

        public TcpClient _client;
        private NetworkStream _stream;
        private Thread _clientReceiveThread;
        private NetServerManager.IPPortPair _serverDetails;
        private int _localPlayerID;
        public NetServerConnectionStatus Status => _status;
        /// <summary>
        /// Lazily caches the client's stream on first access, so it needs _client to be non-null
        /// and connected.
        /// </summary>
        public NetworkStream Stream
        {
            get
            {
                if (_stream == null)
                {
                    _stream = _client.GetStream();
                }

                return _stream;
            }
        }

        public NetServerManager.IPPortPair ServerDetails => _serverDetails;

        /// <summary>
        /// A payload with its 16-byte header removed, paired with the sender ID taken from header
        /// bytes 12 to 15.
        /// </summary>
        public struct BeheadedReceivedMessage
        {
            public int sender;
            public byte[] data;
        }

        /// <summary>
        /// Filled by the receive thread; the concurrent queue lets another thread dequeue without
        /// extra locking.
        /// </summary>
        private ConcurrentQueue<BeheadedReceivedMessage> _beheadedReceivedMessages = new ConcurrentQueue<BeheadedReceivedMessage>();
        public ConcurrentQueue<BeheadedReceivedMessage> BeheadedReceivedMessages => _beheadedReceivedMessages;

        public NetServerConnection(NetServerManager netServerManager, NetServerManager.IPPortPair serverDetails, int localPlayerID)
        {
            _serverDetails = serverDetails;
            _localPlayerID = localPlayerID;

            // Parsing happens outside the try, so a malformed port or address propagates out of
            // the constructor instead of being logged.
            Int32 port = int.Parse(serverDetails._port);
            IPAddress serverIP = IPAddress.Parse(serverDetails._ipAddress);

            try
            {
                _client = new TcpClient();
                _client.Connect(serverIP, port);
                _status = NetServerConnectionStatus.Established;

                byte[] header = NetByteUtility.BuildHeader(16, 64, 0);
                // The payload is the 4-byte player ID padded with 60 zero bytes, 64 bytes in all.
                byte[] data = NetByteUtility.Concat(NetByteUtility.GetByteArrayFromInt(_localPlayerID), new byte[60]);
                byte[] message = NetByteUtility.Concat(header, data);

                // The receive thread starts before the handshake is written, so a reply arriving
                // straight away already has a reader.
                StartReceiveThread();

                _client.GetStream().Write(message, 0, message.Length);

                // The coroutine runs on the manager's MonoBehaviour, so it lives only as long as
                // that object does.
                netServerManager.StartCoroutine(PingServer());
            }
            catch (System.Exception e)
            {
                Debug.Log(e.ToString());
            }
        }

		/// <summary>
		/// Status is set first so that the receive loop and the ping loop see Killing and exit.
		/// Disposing the stream also unblocks a pending read, which then ends the receive thread.
		/// </summary>
		public void KillConnection()
        {
            _status = NetServerConnectionStatus.Killing;
            if (_client == null)
            {
                return;
            }

            if (_client.Connected && _stream != null)
            {
                _stream.Dispose();
            }
            else if (_client.Connected && _client.GetStream() != null) 
            {
                _client.GetStream().Dispose();
            }

            _client.Dispose();
            _stream = null;
            _client = null;

            _clientReceiveThread = null;
        }

        /// <summary>
        /// Writes the bytes as given, so the caller must build the header itself; it uses the
        /// cached Stream property.
        /// </summary>
        public void SendMessage(byte[] data)
        {
            Stream.Write(data, 0, data.Length);
        }

        private void StartReceiveThread()
        {
	        try
	        {
		        _clientReceiveThread = new Thread(ListenForData);
		        _clientReceiveThread.IsBackground = true;
		        _clientReceiveThread.Start();
	        }
	        catch (Exception e)
	        {
		        Debug.Log("On client connect exception " + e);
	        }
        }

        /// <summary>
        /// Pings only while status is Established. The receive thread's switch to Connected after
        /// the first handled message ends the loop, so the logged duration measures the time until
        /// that first message.
        /// </summary>
        IEnumerator PingServer()
        {
	        float timeAtStart = Time.time;

            while (_status == NetServerConnectionStatus.Established)
            {
				// Ping rate was too high when a lot of players were connected. Stops the server from crashing. 
                yield return new WaitForSeconds(0.33f); 

				try
				{
					// Command 17 with an empty payload; write failures are logged and pinging goes
					// on.
					byte[] header = NetByteUtility.BuildHeader(17, 0, Int32.MinValue);
					_client.GetStream().Write(header, 0, header.Length);
				}
				catch (System.Exception e)
				{
					Debug.Log(e.ToString());
				} 
			}
			
			float duration = Time.time - timeAtStart;
			Debug.Log("It took " + duration + " seconds to receive message from server.");
		}

        /// <summary>
        /// Header layout: bytes 0 to 3 hold the ASCII magic, byte 6 the command, bytes 8 to 11 the
        /// payload size and bytes 12 to 15 the sender. The message output is always empty here and
        /// is filled later by ReadMessage.
        /// </summary>
        void UnpackHeader(byte[] header, out bool passesMagicCheck, out int size, out int sender, out byte command, out byte[] message)
        {
	        byte[] headerByte = new byte[4];
	        headerByte[0] = header[0];
	        headerByte[1] = header[1];
	        headerByte[2] = header[2];
	        headerByte[3] = header[3];
	        
	        string headerString = Encoding.ASCII.GetString(headerByte);
	        passesMagicCheck = (headerString == "SPEK");
	        size = BitConverter.ToInt32(header, 8);
	        sender = BitConverter.ToInt32(header, 12);
	        command = header[6];
	        message = Array.Empty<byte>();
        }

        /// <summary>
        /// Reads exactly size bytes in chunks of at most 81920. For example, size 100000 reads up
        /// to 81920 bytes and then the remaining 18080. Size 0 returns an empty array.
        /// </summary>
        private static byte[] ReadMessage(NetworkStream stream, int size)
        {
            if (size < 0)
            {
                throw new InvalidDataException("Invalid message size: " + size);
            }

            byte[] chunk = new byte[Math.Min(size, 81920)];
            using (MemoryStream buffer = new MemoryStream())
            {
                int remaining = size;
                while (remaining > 0)
                {
                    int read = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    // If the stream ends early, the bytes read so far are returned, which can be
                    // fewer than size.
                    if (read <= 0)
                    {
                        break;
                    }
                    buffer.Write(chunk, 0, read);
                    remaining -= read;
                }
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Loops because a single Read may return only part of the header; end of stream throws
        /// EndOfStreamException, which the IOException handler in ListenForData catches.
        /// </summary>
        private static void ReadFully(NetworkStream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read <= 0)
                {
                    throw new EndOfStreamException("Connection closed by server.");
                }
                offset += read;
            }
        }

        /// <summary>
        /// Runs on the background thread. Each iteration reads one header and then one payload, so
        /// the stream stays aligned on message boundaries only while each payload is read in full.
        /// </summary>
        private void ListenForData()
        {
        	try
        	{
                using (NetworkStream stream = _client.GetStream())
                {
					// Halt while status is established or killing. 
					// At this point the thread state translates to "requested to abort". 
					while ((_status != NetServerConnectionStatus.Killing) && (_clientReceiveThread.ThreadState != System.Threading.ThreadState.AbortRequested))
                    {
                        try
						{
                            byte[] header = new byte[16];

                            // Rechecked just before blocking, since KillConnection may run at any
                            // moment from another thread.
                            if (_status != NetServerConnectionStatus.Killing && _clientReceiveThread.ThreadState != System.Threading.ThreadState.AbortRequested)
                            {
                                ReadFully(stream, header);
                                // A kill during the blocking read discards the header instead of
                                // processing it.
                                if (_status == NetServerConnectionStatus.Killing) break;

                                UnpackHeader(header, out bool passesMagicCheck, out int size, out int sender, out byte command, out byte[] message);

                                if (!passesMagicCheck)
                                {
                                    Debug.LogError("Failed magic check");
                                    OnConnectionFailed?.Invoke();
                                    break;
                                }

                                if (_status != NetServerConnectionStatus.Killing && _clientReceiveThread.ThreadState != System.Threading.ThreadState.AbortRequested)
                                {
                                    message = ReadMessage(stream, size);
                                    
                                    if (command == 17)
                                    {
                                        // Expects at least 8 bytes: player ID, then state, where 0
                                        // means not connected. A shorter payload throws, and the
                                        // general handler below logs it and keeps looping.
                                        int playerId = BitConverter.ToInt32(message, 0);
                                        int playerState = BitConverter.ToInt32(message, 4);
                                        
                                        string stateString = (playerState == 0 ? "not connected." : "connected.");
                                        Debug.Log("Player: " + playerId + " is " + stateString);
                                    }
                                    else
                                    {
                                        BeheadedReceivedMessage beheadedReceivedMessage = new BeheadedReceivedMessage();
                                        beheadedReceivedMessage.data = message;
                                        beheadedReceivedMessage.sender = sender;
                                        _beheadedReceivedMessages.Enqueue(beheadedReceivedMessage);
                                    }

                                    // Only the first handled message changes Established to
                                    // Connected; a Killing status is left as it is.
                                    if (_status == NetServerConnectionStatus.Established)
                                        _status = NetServerConnectionStatus.Connected;
                                }
                            }
                        }
		                catch (IOException e)
		                {
	        				// Any IO failure ends the thread; the failure callback is skipped when
	        				// the failure comes from a requested kill.
	        				Debug.LogError(e);
	        				if (_status != NetServerConnectionStatus.Killing)
	        					OnConnectionFailed?.Invoke();
	        				break;
		                }
		                catch (Exception e)
		                {
	        				// Other exceptions are logged and the loop continues with the next
	        				// header.
	        				Debug.LogError(e);
		                }
						
                    }
                }
            }
            catch (SocketException socketException)
            {
                Debug.Log("Socket exception: " + socketException);
            }
        }
    }
}
