/*
 * Turns an exception into display text. Only the exact types ApplicationException and AppException
 * give just their message. Any other type, subclasses included, gives the full ToString with the
 * stack trace, and null throws.
 */
using System;

namespace Lib.Extensions
{
    public static class ExceptionExtension
    {
        public static string GetMessage(this Exception ex)
        {
            if (ex == null)
            {
                throw new NullReferenceException("ExceptionExtension.GetMessage, ex==null!");
            }

            return ex.GetType() == typeof (ApplicationException)
                || ex.GetType() == typeof (AppException)
                    ? ex.Message
                    : ex.ToString();
        }
    }
}
