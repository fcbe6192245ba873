// Replacement for the maker's web framework (Calrevel.Web): logging, validation results and the
// JSON web client contract that src/ uses.
using System;
using System.IO;

namespace Calrevel.Web
{
    public interface ILogger
    {
        void LogMessage(string message);
        void LogMessage(string message, Exception exception);
        void LogException(Exception exception);
        void LogTrace(string method, string category, string message);
    }

    /// <summary>
    /// Writes one line a message to the file that a setting names, or to standard error when no
    /// file is named.
    /// </summary>
    public class TextLogger : ILogger
    {
        private static readonly object Sync = new object();
        private readonly string _path;

        public TextLogger(string path)
        {
            _path = path;
        }

        public void LogMessage(string message)
        {
            Write("MESSAGE", message);
        }

        public void LogMessage(string message, Exception exception)
        {
            Write("MESSAGE", message + Environment.NewLine + exception);
        }

        public void LogException(Exception exception)
        {
            Write("EXCEPTION", exception.ToString());
        }

        public void LogTrace(string method, string category, string message)
        {
            Write("TRACE", string.Format("{0} {1}: {2}", category, method, message));
        }

        private void Write(string level, string text)
        {
            var line = string.Format("{0:u} {1} {2}", DateTime.UtcNow, level, text);
            lock (Sync)
            {
                if (string.IsNullOrEmpty(_path))
                {
                    Console.Error.WriteLine(line);
                }
                else
                {
                    File.AppendAllText(_path, line + Environment.NewLine);
                }
            }
        }
    }

    /// <summary>
    /// The outcome of a validation: valid when no ValidationError is set.
    /// </summary>
    public class ValidationResult<T>
    {
        public T ValidationError { get; set; }

        public bool IsValid
        {
            get { return ValidationError == null; }
        }
    }

    public static class ValidationResult
    {
        public static ValidationResult<T> SuccessfulResult<T>()
        {
            return new ValidationResult<T>();
        }
    }

    public interface IJsonWebClient
    {
        T MakeServiceRequest<T>(string uri, object request, string method = "POST");
    }
}
