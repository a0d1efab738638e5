/*
 * Buffers log lines in memory and appends them to one file whose name is fixed once in the static
 * constructor. When no file name was obtained, every public method returns without doing anything.
 * Entries pass through Log_, which formats them under a shared lock and flushes the buffer once
 * the entry counter reaches its limit. WriteLogs can also be called directly, and FlashDirekt
 * makes the single-argument Log flush after each entry.
 */
using Lib.Annotations;
using Lib.Extensions;
using Lib.Helpers;
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Lib
{
   public static class Logger
   {
      #region public Eigenschaften

      public static bool FlashDirekt { get; set; }

      #endregion

      #region private Felder

      [NotNull] private static readonly StringBuilder _StringBuilder;
      private static int _indentLevel;
      private const byte _IndentSize = 4;
      [NotNull] private static readonly object _Sync;
      private const int _MaxEinträge = 100;
      private static int _einträge;
      [CanBeNull] private static readonly string _FileName;

      #endregion

      static Logger()
      {
         _Sync = new object();
         _StringBuilder = new StringBuilder();
         _einträge = 0;
         bool direkt = LogHelper.LogDirekt();

         // A file is requested only when logging is on or direct mode is asked for; direct mode
         // sets FlashDirekt only if a file name was returned.
         if (LogHelper.LogStarten() || direkt)
         {
            _FileName = LogHelper.GetLogName();
            if (_FileName != null)
            {
               if (direkt) FlashDirekt = true;
            }
         }
      }

      public static int IndentLevel
      {
         get => _indentLevel;
         set
         {
            // Negative values are ignored, so decrementing below zero leaves the level at 0.
            if (value >= 0)
            {
               _indentLevel = value;
            }
         }
      }

      /// <summary>
      /// Einträge werden geschrieben
      /// </summary>
      public static void WriteLogs()
      {
         if (_FileName != null)
         {
            // Appending and clearing share the lock with Log_, so no entry slips in between write
            // and clear; the lock is reentrant, which lets Log_ call this while holding it.
            lock (_Sync)
            {
               File.AppendAllText(_FileName, _StringBuilder.ToString());
               _StringBuilder.Clear();
            }
         }
      }

      public static void LogException([CanBeNull] Exception ex)
      {
         if (_FileName != null && ex != null)
         {
            Log_($"Nr:{ex.HResult}:{ex}", true);
            WriteLogs();        //vor großer Schnauze sollten die bisherigen Logeinträge ausgegeben werden
         }
      }

      public static void Log(string text)
      {
         if (_FileName != null)
         {
            Log_(text);
            if (FlashDirekt) WriteLogs();
         }
      }

      /// <summary>
      /// Text schreiben ohne Zeile
      /// </summary>
      /// <param name="text"></param>
      public static void Text(string text)
      {
         if (_FileName != null)
         {
            // Passing false drops the thread id and time prefix, but the line still ends with a
            // newline and is not flushed even when FlashDirekt is set.
            Log_(text, false);
         }
      }

      public static void Log([NotNull] string text, string param1)
      {
         if (_FileName != null)
         {
            Log_(string.Format(text, param1));
         }
      }

      public static void Log([NotNull] string text, [NotNull] params object[] args)
      {
         if (_FileName != null)
         {
            Log_(string.Format(text, args));
         }
      }

      private static void Log_(string text, bool mitZeit = true)
      {
          if (_FileName != null)
         {
            lock (_Sync)
            {
               _StringBuilder.Append(AppendString(text, mitZeit));
               _einträge++;

               if (_einträge >= _MaxEinträge)
               {
                  WriteLogs();
               }
            }
         }
      }

      private static string AppendString(string message, bool mitZeit = true)
      {
         var sb = new StringBuilder();
         // Each indent level adds 4 spaces: with level 2, thread 7 and message X the line is 8
         // spaces, 7_, the time as HH:mm:ss plus seven fraction digits, a space and X.
         sb.Append("".PadLeft(_indentLevel*_IndentSize));

         if (mitZeit)
         {
            sb.Append(Thread.CurrentThread.ManagedThreadId);
            sb.Append("_");
            sb.Append(_getTime());
            sb.Append(" ");
         }

         sb.Append(message);
         sb.Append(Environment.NewLine);
         return sb.ToString();
      }

      private static string _getTime()
      {
         return DateTime.Now.ToString("HH:mm:ss fffffff");
      }
   }
}
