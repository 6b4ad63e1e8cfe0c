/*
 * Holds the device type, name, serial number and firmware that ActDevice reads, and formats them
 * on one line.
 */
namespace CrossRoads40
{
   public struct DeviceData                        // for edGetActDevice..()
   {
      public string Name;                          // EduLine_Typ
      public int    Type;                          // int
      public int    SerialNr;                      // int
      public string Firmware;                      // x.xx.xx.xx

      public override string ToString ()
      {
         return string.Format ("{0} ({1}/{2}) v{3}", Name, Type, SerialNr, Firmware);
      }
   }
}
