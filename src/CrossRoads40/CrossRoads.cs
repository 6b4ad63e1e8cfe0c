/*
 * Wraps native USB functions that switch a device's outputs and read its inputs and voltages, plus
 * Windows calls for sleeping, tick counts and key state. OpenUSB stores the handle that later
 * calls pass on and sets the open flag that guards them; a closed object or a native error result
 * raises CrossRoadsException. When enabled at open, Application.DoEvents runs before device calls
 * so a form stays responsive. Pause and WaitForInput poll the device every rbPollInterval
 * milliseconds and return early once NotHalt is set or Escape is pressed. The enums number outputs
 * and inputs either as bitmasks for SetOutputs or as 1-based numbers for single-pin calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CrossRoads40
{
   /// <summary>
   /// Passed as int to edOpenUSB to choose the device type; ActDevice turns the reported type back
   /// into one of these names, and a type not listed comes out as its digits.
   /// </summary>
   public enum IFTypen
   {
      first_USB = 0,

      ROBO_Interface_USB = 60,

      EDU_LINE_Module = 300,
      EDU_LINE_CrossRoads = 301,
      EDU_LINE_TrafficLights = 302,

      EDU_LINE_Signal = 303
   }

   /// <summary>
   /// One bit per output, eight per module: bits 0-7 belong to the interface, 8-15 to the first
   /// extension and so on, so IF1O2 | EM1O1 gives 0x0102 for SetOutputs.
   /// </summary>
   public enum OutM : uint      // Motor
   {
      IF1O1 = 0x0001, IF1O2 = 0x0002, IF1O3 = 0x0004, IF1O4 = 0x0008,
      IF1O5 = 0x0010, IF1O6 = 0x0020, IF1O7 = 0x0040, IF1O8 = 0x0080,

      EM1O1 = 0x0100, EM1O2 = 0x0200, EM1O3 = 0x0400, EM1O4 = 0x0800,
      EM1O5 = 0x1000, EM1O6 = 0x2000, EM1O7 = 0x4000, EM1O8 = 0x8000,

      EM2O1 = 0x00010000, EM2O2 = 0x00020000, EM2O3 = 0x00040000, EM2O4 = 0x00080000,
      EM2O5 = 0x00100000, EM2O6 = 0x00200000, EM2O7 = 0x00400000, EM2O8 = 0x00800000,

      EM3O1 = 0x01000000, EM3O2 = 0x02000000, EM3O3 = 0x04000000, EM3O4 = 0x08000000,
      EM3O5 = 0x10000000, EM3O6 = 0x20000000, EM3O7 = 0x40000000, EM3O8 = 0x80000000
   }

   /// <summary>
   /// Numbers run on across modules from 1, so EM1O1 = 9, EM2O1 = 17 and EM3O1 = 25.
   /// </summary>
   public enum Out : int
   {
      IF1O1 = 1, IF1O2 = 2, IF1O3 = 3, IF1O4 = 4, IF1O5 = 5, IF1O6 = 6, IF1O7 = 7, IF1O8 = 8,
      EM1O1, EM1O2, EM1O3, EM1O4, EM1O5, EM1O6, EM1O7, EM1O8,
      EM2O1, EM2O2, EM2O3, EM2O4, EM2O5, EM2O6, EM2O7, EM2O8,
      EM3O1, EM3O2, EM3O3, EM3O4, EM3O5, EM3O6, EM3O7, EM3O8
   }

   public enum Inp : int
   {
      /// <summary>
      /// A1 and IF1I1 share the value 1; EM1I1 follows at 9.
      /// </summary>
      A1 = 1, IF1I1 = 1, IF1I2, IF1I3, IF1I4, IF1I5, IF1I6, IF1I7, IF1I8,
      EM1I1, EM1I2, EM1I3, EM1I4, EM1I5, EM1I6, EM1I7, EM1I8
   }

   /// <summary>
   /// CrossRoads.dll Interface for C#
   /// </summary>
   public class CrossRoads
   {
      #region Constants

      /// <summary>
      /// Virtual key polled through GetAsyncKeyState by Finish, Pause and WaitForInput.
      /// </summary>
      public const uint ESCAPE   = 0x1B;             // ESC key
      /// <summary>
      /// Error result of the native calls; functions returning int are compared with its bit
      /// pattern through an unchecked cast.
      /// </summary>
      public const uint rbFehler = 0xE0000001;      // error

      public const uint edFehler = rbFehler;

      /// <summary>
      /// Milliseconds slept per loop pass in Pause and WaitForInput.
      /// </summary>
      protected const uint rbPollInterval = 10;      // 10 mSec [2008-01-21]
      #endregion Constants

      #region DLL-Wrapper

      /// <summary>
      /// Every native call except edOpenUSB takes the handle that edOpenUSB returned.
      /// </summary>
      [DllImport ("eduLine.DLL", EntryPoint = "edOpenUSB")]
      public static extern uint edOpenUSB (int ifTyp, int SerialNr);

      [DllImport ("eduLine.DLL", EntryPoint = "edCloseUSB")]
      public static extern uint edCloseUSB (uint iHandle);

      [DllImport ("eduLine.DLL", EntryPoint = "edGetInput")]
      public static extern int edGetInput (uint iHandle, int InputNr);

      [DllImport ("eduLine.DLL", EntryPoint = "edGetInputs")]
      public static extern int edGetInputs (uint iHandle);

      [DllImport ("eduLine.DLL", EntryPoint = "edGetVoltage")]
      public static extern int edGetVoltage (uint iHandle, int VoltNr);

      [DllImport ("eduLine.DLL", EntryPoint = "edGetOutputs")]
      public static extern uint edGetOutputs (uint iHandle);

      [DllImport ("eduLine.DLL", EntryPoint = "edSetOutputs")]
      public static extern uint edSetOutputs (uint iHandle, uint MotorStatus);

      [DllImport ("eduLine.DLL", EntryPoint = "edSetOutput")]
      public static extern uint edSetOutput (uint iHandle, int LampNr, int OnOff);

      [DllImport ("eduLine.DLL", EntryPoint = "edGetActDeviceType")]
      public static extern uint edGetActDeviceType (uint iHandle);

      [DllImport ("eduLine.DLL", EntryPoint = "edGetActDeviceSerialNr")]
      public static extern uint edGetActDeviceSerialNr (uint iHandle);

      [DllImport ("eduLine.DLL", EntryPoint = "edGetActDeviceFirmwareNr")]
      public static extern uint edGetActDeviceFirmwareNr (uint iHandle); // x.xx.xx.xx

      [DllImport ("kernel32", EntryPoint = "Sleep")]
      public static extern void Sleep (uint mSek);

      [DllImport ("kernel32", EntryPoint = "GetTickCount")]
      public static extern uint GetTickCount ();

      /// <summary>
      /// Any nonzero result counts as the key being pressed.
      /// </summary>
      [DllImport ("user32", EntryPoint = "GetAsyncKeyState")]
      public static extern uint GetAsyncKeyState (uint vKey);

      #endregion DLL-Wrapper

      #region Properties

      /// <summary>
      /// Queries the device afresh on each get, without checking the open flag.
      /// </summary>
      public DeviceData ActDevice {
         get {
            DeviceData device = new DeviceData ();

            device.Type = (int)edGetActDeviceType (iHandle);

            device.SerialNr = (int)edGetActDeviceSerialNr (iHandle);

            uint firmwareNr = edGetActDeviceFirmwareNr (iHandle);
            device.Firmware = string.Format ("{0}.{1:00}.{2:00}.{3:00}",       // byte[4] # x.xx.xx.xx
                                             (firmwareNr & 0xFF000000) >> 24,
                                             (firmwareNr & 0x00FF0000) >> 16,
                                             (firmwareNr & 0x0000FF00) >> 8,
                                             firmwareNr & 0x000000FF);

            device.Name = Convert.ToString ((IFTypen)device.Type);

            return device;
         }
      }

      #endregion Properties

      #region Access Methods

      public bool GetInput (Inp InputNr)
      {
         return GetInput ((int)InputNr);
      }

      /// <summary>
      /// True only when the native status is exactly 1; any other non-error value gives false.
      /// </summary>
      public bool GetInput (int InputNr)
      {
         // A handler run by DoEvents can change state such as NotHalt before the device is read.
         if (FDoEvents) Application.DoEvents ();

         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.GetInput");

         int Status = edGetInput (iHandle, InputNr);

         // The native result is int, so the sentinel is compared as its negative int bit pattern.
         if (Status == unchecked((int)rbFehler))
            throw new CrossRoadsException ("InterfaceProblem.GetInput");

         return (Status == 1);
      }

      /// <summary>
      /// Returns the combined input value unchanged; its bit layout is set by the native side.
      /// </summary>
      public int GetInputs ()
      {
         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.GetInputs");

         if (FDoEvents) Application.DoEvents ();

         int Status = edGetInputs (iHandle);

         if (Status == unchecked((int)rbFehler))
            throw new CrossRoadsException ("InterfaceProblem.GetInputs");

         return Status;
      }

      public int GetVoltage (Inp VoltNr)
      {
         return GetVoltage ((int)VoltNr);
      }

      /// <summary>
      /// Returns the raw native reading with no scaling.
      /// </summary>
      public int GetVoltage (int VoltNr)
      {
         if (FDoEvents) Application.DoEvents ();

         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.GetVoltage");

         int Status = edGetVoltage (iHandle, VoltNr);

         if (Status == unchecked((int)rbFehler))
            throw new CrossRoadsException ("InterfaceProblem.GetVoltage");

         return Status;
     }

      public bool OpenStatus {
         get {
            return FOpen;
         }
      }

      /// <summary>
      /// Reads the output state back from the device on every get.
      /// </summary>
      public uint Outputs {
         get {
            if (!FOpen)
               throw new CrossRoadsException ("KeinOpen.Outputs");

            uint Status = edGetOutputs (iHandle);

            if (Status == rbFehler)
               throw new CrossRoadsException ("DeviceProblem.Outputs");

            return Status;
         }
      }

      #endregion Access Methods

      #region Methods

      /// <summary>
      /// When true, Finish returns true and Pause and WaitForInput return at their next check;
      /// OpenUSB resets it to false.
      /// </summary>
      public bool NotHalt {
         get {
            return FNotHalt;
         }
         set {
            FNotHalt = value;
         }
      }

      /// <summary>
      /// Opens the first USB device with serial 0 and message pumping on.
      /// </summary>
      public void OpenUSB ()
      {
         OpenUSB (IFTypen.first_USB, 0, true);
      }

      public void OpenUSB (IFTypen ifTyp, int SerialNr)
      {
         OpenUSB (ifTyp, SerialNr, true);
      }

      /// <summary>
      /// On a failed open the exception is thrown before the open flag is set; after success all
      /// outputs are switched off first, without checking that call's result.
      /// </summary>
      public void OpenUSB (IFTypen ifTyp, int SerialNr, bool DoEvents)
      {
         iHandle = edOpenUSB ((int)ifTyp, SerialNr);

         if (iHandle == rbFehler)
            throw new CrossRoadsException ("DeviceProblem.Open");

         edSetOutputs (iHandle, 0);       // clear all outputs

         FNotHalt = false;
         FOpen = true;
         FDoEvents = DoEvents;
      }

      /// <summary>
      /// Does nothing when not open; if the native close fails, the exception leaves the object
      /// marked open.
      /// </summary>
      public void CloseUSB ()
      {
         if (FOpen) {
            if (edCloseUSB (iHandle) == rbFehler)
               throw new CrossRoadsException ("InterfaceProblem.CloseUSB");

            FOpen = false;
         }
      }

      /// <summary>
      /// Both values pass through as ints: SetOutput(Out.EM1O1, Dir.On) calls edSetOutput with
      /// output 9 and 1.
      /// </summary>
      public void SetOutput (Out OutputNr, Dir OnOff)
      {
         SetOutput ((int)OutputNr, (int)OnOff);
      }

      public void SetOutput (int OutputNr, int OnOff)
      {
         if (FDoEvents) Application.DoEvents ();

         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.SetLamp");

         if (edSetOutput (iHandle, OutputNr, OnOff) == rbFehler)
            throw new CrossRoadsException ("DeviceProblem.SetLamp");
      }

      /// <summary>
      /// Sets all outputs at once from an OutM mask; 0 switches everything off.
      /// </summary>
      public void SetOutputs (uint Status)
      {
         if (FDoEvents) Application.DoEvents ();

         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.SetOutputs");

         if (edSetOutputs (iHandle, Status) == rbFehler)
            throw new CrossRoadsException ("DeviceProblem.SetOutputs");
      }

      /// <summary>
      /// Runs no DoEvents, unlike the other output calls.
      /// </summary>
      public void ClearOutputs ()
      {
         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.ClearOutputs");

         if (edSetOutputs (iHandle, 0) == rbFehler)
            throw new CrossRoadsException ("InterfaceProblem.ClearMotors");
      }

      /// <summary>
      /// Meant as a loop condition: true when NotHalt is set or Escape is down, otherwise it polls
      /// the inputs so a device error surfaces as an exception.
      /// </summary>
      public bool Finish ()
      {
         if (FDoEvents) Application.DoEvents ();

         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.Finish");

         if (FNotHalt || (GetAsyncKeyState (ESCAPE) != 0)) return true;

         if (GetInputs () == unchecked((int)rbFehler))
            throw new CrossRoadsException ("InterfaceProblem.Finish");

         return false;
      }

      /// <summary>
      /// The body runs at least once, so Pause(0) still polls and sleeps one interval; Pause(25)
      /// passes at about 0, 10 and 20 ms and leaves once 30 ms have elapsed.
      /// </summary>
      public void Pause (int mSek)
      {
         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.Pause");

         uint iCurTime = GetTickCount ();
         do {
            if (FDoEvents) Application.DoEvents ();

            if (GetInputs () == unchecked((int)rbFehler))
               throw new CrossRoadsException ("DeviceProblem.Pause");

            if (FNotHalt || (GetAsyncKeyState (ESCAPE) != 0)) return;

            Sleep (rbPollInterval);       // blocking call #10mSec [2008-01-21]
         } while ((GetTickCount () - iCurTime) < mSek);
      }

      public void WaitForInput (Inp InputNr)
      {
         WaitForInput ((int)InputNr);
      }

      public void WaitForInput (int InputNr)
      {
         // Waits for the input to turn on.
         WaitForInput (InputNr, true);
      }

      public void WaitForInput (Inp InputNr, bool OnOff)
      {
         WaitForInput ((int)InputNr, OnOff);
      }

      /// <summary>
      /// The state is checked only after a sleep, so even an input already in the wanted state
      /// costs one poll interval; a return through NotHalt or Escape doesn't mean the state was
      /// reached.
      /// </summary>
      public void WaitForInput (int InputNr, bool OnOff)
      {
         if (!FOpen)
            throw new CrossRoadsException ("KeinOpen.WaitForInput");

         do {
            if (FNotHalt || (GetAsyncKeyState (ESCAPE) != 0)) return;

            if (GetInputs () == unchecked((int)rbFehler))
               throw new CrossRoadsException ("DeviceProblem.WaitForInput");

            Sleep (rbPollInterval);       // blocking call #10mSec [2008-01-21]

            if (FDoEvents) Application.DoEvents ();
         } while (GetInput (InputNr) != OnOff);
      }

      #endregion Methods

      #region Internals

      /// <summary>
      /// Handle from edOpenUSB, passed to every native call.
      /// </summary>
      private uint iHandle;
      /// <summary>
      /// Set by a successful OpenUSB, cleared by CloseUSB; access methods throw while false.
      /// </summary>
      private bool FOpen;
      protected bool FNotHalt;
      /// <summary>
      /// Taken from the DoEvents argument of OpenUSB.
      /// </summary>
      private bool FDoEvents;

      public CrossRoads ()
      {
         FOpen = false;
         FNotHalt = false;
      }

      /// <summary>
      /// Fixed string, independent of any device.
      /// </summary>
      public static string Version {
         get {
            return "2.09.00.01";    // [2008-02-07] WaitForInput
         }
      }

      #endregion Internals
   }

   #region Enums

   /// <summary>
   /// German and English names share the values 0 and 1, which SetOutput passes straight on.
   /// </summary>
   public enum Dir : int         // for motors "OnOff"
   {
      Aus = 0, Off = 0, Ein = 1, On = 1
   }

   #endregion Enums
}
