/*
 * Parses paired "--name value" arguments and verifies the registered installation. It then either
 * asks processes in the directory to close or checks that none remain, with a 5000 ms budget. The
 * target is verified before the process step and again after it succeeds, so a directory that
 * changes mid-run rejects the install. Exit code 0 means the target was verified; 2 covers a
 * failed result or any thrown error, which is printed to standard error.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QuickerAgent.Installer
{
    public static class InstallerOwnership
    {
        public static int Main(string[] args)
        {
            try
            {
                Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.Ordinal);
                // Steps by two: each flag must start with "--", be followed by a value, and appear
                // only once, so an odd count such as "--mode" alone throws.
                for (int i = 0; i < args.Length; i += 2)
                {
                    if (i + 1 >= args.Length || !args[i].StartsWith("--", StringComparison.Ordinal) || options.ContainsKey(args[i])) throw new IOException("Invalid ownership arguments.");
                    options.Add(args[i], args[i + 1]);
                }
                string[] required = new string[] { "--directory", "--install-key", "--uninstall-key", "--product", "--executable", "--mode" };
                for (int i = 0; i < required.Length; i++) if (!options.ContainsKey(required[i])) throw new IOException("Incomplete ownership arguments.");
                // Requiring exactly six entries, with all six required keys present, means no
                // unknown flag is accepted.
                if (options.Count != 6 || (options["--mode"] != "close" && options["--mode"] != "verify")) throw new IOException("Unsupported ownership mode.");
                // Reads the registration again on every call instead of caching it, so each later
                // check sees the current state.
                Func<ResolvedInstallationDirectory> verify = delegate
                {
                    return InstallationRegistration.Verify(options["--directory"], InstallationRegistration.Read(options["--install-key"], options["--uninstall-key"]), options["--product"], options["--executable"]);
                };
                verify();
                NativeInstallationProcessPlatform platform = new NativeInstallationProcessPlatform(verify, null);
                ProcessStopResult result = options["--mode"] == "close" ? ProcessOwnershipPolicy.CloseRoots(platform, options["--directory"], 5000) : ProcessOwnershipPolicy.VerifyClosed(platform, options["--directory"], 5000);
                Console.WriteLine(result.Code + "; rootCloseRequests=" + result.RootCloseRequests);
                // A failed close or verify returns 2 before the final target check runs.
                if (!result.Success) return 2;
                verify();
                Console.WriteLine("INSTALLATION_TARGET_VERIFIED");
                return 0;
            }
            catch (Exception error) { Console.Error.WriteLine("INSTALLATION_OWNERSHIP_REJECTED: " + error.Message); return 2; }
        }
    }
}
