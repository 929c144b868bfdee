/*
 * Links the application to a USB gateway through a ZENLAVO_COM_WF.WinUSBDevice3 opened with a
 * fixed GUID string. SendMessage passes a message to the device and returns its reply. Data the
 * device hands to its callback goes through HandlerWrapper to the base class's promtHandler. A
 * background thread started in the constructor drains promtBuffer to that same handler, and
 * SendMessage waits on that buffer before it returns. Cancellation is a shared flag:
 * UsedCanceledNotification sets it, and SendMessage reads it and passes it by reference into the
 * device call. The class also holds the frame helpers CalculateCRC and EncodeMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

namespace USB3GatewayFactory
{
   public class Usb3GatewayFactory : TempReport.API.GatewayFactory
   {
      /// <summary>
      /// Has no message or data of its own; only its type tells a catcher what happened.
      /// </summary>
      public class LowBatteryException : Exception
      {
         public LowBatteryException()
         { 
         }
      }

      private ZENLAVO_COM_WF.WinUSBDevice3 device;

      public Usb3GatewayFactory(OnPromtMessageEventHandler promtHandler)
         : base(promtHandler)
      {
         // The GUID string is passed to the device unchanged, and HandlerWrapper is the device's
         // callback for incoming data.
         device = new ZENLAVO_COM_WF.WinUSBDevice3(HandlerWrapper, "{BA5AD543-26DE-42EE-95F4-386440FB8812}");

         // sendPromtThread is an instance field, so it is null here and each new factory starts
         // its own worker. IsBackground lets the process exit while this endless loop is still
         // running.
         if (sendPromtThread == null)
         {
            sendPromtThread = new Thread(SendPromtWorker);
            sendPromtThread.IsBackground = true;
            sendPromtThread.Start();
         }
      }

      public override Type GetCurrentGatewayClass(string mac)
      {
         return typeof(Usb3GatewayFactory);
      }

      /// <summary>
      /// Forwards each block the device passes in to promtHandler when one is set. Any exception
      /// the handler throws is swallowed, so it never reaches the device code that made the call.
      /// </summary>
      private void HandlerWrapper(List<byte> data)
      {
         if (this.promtHandler != null)
         {
            try
            {
               this.promtHandler(data);
            }
            catch { }
         }
      }

      public override void UsedCanceledNotification()
      {
         // This only sets the flag. SendMessage clears the flag when it starts, so a cancel sent
         // before a call begins has no effect on that call.
         UserCanceledFlag = true;
      }

      bool UserCanceledFlag;

      /// <summary>
      /// Static, so every factory instance and every thread shares these dictionaries.
      /// </summary>
      public static Dictionary<int, DateTime> nodesLastAnswers = new Dictionary<int, DateTime>();
      public static Dictionary<int, DateTime> nodesSecurityTimestamps = new Dictionary<int, DateTime>();

      public override IEnumerable<TempReport.API.RegisteredGatewayInfo> GetInfo()
      {
         // Reports exactly one entry, with a Mac of twelve zeros, whether or not the device is
         // present.
         yield return new TempReport.API.RegisteredGatewayInfo()
            {
               Mac = "000000000000",
               Name = "USB Gateway v3.0",
               Factory = this
            };
         yield break;
      }

      #region checksum calculate

      public static ushort CalculateCRC(IList<byte> data)
      {
         // A null list gives 0, which is also a possible CRC value, so the result alone can't tell
         // the two cases apart.
         if (data == null)
            return 0;
         return CalculateCRC(data, data.Count);
      }

      public static ushort CalculateCRC(IList<byte> data, int length)
      {
         if (data == null)
         {
            return 0;
         }

         // Bitwise CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant bit first
         // and no final XOR. With length 0 the result is 0xFFFF, and length must not exceed
         // data.Count or the indexer throws.
         ushort crc = 0xffff;

         for (int i = 0; i < length; i++)
         {
            byte j = data[i];

            // Each byte is XORed into the high half; the eight shifts then apply the polynomial
            // whenever the top bit was set.
            crc ^= (ushort)(j << 8);
            for (byte k = 0; k < 8; k++)
            {
               crc = ((crc & 0x8000) == 0x8000) ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
         }

         return crc;
      }

      public static List<byte> EncodeMessage(IList<byte> data)
      {
         // A frame is 27 2, then the escaped body with its CRC, then 27 3.
         List<byte> encoded = new List<byte>();
         encoded.Add(27);
         encoded.Add(2);

         // The CRC covers only the unescaped payload and is appended to the caller's own list,
         // high byte first. So data is changed and must accept Add: for a CRC of 0x1234, the list
         // gains 0x12 and then 0x34.
         ushort crc = CalculateCRC(data);
         data.Add((byte)((crc & 0xff00) >> 8));
         data.Add((byte)((crc & 0x00ff) >> 0));

         // The two CRC bytes ensure at least two items, so the first MoveNext always finds one;
         // the CRC bytes are escaped in the same way as the payload.
         var en = data.GetEnumerator();
         en.MoveNext();
         bool needsNext;
         do
         {
            needsNext = true;

            switch (en.Current)
            {
               // Byte 27 looks ahead one byte: a pair 27 27 becomes 27 5, and a single 27 becomes
               // 27 4. The byte read ahead is then handled without advancing again; a last 27 has
               // none to read.
               case 27:
                  if (!en.MoveNext())
                  {
                     encoded.Add(27); encoded.Add(4);
                  }
                  else if (en.Current == 27)
                  {
                     encoded.Add(27); encoded.Add(5);
                  }
                  else
                  {
                     encoded.Add(27); encoded.Add(4);
                     needsNext = false;
                  }
                  break;
               // Byte 43 uses the same look-ahead as 27: a single 43 becomes 27 6 and a pair
               // becomes 27 7, so 43 43 43 10 becomes 27 7, 27 6, 10.
               case 43:
                  if (!en.MoveNext())
                  {
                     encoded.Add(27); encoded.Add(6);
                  }
                  else if (en.Current == 43)
                  {
                     encoded.Add(27); encoded.Add(7);
                  }
                  else
                  {
                     encoded.Add(27); encoded.Add(6);
                     needsNext = false;
                  }
                  break;
               default:
                  encoded.Add(en.Current);
                  break;
            }
         } while (!needsNext || en.MoveNext());
         // Every 27 and 43 in the body is escaped, so 27 followed by 2 or 3 can appear only at the
         // frame edges.
         encoded.Add(27);
         encoded.Add(3);

         return encoded;
      }

      #endregion

      public override bool IsAvailable(string mac)
      {
         return device.IsAvailable();
      }

      private System.Threading.Thread sendPromtThread;

      List<byte[]> promtBuffer = new List<byte[]>();

      public override List<byte> SendMessage(string mac, List<byte> decodedMessage)
      {
         // Clearing the flag makes each call start uncanceled. The flag is passed by reference, so
         // the device call works on this field and not on a copy. mac is ignored, and
         // decodedMessage must hold at least two bytes.
         UserCanceledFlag = false;

         List<byte> result = device.SendMessage(decodedMessage[0], decodedMessage[1], decodedMessage, ref UserCanceledFlag);

         // After the reply arrives, waits in 20 ms steps until promtBuffer is empty or about 5
         // seconds have passed, throwing if the user cancels meanwhile. The result is returned
         // even when the wait times out.
         var checkStopwatch = Stopwatch.StartNew();
         do
         {
            if (UserCanceledFlag)
            {
               throw new Exception("User canceled");
            }

            lock (promtBuffer)
            {
               if (promtBuffer.Count == 0)
               {
                  break;
               }
            }

            Thread.Sleep(20);
         } while (checkStopwatch.ElapsedMilliseconds <= 5000);

         return result;
      }

      bool _IsAvailable;

      private void SendPromtWorker()
      {
         while (true)
         {
            try
            {
               Thread.Sleep(100);

               // Every 100 ms, hands each buffered packet to promtHandler as a new List copy and
               // empties the buffer. All of this runs under the promtBuffer lock that SendMessage
               // also takes.
               lock (promtBuffer)
               {
                  foreach (var packet in promtBuffer)
                  {
                     if (this.promtHandler != null)
                     {
                        this.promtHandler(new List<byte>(packet));
                     }
                  }
                  promtBuffer.Clear();
               }
            }
            catch
            {
               // If the handler throws, the Clear is skipped, so the same packets are offered
               // again after a one-second pause.
               Thread.Sleep(1000);
            }
         }
      }

      static readonly object Locker = new object();
   }
}
