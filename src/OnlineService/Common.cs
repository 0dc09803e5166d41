using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BackItUp.OnlineService.Common
{
    /// <summary>
    /// The streams of a request body, sent one after another.
    /// </summary>
    public class StreamCollection
    {
        public StreamCollection(params Stream[] streams)
        {
            Streams = streams;
        }

        public IList<Stream> Streams { get; private set; }

        public long Length
        {
            get { return Streams.Sum(stream => stream.Length); }
        }
    }

    internal static class Utility
    {
        /// <summary>
        /// The folder of the provider's settings for the signed-in user, under the local
        /// application data; empty while no user is known.
        /// </summary>
        public static string ComposeCloudRootPath(IStorageAdapter storageAdapter, IUserService userService)
        {
            var email = userService.User == null ? null : userService.User.Email;
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "BackItUp", storageAdapter.Provider.ToString(), email);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
