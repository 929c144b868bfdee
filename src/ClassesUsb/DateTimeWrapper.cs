/*
 * Wraps a lone DateTime tagged DateTime01012001 as its own struct.
 */
using System;

namespace ClassesUsb
{
   public class DateTimeWrapper : SerializedStuct
   {
      [Serializer.w(Serializer.q.DateTime01012001)]
      public DateTime Value { get; set; }
   }
}
