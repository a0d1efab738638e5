/*
 * Application exception that carries a title alongside its message, both passed at construction.
 */
using System;
using Lib.Annotations;

namespace Lib
{
   public class AppException : ApplicationException
   {
      public AppException([NotNull] string message, [NotNull] string title) : base(message)
      {
         Title = title;
      }

      public string Title { get; }
   }
}
