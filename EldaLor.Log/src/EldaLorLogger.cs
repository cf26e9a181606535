namespace EldaLor.Log
{
   using NLog;
   using System;

   /// <summary>
   /// Logger class for EldaLor service.
   /// </summary>
   public class EldaLorLogger : Logger
   {
      private static EldaLorLogger _instance;
      /// <summary>
      /// Created lazily on first use and not locked, so two threads racing here may both call
      /// GetLogger; the cast requires NLog to return an EldaLorLogger for the given type.
      /// </summary>
      private static EldaLorLogger Instance => _instance ?? (_instance =
         (EldaLorLogger)LogManager.GetLogger(nameof(EldaLorLogger), typeof(EldaLorLogger)));

      /// <summary>
      /// Logs a message with a specified log level.
      /// </summary>
      /// <param name="logLevel">LogLevel with which the message will be logged.</param>
      /// <param name="message">The message that will be logged.</param>
      public static void LogInstance(LogLevel logLevel, string message)
      {
         try
         {
            Instance.Log(new LogEventInfo(logLevel, Instance.Name, message));
         }
         catch (Exception ex)
         {
            // A failure while logging is handed to LogException, which swallows anything it
            // throws, so callers never see an exception.
            LogException(ex);
         }
      }

      /// <summary>
      /// Logs the given exception with the error log level.
      /// </summary>
      public static void LogException(Exception exception)
      {
         try
         {
            // Logs at Error using the exception's Message as text, so a null exception throws here
            // and is swallowed.
            Instance.Log(new LogEventInfo(LogLevel.Error, Instance.Name, null, exception.Message, null, exception));
         }
         catch (Exception) { }
      }
   }
}
