/*
 * Tests drive CrossRoads against a panel file instead of real hardware: each test gets its own
 * temporary file, writes an input mask and optional analog values into it, then opens the device.
 * Dispose closes the device and deletes the file. Failures are checked by the exception message,
 * which has the form "Kind.Method".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace CrossRoads40
{
   public class CrossRoadsTests : IDisposable
   {
      private readonly string panel = Path.GetTempFileName ();
      private readonly CrossRoads cr = new CrossRoads ();

      public CrossRoadsTests ()
      {
         // The variable is set in the constructor so it points at this test's file before any test
         // calls Open.
         Environment.SetEnvironmentVariable ("EDULINE_PANEL", panel);
      }

      public void Dispose ()
      {
         // CloseUSB runs here even for tests that never opened the device, and it runs before the
         // file is deleted.
         cr.CloseUSB ();
         File.Delete (panel);
      }

      private void Open (string text)       // panel file: input mask, then analog values
      {
         File.WriteAllText (panel, text);
         cr.OpenUSB ();
      }

      private static string Message (Action call)
      {
         // Assert.Throws fails on any other exception type or on no exception; only the message
         // text is returned for comparison.
         return Assert.Throws<CrossRoadsException> (call).Message;
      }

      [Fact]
      public void CallsBeforeOpenThrowKeinOpen ()
      {
         Assert.Equal ("KeinOpen.GetInputs", Message (() => cr.GetInputs ()));
         Assert.Equal ("KeinOpen.SetLamp", Message (() => cr.SetOutput (Out.IF1O1, Dir.On)));
         Assert.Equal ("KeinOpen.Pause", Message (() => cr.Pause (10)));
      }

      [Fact]
      public void OpenClearsOutputsAndCloseEnds ()
      {
         Open ("");
         Assert.True (cr.OpenStatus);
         cr.SetOutputs (5);
         // A second OpenUSB on an already open instance is expected to reset Outputs from 5 back
         // to 0.
         cr.OpenUSB ();
         Assert.Equal (0u, cr.Outputs);
         cr.CloseUSB ();
         Assert.False (cr.OpenStatus);
         // After closing, opening with this interface type and 0 is expected to fail as
         // DeviceProblem.Open.
         Assert.Equal ("DeviceProblem.Open", Message (() => cr.OpenUSB (IFTypen.EDU_LINE_TrafficLights, 0)));
      }

      [Fact]
      public void ActDeviceNamesTheInterface ()
      {
         Open ("");
         Assert.Equal ("EDU_LINE_CrossRoads (301/1) v1.02.03.04", cr.ActDevice.ToString ());
      }

      [Fact]
      public void InputsComeFromThePanel ()
      {
         // 0x5 is binary 101, so the third input reads set while input 2, bit value 2, reads
         // clear.
         Open ("0x5");
         Assert.Equal (5, cr.GetInputs ());
         Assert.True (cr.GetInput (Inp.IF1I3));
         Assert.False (cr.GetInput (2));
      }

      [Fact]
      public void VoltagesComeFromThePanel ()
      {
         // The first number is the input mask 0; A1 then reads 120 and channel 2 reads 340.
         Open ("0 120 340");
         Assert.Equal (120, cr.GetVoltage (Inp.A1));
         Assert.Equal (340, cr.GetVoltage (2));
      }

      [Fact]
      public void OutputsReadBack ()
      {
         Open ("");
         cr.SetOutput (Out.IF1O3, Dir.On);
         Assert.Equal ((uint)OutM.IF1O3, cr.Outputs);
         cr.SetOutputs ((uint)(OutM.IF1O1 | OutM.EM3O8));
         // Output 1 is switched off by number, so only EM3O8 is left in the read-back mask.
         cr.SetOutput (1, 0);
         Assert.Equal ((uint)OutM.EM3O8, cr.Outputs);
         cr.ClearOutputs ();
         Assert.Equal (0u, cr.Outputs);
      }

      [Fact]
      public void DriverErrorsThrow ()
      {
         Open ("");
         // Channel numbers 33, 0 and 17 are expected to be rejected, with the calling method named
         // in the message.
         Assert.Equal ("DeviceProblem.SetLamp", Message (() => cr.SetOutput (33, 1)));
         Assert.Equal ("InterfaceProblem.GetInput", Message (() => cr.GetInput (0)));
         Assert.Equal ("InterfaceProblem.GetVoltage", Message (() => cr.GetVoltage (17)));
      }

      [Fact]
      public void PauseLastsItsTime ()
      {
         Open ("");
         Stopwatch watch = Stopwatch.StartNew ();
         cr.Pause (200);
         Assert.True (watch.ElapsedMilliseconds >= 199);      // tick counts are whole mSek
      }

      [Fact]
      public void WaitForInputReturnsOncePressed ()
      {
         Open ("0");
         // The other thread writes mask 2 after 200 ms, pressing input 2 while WaitForInput blocks
         // this thread.
         Thread press = new Thread (() => { Thread.Sleep (200); File.WriteAllText (panel, "2"); });
         press.Start ();
         cr.WaitForInput (Inp.IF1I2);
         Assert.True (cr.GetInput (2));
         press.Join ();
      }

      [Fact]
      public void NotHaltStopsTheLoops ()
      {
         Open ("0");
         Assert.False (cr.Finish ());
         // Once NotHalt is set, Finish turns true; both joins finishing within 1000 ms show that
         // the 5000 ms pause and the wait both ended early.
         cr.NotHalt = true;
         Assert.True (cr.Finish ());
         Stopwatch watch = Stopwatch.StartNew ();
         cr.Pause (5000);
         Thread wait = new Thread (() => cr.WaitForInput (1));
         wait.Start ();
         Assert.True (wait.Join (1000));
         Assert.True (watch.ElapsedMilliseconds < 1000);
      }
   }
}
