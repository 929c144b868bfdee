using System;

namespace ClassesUsb
{
   /// <summary>
   /// answer for wake up node
   /// </summary>
   public class WakeUpNodeAnswer : SerializedStuct
   {
      [Serializer.w(Serializer.q.DateTime01012001)]
      public DateTime AlarmTimeStamp { get; set; }
   }
}
