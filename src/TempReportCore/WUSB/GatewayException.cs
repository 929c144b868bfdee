/*
 * An Exception subclass that adds no data or behaviour beyond its base.
 */
using System;
using TempReportCore.Classes;
using TempReportCore.Serializer;

namespace TempReportCore.WUSB
{
    internal class GatewayException : Exception
    {
        public GatewayException()
            : base()
        {
        }
    };


}
