// Stand-in for the disc and USB recovery-media library: the error it reports, with its code.
using System;

namespace PELVOVANRecoveryMedia
{
    public class VRCException : Exception
    {
        public VRCException(VRCErrorCodes errorCode)
            : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        public VRCErrorCodes ErrorCode { get; private set; }
    }
}
