/*
 * A request with the fixed Command 86, then Group, an Integer3 NodeSerialID, a PrescriptCommand
 * tagged Byte and two parameter bytes; WakeUpNodeRequest begins with the same Group and
 * NodeSerialID pair.
 */
using System;

namespace ClassesUsb
{
   public class RunPrescriptRequest : SerializedStuct
   {
      [Serializer.w(Serializer.q.Byte)]
      public byte Command
      {
         get
         {
            return 86;
         }
      }

      [Serializer.w(Serializer.q.Byte)]
      public byte Group { get; set; }

      [Serializer.w(Serializer.q.Integer3)]
      public uint NodeSerialID { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public PrescriptCommand PrescriptCommand { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte PrescriptParam { get; set; }

      [Serializer.w(Serializer.q.Byte)]
      public byte PrescriptParam2 { get; set; }
   }
}
