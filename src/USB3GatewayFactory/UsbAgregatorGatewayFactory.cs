/*
 * Joins two gateway factories behind one USB entry, preferring gateway1 and falling back to
 * gateway2. Each call asks the gateways' IsAvailable again, so the gateway chosen can change from
 * one call to the next. Cancellation is forwarded to both gateways.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace USB3GatewayFactory
{
   public class UsbAgregatorGatewayFactory : TempReport.API.GatewayFactory
   {
      private TempReport.API.GatewayFactory gateway1;
      private TempReport.API.GatewayFactory gateway2;

      public UsbAgregatorGatewayFactory(OnPromtMessageEventHandler promtHandler, TempReport.API.GatewayFactory gateway1, TempReport.API.GatewayFactory gateway2)
         : base(promtHandler)
      {
         // Both gateways must be non-null, since every method calls into them without a check.
         this.gateway1 = gateway1;
         this.gateway2 = gateway2;
      }

      public override void UsedCanceledNotification()
      {
         // The cancel goes to both gateways, because either one may be the one running a
         // SendMessage.
         gateway1.UsedCanceledNotification();
         gateway2.UsedCanceledNotification();
      }

      public override IEnumerable<TempReport.API.RegisteredGatewayInfo> GetInfo()
      {
         // Reports a single entry for the aggregator itself, with a Mac of twelve zeros; the
         // gateways' own GetInfo entries are not included.
         yield return new TempReport.API.RegisteredGatewayInfo()
         {
            Mac = "000000000000",
            Name = "USB Gateway",
            Factory = this
         };
         yield break;
      }

      public override Type GetCurrentGatewayClass(string mac)
      {
         // Returns the class of the first available gateway, or the aggregator's own type when
         // neither is available, so callers always get a type.
         if (gateway1.IsAvailable(mac))
         {
            return gateway1.GetCurrentGatewayClass(mac);
         }
         else if (gateway2.IsAvailable(mac))
         {
            return gateway2.GetCurrentGatewayClass(mac);
         }
         else
         {
            return typeof(UsbAgregatorGatewayFactory);
         }
      }

      public override bool IsAvailable(string mac)
      {
         if (gateway1.IsAvailable(mac))
         {
            return true;
         }

         if (gateway2.IsAvailable(mac))
         {
            return true;
         }
         return false;
      }

      public override System.Collections.Generic.List<byte> SendMessage(string mac, System.Collections.Generic.List<byte> decodedMessage)
      {
         // Availability is checked just before sending, and mac is passed on unchanged. When
         // neither gateway is available the result is null rather than an exception, so callers
         // must check for it.
         if (gateway1.IsAvailable(mac))
         {
            return gateway1.SendMessage(mac, decodedMessage);
         }
         else if (gateway2.IsAvailable(mac))
         {
            return gateway2.SendMessage(mac, decodedMessage);
         }
         else
         {
            return null;
         }
      }
   }
}
