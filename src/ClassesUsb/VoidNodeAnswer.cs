/*
 * A NodeAnswerStuct that adds nothing, leaving only the inherited BatteryImpedance field.
 */
namespace ClassesUsb
{
   public class VoidNodeAnswer : NodeAnswerStuct
   {
   }
}
