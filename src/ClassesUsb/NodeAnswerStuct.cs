/*
 * An abstract base that adds an untagged public BatteryImpedance field for node answers.
 */
namespace ClassesUsb
{
   public abstract class NodeAnswerStuct : SerializedStuct
   {
      public BatteryImpedance BatteryImpedance;
   }
}
