/*
 * Internal contract with two operations. One downloads over HTTP, reports progress as a float and
 * returns a string; the other builds a User from a file path.
 */
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services
{
    internal interface IUpdateUserService
    {
        Task<string> DownloadNewDialogUserFromHTTP(IProgress<float> httpProgress);
        Task<User> TryToImportUser(string filePath);
    }
}
