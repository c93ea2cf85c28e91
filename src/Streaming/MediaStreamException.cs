/*
 * Reports media stream failures with a MediaStreamErrorCategory and an HRESULT beside the message,
 * built either from a wrapped exception or from the DirectShow layer's error info, and prints both
 * in ToString.
 */
using Telvonex.MediaEngine.Streaming.Data;
using System;
using System.Globalization;

namespace Telvonex.MediaEngine.Streaming
{
    public class MediaStreamException : Exception
    {
        internal MediaStreamException(string message, Exception innerException) : base(message, innerException)
        {
            this.Category = MediaStreamErrorCategory.Undefined;
            // With no inner exception the HRESULT is 0.
            base.HResult = innerException?.HResult ?? 0;
        }

        internal MediaStreamException(MediaEngine_Intermediate_DirectShow.DirectShowErrorInfo info)
            : base(info.Message, info.Exception)
        {
            base.HResult = info.HResult;
            // A plain numeric cast, so both category enums must keep matching values.
            this.Category = (MediaStreamErrorCategory)info.Category;
        }

        public MediaStreamErrorCategory Category { get; }

        public override string ToString()
        {
            string exceptionString = base.ToString();
            return String.Format(CultureInfo.InvariantCulture, "Category: {0}\nHRESULT: {1}\nException: {2}", this.Category, base.HResult, exceptionString);
        }
    }
}
