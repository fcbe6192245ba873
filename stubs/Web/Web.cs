// Replacement for the maker's web framework (Calrevel.Web): logging, validation results and the
// JSON web client that src/ uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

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

    /// <summary>
    /// Sends the request as a JSON body with the method to the uri and reads the JSON answer into
    /// T; an HTTP error status throws WebException. A type of T's assembly without a parameterless
    /// constructor (as Calrevel.Connect.Seat) is made through its one constructor, its parameters
    /// taken by name from the JSON object.
    /// </summary>
    public class JsonWebClient : IJsonWebClient
    {
        public T MakeServiceRequest<T>(string uri, object request, string method = "POST")
        {
            string answer;
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                answer = client.UploadString(uri, method, request.ToJson());
            }

            var serializer = new JavaScriptSerializer();
            serializer.RegisterConverters(new[] { new ConstructorConverter(typeof(T).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) == null && t.GetConstructors().Length == 1)) });
            return serializer.Deserialize<T>(answer);
        }

        private class ConstructorConverter : JavaScriptConverter
        {
            private readonly Type[] _types;

            public ConstructorConverter(IEnumerable<Type> types)
            {
                _types = types.ToArray();
            }

            public override IEnumerable<Type> SupportedTypes
            {
                get { return _types; }
            }

            public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
            {
                var values = new Dictionary<string, object>(dictionary, StringComparer.OrdinalIgnoreCase);
                var constructor = type.GetConstructors()[0];
                return constructor.Invoke(constructor.GetParameters().Select(p => serializer.ConvertToType(values.GetValueOrDefault(p.Name), p.ParameterType)).ToArray());
            }

            public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }

    public static class JsonExtensions
    {
        public static string ToJson(this object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }
    }

    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value under the key, or the type's default when the key is missing.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }

    /// <summary>
    /// A dictionary whose indexer gives a default value for a missing key instead of throwing.
    /// </summary>
    public class DefaultDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
    {
        private readonly TValue _defaultValue;

        public DefaultDictionary(IDictionary<TKey, TValue> dictionary, TValue defaultValue)
            : base(dictionary)
        {
            _defaultValue = defaultValue;
        }

        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                return TryGetValue(key, out value) ? value : _defaultValue;
            }

            set { base[key] = value; }
        }
    }
}
