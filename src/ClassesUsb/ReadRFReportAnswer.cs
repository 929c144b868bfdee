using System;
using System.Linq;

namespace ClassesUsb
{
   /// <summary>
   /// Answer from Read RF Report command
   /// </summary>
   public class ReadRFReportAnswer : SerializedStuct
   {
      /// <summary>
      /// Layout: reserved byte, report time, 3-byte node serial, alarm source and flags, then three
      /// sensor blocks of type, format and value.
      /// </summary>
      [Serializer.w(Serializer.q.Byte)]
      public byte Reserved { get; set; }

      [Serializer.w(Serializer.q.DateTime01012001)]
      public DateTime ReportTime { get; set; }
      
      [Serializer.w(Serializer.q.Integer3)]
      public uint NodeSerialID { get; set; }
      
      [Serializer.w(Serializer.q.Struct)]
      public AlarmSrc AlarmSrc { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public AlarmFlags AlarmFlags { get; set; }

      /// <summary>
      /// data was encoded in sensor format
      /// </summary>
      [Serializer.w(Serializer.q.Byte)]
      public SensorType Sensor1Type { get; set; }

      /// <summary>
      /// Data word was encoded in the sensor format, which indicated by Sensor Type field
      /// </summary>
      [Serializer.w(Serializer.q.Byte)]
      public DataFormat Sensor1Format { get; set; }

      /// <summary>
      /// Depending on Sensor1Type this data can be one of three types:
      /// Temperature, Pressure or Difference Pressure
      /// </summary>
      [Serializer.w(Serializer.q.Integer2)]
      public uint Sensor1Value { get; set; }

      /// <summary>
      /// data was encoded in sensor format
      /// </summary>
      [Serializer.w(Serializer.q.Byte)]
      public SensorType Sensor2Type { get; set; }

      /// <summary>
      /// Data word was encoded in the sensor format, which indicated by Sensor Type field
      /// </summary>
      [Serializer.w(Serializer.q.Byte)]
      public DataFormat Sensor2Format { get; set; }

      /// <summary>
      /// Depending on Sensor2Type this data can be one of three types:
      /// Temperature, Pressure or Difference Pressure
      /// </summary>
      [Serializer.w(Serializer.q.Integer2)]
      public uint Sensor2Value { get; set; }
      
      /// <summary>
      /// data was encoded in sensor format
      /// </summary>
      [Serializer.w(Serializer.q.Byte)]
      public SensorType Sensor3Type { get; set; }

      /// <summary>
      /// Data word was encoded in the sensor format, which indicated by Sensor Type field
      /// </summary>
      [Serializer.w(Serializer.q.Byte)]
      public DataFormat Sensor3Format { get; set; }

      /// <summary>
      /// Depending on Sensor3Type this data can be one of three types:
      /// Temperature, Pressure or Difference Pressure
      /// </summary>
      [Serializer.w(Serializer.q.Integer2)]
      public uint Sensor3Value { get; set; }
   }
}
