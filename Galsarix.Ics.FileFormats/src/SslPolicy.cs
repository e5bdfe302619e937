/*
 * Keeps process-wide certificate trust overrides and a list of trace callbacks. The static
 * constructor runs on the first use of the class, for example a call to TrustCertificate or
 * AddDebugger. It then replaces the global ServicePointManager validation callback. That callback
 * accepts a certificate whose hash string is in the trusted set, and otherwise accepts only when
 * there are no policy errors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public static class SslPolicy
    {
        private static readonly ConcurrentBag<string> TrustedThumbprints = new ConcurrentBag<string>();
        private static readonly List<Action<string>> Debuggers = new List<Action<string>>();

        static SslPolicy()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                (sender, certificate, chain, errors) =>
                {
                    // Each validation is traced with its errors and certificate hash before the
                    // decision is made.
                    Debug($"Errors: {errors}, certificate: {certificate.GetCertHashString()}");

                    if (TrustedThumbprints.Contains(certificate.GetCertHashString()))
                        return true;

                    return errors == System.Net.Security.SslPolicyErrors.None;
                };

            Debug("Initialized");
        }

        /// <summary>
        /// Specify a certificate thumbprint that should be trusted.
        /// </summary>
        public static void TrustCertificate(string thumbprint)
        {
            if (string.IsNullOrEmpty(thumbprint))
                throw new ArgumentException("Argument is null or empty", nameof(thumbprint));

            // Contains on the bag compares strings case-sensitively. Upper-casing the thumbprint
            // makes it match the hash string form used in the callback.
            thumbprint = thumbprint.ToUpperInvariant();

            // A thumbprint that is already present is not added a second time.
            if (!TrustedThumbprints.Contains(thumbprint))
                TrustedThumbprints.Add(thumbprint);
        }

        private static void Debug(string message)
        {
            foreach (var debugger in Debuggers)
            {
                // Every registered callback receives each message, prefixed with "SslPolicy ", in
                // the order the callbacks were added.
                debugger.Invoke("SslPolicy " + message);
            }
        }

        public static void AddDebugger(Action<string> debug)
        {
            Debuggers.Add(debug);
            Debug("Added debugger");
        }
    }
}
