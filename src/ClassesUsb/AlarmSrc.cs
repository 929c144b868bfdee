/*
 * Four int fields, each tagged Bits2, hold sensor and preprocessor numbers for two alarms;
 * AlarmInfo and the alarm answers nest it as a Struct.
 */
namespace ClassesUsb
{
   public class AlarmSrc : SerializedStuct
   {
      [Serializer.w(Serializer.q.Bits2)]
      public int Alarm1SensorNo { get; set; }

      [Serializer.w(Serializer.q.Bits2)]
      public int Alarm1PreprocessorNo { get; set; }

      [Serializer.w(Serializer.q.Bits2)]
      public int Alarm2SensorNo { get; set; }

      [Serializer.w(Serializer.q.Bits2)]
      public int Alarm2PreprocessorNo { get; set; }
   }
}
