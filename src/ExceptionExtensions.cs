using System;

namespace Telnoto.FeedReader
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The type, message and stack trace of the exception and of its inner exceptions.
        /// </summary>
        public static string Format(this Exception ex)
        {
            return ex.ToString();
        }
    }
}
