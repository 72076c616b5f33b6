// Stand-in for the Foxit PDF SDK for .NET (namespace foxit): the exception its calls throw.
// Only the members the project calls, written from its callers; see README.md, stubs table.
using foxit.common;

namespace foxit
{
    public class PDFException : System.Exception
    {
        private readonly ErrorCode error_code_;

        internal PDFException(ErrorCode error_code) : base(error_code.ToString())
        {
            error_code_ = error_code;
        }

        public ErrorCode GetErrorCode()
        {
            return error_code_;
        }
    }
}
