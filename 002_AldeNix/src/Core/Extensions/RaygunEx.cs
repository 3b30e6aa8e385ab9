/*
 * Adds overloads that wrap a plain message, with or without an inner exception, in a
 * ManagedException and pass it to the Raygun client's background send.
 */
using System;
using Mindscape.Raygun4Net;

namespace AldeNix.Core.Extensions
{
    public static class RaygunEx
    {
        public static void SendInBackground(this RaygunClient client, string message)
        {
            client.SendInBackground(new ManagedException(message));
        }

        public static void SendInBackground(this RaygunClient client, string message, Exception innerException)
        {
            client.SendInBackground(new ManagedException(message, innerException));
        }
    }
}
