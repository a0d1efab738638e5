/*
 * Exception for informational messages that carries a caption and an icon kind for display;
 * constructors without a header fall back to "Info" and Information.
 */
using System;
using System.Windows;
using Lib.Annotations;

namespace Lib
{
   public class InfoException : ApplicationException
   {
      public InfoException([NotNull] string message) : base(message)
      {
         Ini();
      }

      /// <summary>
      /// Unlike the other constructors this one skips Ini, so a null header stays null.
      /// </summary>
      public InfoException([NotNull] string message
         , [CanBeNull] string header
         , MessageBoxImage type = MessageBoxImage.Information) : base(message)
      {
         Header = header;
         Type = type;
      }

      [StringFormatMethod("message")]
      public InfoException([NotNull] string message, [CanBeNull] Exception innerException) 
         : base(message, innerException)
      {
         Ini();
      }

      private void Ini()
      {
         Header = "Info";
         Type = MessageBoxImage.Information;
      }

      [CanBeNull]
      public string Header { get; set; }

      public MessageBoxImage Type { get; set; }

      // ReSharper disable once InconsistentNaming
      public enum MessageBoxImage
      {
         None = 0,
         Error = 16,
         Question = 32,
         Warning = 48,
         Information = 64,
      }
   }
}
