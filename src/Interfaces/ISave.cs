/*
 * Contract for saving a memory stream under a file name and viewing it.
 */
using System;
using System.IO;

namespace TripUpload.Interfaces
{
    public interface ISave
    {
        void SaveAndView(string fileName, String contentType, MemoryStream stream);
    }
}
