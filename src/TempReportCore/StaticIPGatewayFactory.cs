/*
 * Reaches gateways configured with fixed IP addresses over TCP. The constructor starts two
 * background threads that share the gateway holder. Listener reads the gateway list from the
 * database and probes each gateway on DataPort every cycle, adding or refreshing entries in the
 * holder. ManagerWorker drops entries whose last ping is too old. SendMessage picks the freshest
 * entry for a MAC, frames the request with EncodeMessage, and reads back frames checked by
 * DecodeMessage and CRC until a reply matching the request arrives; all holder access locks on the
 * holder.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using TempReport.API;
using TempReport.API.FileType;
using System.Collections;
using USB3GatewayFactory;

namespace TempReportCore
{
	public class StaticIPGatewayFactory : GatewayFactory
	{
		public const int DataPort = 17301;
		/// <summary>
		/// Set by UsedCanceledNotification and cleared at the start of SendMessage; the receive
		/// loop checks it after each read and gives up when it is set.
		/// </summary>
		private bool isCancelRequested;

		private Thread managerThread;
		private Thread listenerThread;
		// How many gateways the listener reads; each can take one probe timeout in a cycle.
		private int probedGateways;

		public override void UsedCanceledNotification()
		{
			isCancelRequested = true;
		}

        public override System.Type GetCurrentGatewayClass(string mac)
        {
            return typeof(StaticIPGatewayFactory);
        }

        /// <summary>
        /// Shared between the listener, manager and calling threads; every access in this class
        /// locks on this object.
        /// </summary>
        private VirtualGatewayHolder gateways = new VirtualGatewayHolder();

		/// <summary>
		/// Live state of one reachable gateway; distinct from TempReport.API.GatewayInfo, the
		/// database record, which is written fully qualified here.
		/// </summary>
		public class GatewayInfo
		{
			public string MacAddress { get; set; }
			public IPAddress IPAddress { get; set; }
			public DateTime LastPing { get; set; }
		}

        /// <summary>
        /// Two maps seen as one: entries added by the listener live in gateways, and staticGateways
        /// is only read. Add and Remove touch the first map only, while lookups, Count and Values
        /// cover both.
        /// </summary>
        private class VirtualGatewayHolder
        {
            private Dictionary<string, GatewayInfo> gateways = new Dictionary<string, GatewayInfo>();
            private Dictionary<string, GatewayInfo> staticGateways = new Dictionary<string, GatewayInfo>();

            public bool ContainsKey(string key)
            {
                return (staticGateways.ContainsKey(key) | gateways.ContainsKey(key));
            }

            public int Count
            {
                get { return gateways.Count + staticGateways.Count;         }
            }

            public void Add(string key,GatewayInfo value)
            {
                gateways.Add(key, value);
            }

            public bool Remove(string key)
            {
                return gateways.Remove(key);
            }
            
            /// <summary>
            /// The dynamic map wins when a key is in both. A hit in staticGateways stamps LastPing
            /// with the current time, so such an entry always looks freshly pinged to IsAvailable.
            /// </summary>
            public bool TryGetValue(string key, out GatewayInfo value)
            {
                if (gateways.TryGetValue(key, out value))
                {
                    return true;
                }
                else if (staticGateways.TryGetValue(key, out value))
                {
                    value.LastPing = DateTime.Now;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Read-only indexer that goes through TryGetValue, so it stamps static entries the
            /// same way and throws when the key is in neither map.
            /// </summary>
            public GatewayInfo this[string key]
            {
                get
                {
                    GatewayInfo val;

                    if (TryGetValue(key, out val))
                    {
                        return val;
                    }
                    else
                    {
                        throw new Exception("Item not found");
                    }
                }
            }

            /// <summary>
            /// Yields static entries first, then dynamic ones; Remove must not be called while this
            /// is being enumerated, since that changes the dictionary being walked.
            /// </summary>
            public IEnumerable<KeyValuePair<string, GatewayInfo>> Values
            {
                get
                {
                    foreach (KeyValuePair<string,GatewayInfo> value in staticGateways)
                    {
                        yield return value;
                    }

                    foreach (KeyValuePair<string,GatewayInfo> value in gateways)
                    {
                        yield return value;
                    }
                }
            }
        }

        /// <summary>
        /// Both threads start at once and loop for the life of the process; as background threads
        /// they do not keep it alive.
        /// </summary>
        public StaticIPGatewayFactory(OnPromtMessageEventHandler promtHandler)
            : base(promtHandler)
        {
            listenerThread = new Thread(Listener);
            listenerThread.IsBackground = true;
            listenerThread.Start();

            managerThread = new Thread(ManagerWorker);
            managerThread.IsBackground = true;
            managerThread.Start();
        }

        /// <summary>
        /// Lists every database gateway that has an IP address, whether or not it currently
        /// answers; the name falls back to the MAC when empty, e.g. "(Static IP) 001A2B3C4D5E".
        /// </summary>
        public override IEnumerable<RegisteredGatewayInfo> GetInfo()
        {
            foreach (TempReport.API.GatewayInfo info in PlugIns.Database.getGateways())
            {
                if (string.IsNullOrEmpty(info.IPAddress) )
                    continue;

                RegisteredGatewayInfo info2 = new RegisteredGatewayInfo();
                info2.Mac = info.MAC;

                if (string.IsNullOrEmpty(info.Name))
                    info2.Name = "(Static IP) " + info.MAC;
                else
                    info2.Name = "(Static IP) " + info.Name;

                info2.Factory = this;
                yield return info2;
            }
        }

        /// <summary>
        /// A gateway counts as available only if its LastPing is within the last 60 seconds;
        /// unknown MACs and an empty holder give false.
        /// </summary>
        public override bool IsAvailable(string mac)
        {
            lock (gateways)
            {
                if (gateways.Count == 0)
                    return false;

                GatewayInfo value;
                if (gateways.TryGetValue(mac, out value))
                {
                    if (value.LastPing.AddSeconds(60) > DateTime.Now)
                        return true;
                }
                return false;
            }
        }

		/// <summary>
		/// Returns true only when a TCP connection to server:port completes within timeout
		/// milliseconds; any failure, such as a refused connection or an unresolvable name, yields
		/// false, and the using block closes the connection again.
		/// </summary>
		public static bool IsServerUp(string server, int port, int timeout)
		{
			try
			{
				using (TcpClient client = new TcpClient())
				{
					IAsyncResult result = client.BeginConnect(server, port, null, null);
					WaitHandle wh = result.AsyncWaitHandle;
					try
					{
						if (!wh.WaitOne(TimeSpan.FromMilliseconds(timeout), false))
						{
							// Closing first abandons the connect that has not finished, so
							// EndConnect throws at once instead of waiting for the system's
							// connect timeout. Either way, the outer catch returns false.
							client.Close();
							client.EndConnect(result);
							throw new SocketException();
						}

						client.EndConnect(result);
						return true;
					}
					finally
					{
						// Releases the wait handle whether the connect succeeded or not.
						wh.Close();
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Runs forever on its own thread. The first loop retries every 3 seconds until the
		/// database returns at least one gateway, then counts them into probedGateways; the list
		/// read there is the one probed from then on.
		/// </summary>
		private void Listener()
		{
			IEnumerable<TempReport.API.GatewayInfo> gwInfos = null;

			while (true)
			{
				try
				{
					gwInfos = PlugIns.Database.getGateways();

					if (!IsNullOrEmpty(gwInfos))
					{
						foreach (TempReport.API.GatewayInfo gwInfo in gwInfos)
							probedGateways++;
						break;
					}
				}
				catch
				{
				}
				Thread.Sleep(3000);
			}

			while (true)
			{
				try
				{
					// Each cycle probes every gateway whose IP parses, waiting up to 5 seconds for
					// each, so a cycle with 4 unreachable gateways takes about 20 seconds before
					// the 10-second sleep.
					foreach (TempReport.API.GatewayInfo gwInfo in gwInfos)
					{
						IPAddress ip;
						if (!string.IsNullOrEmpty(gwInfo.IPAddress) && IPAddress.TryParse(gwInfo.IPAddress, out ip))
						{
							// An unreachable gateway is dropped at once rather than waiting for
							// ManagerWorker to age it out.
							if (!IsServerUp(gwInfo.IPAddress, DataPort, 5000))
							{
								lock (gateways)
								{
									if (gateways.ContainsKey(gwInfo.MAC))
									{
										gateways.Remove(gwInfo.MAC);
									}
								}
								continue;
							}


							// A reachable gateway gets a fresh LastPing and its parsed IP, which
							// is what IsAvailable and SendMessage read.
							lock (gateways)
							{
								if (gateways.ContainsKey(gwInfo.MAC))
								{
									gateways[gwInfo.MAC].LastPing = DateTime.Now;
									gateways[gwInfo.MAC].IPAddress = ip;
								}
								else
								{
									var info = new GatewayInfo();
									info.MacAddress = gwInfo.MAC;
									info.LastPing = DateTime.Now;
									info.IPAddress = ip;
									gateways.Add(gwInfo.MAC, info);
								}
							}
						}
					}
				}
				catch
				{
					// After any failure in a cycle, waits 20 seconds on top of the regular 10
					// before the next cycle.
					Thread.Sleep(20000);
				}
				Thread.Sleep(10000);
			}
		}
		/// <summary>
		/// Formats six bytes starting at offset as twelve uppercase hex digits, e.g. 00 1A 2B 3C 4D
		/// 5E gives "001A2B3C4D5E"; offset + 5 must lie within data.
		/// </summary>
		private static string DecodeMac(byte[] data, int offset)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}", data[offset], data[offset + 1], data[offset + 2], data[offset + 3], data[offset + 4], data[offset + 5]);
			return sb.ToString();
		}

		/// <summary>
		/// Runs forever, sweeping the holder every 5 seconds while holding its lock.
		/// </summary>
		private void ManagerWorker()
		{
			while (true)
			{
				lock (gateways)
				{
					bool didRemove;
					// Removing from a Dictionary while a foreach walks it makes the enumerator
					// throw, so each pass removes at most one entry, breaks out and starts a new
					// pass until a pass removes nothing.
					do
					{
						didRemove = false;
						// With probedGateways at 3, an entry is removed once its LastPing is more
						// than 20000 + 3 × 5000 = 35000 ms old.
						foreach (KeyValuePair<string, GatewayInfo> item in gateways.Values)
						{
							// Entries not pinged within a whole probe cycle are removed. The probe
							// loop runs every 10 seconds plus up to 5 seconds a gateway, so the
							// limit is 20 seconds plus 5 seconds for each gateway it probes.
							if (DateTime.Now.Subtract(item.Value.LastPing).TotalMilliseconds > 20000 + 5000 * probedGateways)
							{
								didRemove = true;
								gateways.Remove(item.Key);
								break;
							}
						}
					} while (didRemove);
				}

				Thread.Sleep(5000);
			}
		}
		/// <summary>
		/// True for null or for a sequence with no items; it stops at the first item, so it never
		/// walks a whole sequence.
		/// </summary>
		public static bool IsNullOrEmpty<T>(IEnumerable<T> source)
		{
			if (source != null)
			{
				foreach (T item in source)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Undoes EncodeMessage's escaping on a frame ending in 1B 03: a 1B 02 start clears
		/// anything before it, 1B 03 adds nothing, and 1B 04, 05, 06 and 07 expand to 1B, 1B 1B, 2B
		/// and 2B 2B. Any other code after 1B makes the whole frame invalid and returns null. The
		/// CRC bytes stay in the result for the caller to check.
		/// </summary>
		private static List<byte> DecodeMessage(List<byte> currentMessage)
		{
			List<byte> buffer = new List<byte>();
			List<byte>.Enumerator enumerator = currentMessage.GetEnumerator();
			while (enumerator.MoveNext())
			{
				byte current = enumerator.Current;
				if (current == 0x1B)
				{
					enumerator.MoveNext();
					byte escapeCode = enumerator.Current;
					switch (escapeCode)
					{
						case 0x03:
							//STOP
							break;
						case 0x02:
							//START
							buffer.Clear();
							break;
						case 0x04:
							buffer.Add(0x1B);
							break;
						case 0x05:
							buffer.Add(0x1B);
							buffer.Add(0x1B);
							break;
						case 0x06:
							buffer.Add(0x2B);
							break;
						case 0x07:
							buffer.Add(0x2B);
							buffer.Add(0x2B);
							break;
						default:
							return null;
					}
				}
				else
				{
					buffer.Add(current);
				}
			}

			return buffer;
		}
		/// <summary>
		/// Builds a frame of 1B 02, then the data followed by its CRC-16 (polynomial 0x1021, start
		/// 0xFFFF, high bit first, stored high byte first) with 1B and 2B escaped, then 1B 03. The
		/// two CRC bytes are appended to the caller's list itself.
		/// </summary>
		public static List<byte> EncodeMessage(List<byte> data)
		{
			List<byte> returnMessage = new List<byte>();
			returnMessage.Add(0x1B);
			returnMessage.Add(0x02);

			ushort calculatedCRC = 0xFFFF;
			for (int j = 0; j < data.Count; j++)
			{
				calculatedCRC ^= (ushort)(data[j] << 8);
				for (int i = 0; i < 8; i++)
				{
					if ((calculatedCRC & 0x8000) == 0x8000)
						calculatedCRC = (ushort)((calculatedCRC << 1) ^ 0x1021);
					else
						calculatedCRC = (ushort)(calculatedCRC << 1);
				}
			}

			data.Add((byte)((calculatedCRC & 0xFF00) >> 8));
			data.Add((byte)(calculatedCRC & 0xFF));

			// A lone 1B becomes 1B 04 and a pair 1B 05, a lone 2B becomes 1B 06 and a pair 1B 07;
			// data 1B 1B 41 becomes 1B 05 41. When a lone 1B or 2B is followed by another byte,
			// readNext stays false so that byte is handled on the next pass instead of being
			// skipped.
			List<byte>.Enumerator enumerator = data.GetEnumerator();
			bool hasMore = enumerator.MoveNext();
			while (hasMore)
			{
				bool readNext = true;
				switch (enumerator.Current)
				{
					case 0x1B:
						hasMore = enumerator.MoveNext();
						if (hasMore && enumerator.Current == 0x1B)
						{
							returnMessage.Add(0x1B);
							returnMessage.Add(0x05);
						}
						else
						{
							returnMessage.Add(0x1B);
							returnMessage.Add(0x04);
							readNext = false;
						}
						break;
					case 0x2B:
						hasMore = enumerator.MoveNext();
						if (hasMore && enumerator.Current == 0x2B)
						{
							returnMessage.Add(0x1B);
							returnMessage.Add(0x07);
						}
						else
						{
							returnMessage.Add(0x1B);
							returnMessage.Add(0x06);
							readNext = false;
						}
						break;
					default:
						returnMessage.Add(enumerator.Current);
						break;
				}
				if (readNext)
					hasMore = enumerator.MoveNext();
			}

			returnMessage.Add(0x1b);
			returnMessage.Add(0x03);
			return returnMessage;
		}
		/// <summary>
		/// Sends one request to the gateway with this MAC and waits for its reply. Returns the
		/// reply minus its first byte, or null after 10 seconds without data, a cancel or a receive
		/// error; throws TimeoutException when no entry exists or the connect or send fails.
		/// </summary>
		public override List<byte> SendMessage(string mac, List<byte> dataToSend)
		{
			isCancelRequested = false;
			GatewayInfo gwInfo = null;
			lock (gateways)
			{
				// When more than one entry carries this MAC, the one pinged most recently wins.
				foreach (KeyValuePair<string, GatewayInfo> gateway in gateways.Values)
				{
					if (gateway.Value.MacAddress.Equals(mac))
					{
						if (gwInfo == null)
						{
							gwInfo = gateway.Value;
						}
						else
						{
							if (gateway.Value.LastPing > gwInfo.LastPing)
							{
								gwInfo = gateway.Value;
							}
						}
					}
				}
			}

			if (gwInfo == null)
			{
				throw new TimeoutException("Static IP gateway not found.");
			}

			Socket socket = new Socket(gwInfo.IPAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			
			// The first two request bytes are kept before encoding so the matching reply can be
			// told apart from other frames; dataToSend needs at least two bytes.
			byte first = dataToSend[0];
			byte second = dataToSend[1];
			try
			{
				// Waits up to 4 seconds for the TCP connect; the catch below turns this and any
				// other connect error into the same TimeoutException.
				if (!socket.BeginConnect(gwInfo.IPAddress, DataPort, null, null).AsyncWaitHandle.WaitOne(4000, true))
				{
					try
					{
						socket.Close();
					}
					catch
					{
					}
					throw new TimeoutException("Unable to contact the gateway. (TCP connection failed)");
				}
			}
			catch
			{
				throw new TimeoutException("Unable to contact the gateway. (TCP connection failed)");
			}


			try
			{
				// A Receive that gets no data for 10 seconds throws, which ends the loop below
				// through its catch.
				socket.ReceiveTimeout = (10 * 1000); //10 seconds
				socket.SendTimeout = (6 * 1000); //6 seconds
				dataToSend = EncodeMessage(dataToSend);
				socket.Send(dataToSend.ToArray());
			}
			catch (Exception)
			{
				try
				{
					socket.Close();
				}
				catch
				{
				}
				throw new TimeoutException("Unable to send message to the gateway.");
			}


			// lastTwoBytes holds the last two received bytes as one 16-bit value, so after 1B then
			// 03 it equals 0x1B03, the end of a frame; idleTimer counts time since the last data
			// or prompt.
			byte[] received = new byte[1024];
			List<byte> temporaryMessage = new List<byte>();
			int lastTwoBytes = 0;
			Stopwatch idleTimer = new Stopwatch();
			idleTimer.Start();
			while (true)
			{
				try
				{
					if (socket.Connected)
					{
						int bytesReceived = socket.Receive(received);
						if (bytesReceived > 0)
						{
							idleTimer.Reset();
							idleTimer.Start();
						}
						else
						{
							// Receive returning 0 means the peer closed its side; this waits
							// briefly instead of spinning until the idle limit.
							Thread.Sleep(100);
						}

						for (int i = 0; i < bytesReceived; i++)
						{
							lastTwoBytes <<= 8;
							lastTwoBytes |= received[i];
							lastTwoBytes &= 0xFFFF;
							temporaryMessage.Add(received[i]);

                            if (lastTwoBytes == 0x1b03) //Reached end
                            {
                                // A frame that fails to decode, is shorter than two bytes or has a
                                // wrong CRC is discarded, and reading goes on with the next byte.
                                List<byte> decodedMessage = DecodeMessage(temporaryMessage);
                                if (decodedMessage == null)
                                {
                                    temporaryMessage.Clear();
                                    continue;
                                }
                                else
                                {
                                    if (decodedMessage.Count < 2)
                                    {
                                        temporaryMessage.Clear();
                                        continue;
                                    }

                                    int totalbytes = decodedMessage.Count;
                                    UInt16 CalculatedCRC = Usb3GatewayFactory.CalculateCRC(decodedMessage, totalbytes - 2);
                                    // The last two decoded bytes are the CRC, high byte first, as
                                    // EncodeMessage appends it.
                                    UInt16 RCVDCRC = (UInt16)(0 + (ushort)(decodedMessage[totalbytes - 2] << 8) + (ushort)(decodedMessage[totalbytes - 1]));

                                    if (RCVDCRC != CalculatedCRC)
                                    {
                                        temporaryMessage.Clear();
                                        continue;
                                    }
                                    else
                                    {
                                        decodedMessage.RemoveAt(decodedMessage.Count - 1);
                                        decodedMessage.RemoveAt(decodedMessage.Count - 1);

                                        // A reply echoing the request's first two bytes ends the
                                        // exchange; only its first byte is stripped, so the second
                                        // ends up at index 0 of the result.
                                        if (decodedMessage[0] == first && decodedMessage[1] == second)
                                        {
                                            try
                                            {
                                                socket.Close();
                                            }
                                            catch
                                            {
                                            }
                                            decodedMessage.RemoveAt(0);
                                            return decodedMessage;
                                        }
                                        else if (decodedMessage[1] == 0x4b) //Message to accept log
                                        {
                                            if (promtHandler != null)
                                            {
                                                decodedMessage.RemoveAt(0);
                                                decodedMessage.RemoveAt(0);
                                                promtHandler(decodedMessage);
                                            }
                                            idleTimer.Reset();
                                            idleTimer.Start();
                                        }
                                    }
                                }
                            }
							else if (lastTwoBytes == 0x1b02) //Reached Start
							{
								// A start marker drops anything gathered before it and begins the
								// new frame with 1B 02.
								temporaryMessage.Clear();
                                temporaryMessage.Add(0x1B);
                                temporaryMessage.Add(0x02);
                            }
							// Caps the buffer: more than 2048 bytes without an end marker are
							// thrown away.
							if (temporaryMessage.Count > 2048)
							{
								temporaryMessage.Clear();
							}
						}
						// Ten seconds since the last data or prompt ends the wait, and the method
						// returns null.
						if (idleTimer.ElapsedMilliseconds > 10000)
						{
							break;
						}
						if (isCancelRequested)
						{
							break;
						}
					}
					else
					{
						continue;
					}
				}
				catch
				{
					break;
				}
			}
			try
			{
				socket.Close();
			}
			catch
			{
			}
			return null;
		}
		/// <summary>
		/// Uppercase hex of the first length bytes, two digits each; length must not exceed
		/// array.Length.
		/// </summary>
		public static string ToHexString(byte[] array, int length)
		{
			StringBuilder hex = new StringBuilder(length * 2);
			for (int k = 0; k < length; k++)
				hex.AppendFormat("{0:X2}", array[k]);
			return hex.ToString();
		}
	}
}
