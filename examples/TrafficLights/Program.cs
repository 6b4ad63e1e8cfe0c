using System;

namespace CrossRoads40
{
   /// <summary>
   /// Traffic light with a pedestrian button: ends when ESC is held
   /// </summary>
   public class Program
   {
      private static CrossRoads cr = new CrossRoads ();

      /// <summary>
      /// Show(0) prints the lamps without waiting.
      /// </summary>
      private static void Show (int mSek)        // prints the lamps, then waits
      {
         Console.WriteLine ("Outputs {0:X8}", cr.Outputs);
         cr.Pause (mSek);
      }

      public static void Main ()
      {
         cr.OpenUSB ();
         Console.WriteLine (cr.ActDevice);

         // Finish is checked once per cycle, so a full red-to-yellow cycle always completes before
         // the loop ends.
         while (!cr.Finish ()) {
            cr.SetOutput (Out.IF1O1, Dir.On);     // red
            Show (0);
            cr.WaitForInput (Inp.IF1I1);          // pedestrian button
            Console.WriteLine ("A1 {0}", cr.GetVoltage (Inp.A1));
            cr.SetOutput (Out.IF1O2, Dir.On);     // red and yellow
            Show (1000);
            // Red and yellow both go off before green, so green is lit alone.
            cr.SetOutput (Out.IF1O1, Dir.Off);
            cr.SetOutput (Out.IF1O2, Dir.Off);
            cr.SetOutput (Out.IF1O3, Dir.On);     // green
            Show (3000);
            cr.SetOutput (Out.IF1O3, Dir.Off);
            cr.SetOutput (Out.IF1O2, Dir.On);     // yellow
            Show (1000);
            // Yellow is cleared so the next cycle starts with red only.
            cr.SetOutput (Out.IF1O2, Dir.Off);
         }

         // Lamps are switched off before the interface is closed.
         cr.ClearOutputs ();
         cr.CloseUSB ();
      }
   }
}
