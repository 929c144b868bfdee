/*
 * Wraps an Array-tagged list of NodeInfo entries, one per collected node.
 */
using System;

namespace ClassesUsb
{
   public class ReadCollectedAnswer : SerializedStuct
   {
      [Serializer.w(Serializer.q.Array)]
      public NodeInfo[] Nodes { get; set; }
   }
}
