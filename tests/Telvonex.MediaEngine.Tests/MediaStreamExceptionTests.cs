/*
 * Checks both ways a MediaStreamException is built. From a DirectShowErrorInfo it takes the
 * category, HRESULT, message and inner exception. From a message and an inner exception it copies
 * the inner exception's HResult.
 */
using System;
using System.Runtime.InteropServices;
using MediaEngine_Intermediate_DirectShow;
using Telvonex.MediaEngine.Streaming;
using Telvonex.MediaEngine.Streaming.Data;
using Xunit;

namespace Telvonex.MediaEngine.Tests
{
    public class MediaStreamExceptionTests
    {
        [Fact]
        public void FromDirectShowErrorInfo_TakesItsCategoryHResultMessageAndException()
        {
            var cause = new InvalidOperationException();
            // unchecked is needed because 0x80070057 exceeds int.MaxValue; as a signed int it is
            // -2147024809, the number ToString prints below.
            var info = new DirectShowErrorInfo("The source is not an absolute URI", cause, unchecked((int)0x80070057), DirectShowErrorCategory.InvalidSource);

            var exception = new MediaStreamException(info);

            Assert.Equal(MediaStreamErrorCategory.InvalidSource, exception.Category);
            Assert.Equal(unchecked((int)0x80070057), exception.HResult);
            Assert.Equal("The source is not an absolute URI", exception.Message);
            Assert.Same(cause, exception.InnerException);
            // The text starts with the category and HRESULT lines, joined by "\n" regardless of
            // platform newline.
            Assert.StartsWith("Category: InvalidSource\nHRESULT: -2147024809\n", exception.ToString());
        }

        [Fact]
        public void FromInnerException_TakesItsHResult_OrZeroWithoutOne()
        {
            // COMException's second argument sets its HResult to 42, which the new exception
            // copies.
            var inner = new COMException("device lost", 42);

            var exception = new MediaStreamException("failed", inner);

            Assert.Equal(42, exception.HResult);
            Assert.Equal(MediaStreamErrorCategory.Undefined, exception.Category);
            // With a null inner exception, HResult falls back to 0.
            Assert.Equal(0, new MediaStreamException("failed", null).HResult);
        }
    }
}
