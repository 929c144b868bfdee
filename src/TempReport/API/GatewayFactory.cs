/*
 * Abstract base for gateways addressed by a mac string: subclasses check availability, exchange
 * byte lists and list registered gateways, while the constructor stores promtHandler.
 */
using System;
using System.Collections.Generic;

namespace TempReport.API
{
    public abstract class GatewayFactory
    {
        public delegate void OnPromtMessageEventHandler(List<byte> message);
        /// <summary>
        /// Public field, so it can be replaced after construction.
        /// </summary>
        public OnPromtMessageEventHandler promtHandler;

        public abstract Type GetCurrentGatewayClass(string mac);
        public abstract bool IsAvailable(string mac);
        public abstract List<byte> SendMessage(string mac, List<byte> dataToSend);
        public abstract IEnumerable<RegisteredGatewayInfo> GetInfo();
        public abstract void UsedCanceledNotification();
        public GatewayFactory(OnPromtMessageEventHandler promtHandler)
        {
            this.promtHandler = promtHandler;
        }
    }
}
