/*
 * Stand-in for the PST library's licence class (the library is not served here). It holds no
 * licence logic of the maker's: SetLicense always refuses, and the caller only logs that.
 */
using System;
using System.IO;

namespace Aspose.Email
{
    public class License
    {
        public void SetLicense(Stream stream)
        {
            throw new NotSupportedException("The PST library stand-in accepts no licence.");
        }
    }
}
