/*
 * Sets two process-wide ServicePointManager settings. The certificate callback accepts a server
 * certificate only when validation found no policy errors, and logs those errors otherwise. The
 * connection limit allows 16 connections per host.
 */
using System.Net;
using System.Net.Security;

namespace Torlara.Net
{
    internal static class Security
    {
        internal static void SetupCertificateCallbackHandlers()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
            {
                if (errors != SslPolicyErrors.None)
                    Console.Error("Server certificate rejected : " + errors);
                return errors == SslPolicyErrors.None;
            };
        }

        /// <summary>
        /// Image downloads, session uploads and the connectivity check share one host.
        /// </summary>
        internal static void ChangeAsyncConnectionLimit()
        {
            ServicePointManager.DefaultConnectionLimit = 16;
        }
    }
}
