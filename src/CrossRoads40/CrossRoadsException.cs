/*
 * Exception thrown by CrossRoads when no device is open or a native call reports an error.
 */
using System;

namespace CrossRoads40
{
   public class CrossRoadsException : ApplicationException
   {
      public CrossRoadsException() {}
      public CrossRoadsException(string message) : base(message) {}
      public CrossRoadsException(string message, Exception inner) : base(message, inner) {}
   }
}
