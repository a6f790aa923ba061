using System;

namespace DrateVex.Exceptions
{
    /// <summary>
    /// Turns an exception into the error text that a web method returns to the scanner.
    /// </summary>
    public static class ExceptionHandler
    {
        public static string Handle(Exception ex)
        {
            return "ERROR:" + ex.Message;
        }
    }
}
