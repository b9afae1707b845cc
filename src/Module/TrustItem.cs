using System;
using System.Text.RegularExpressions;

namespace Lorvalor.Client.Module
{
    /// <summary>
    /// Class that contains a regex which is used for the trusted url
    /// </summary>
    public class TrustItem
    {
        #region Regex evidences
        private const string R_ANYTHING_BUT_SLASH = @"[^\/?#]+";     // . and * are extended with escapes automatically
        private const string R_SCHEME = @"[a-z0-9+\-.]{2,}:(?!\d+([\/?#]|$))\/*";    // a host followed by a port is no scheme
        private const string R_ANY_SUBDOMAIN = @"[^\/]+\.";
        private const string R_ANY_SUBDOMAIN_OR_NONE = @"([^\/?#@]+\.)?";
        private const string R_DOMAIN = @"[a-z0-9-]+";
        private const string R_TLD = @"[a-z]{2,}";
        private const string R_DOMAIN_WITH_TLD = R_DOMAIN + @"\." + R_TLD;
        private const string R_LOCAL_FILE = @"(file:\/{3})?[a-z]:";  //also absolute path
        private const string R_STARTS_WITH = @"^";
        private const string R_HOST_END = @"(?=(:\d*)?([\/?#]|$))";       // a colon ends the host only before a port

        #endregion
        
        private Regex Filter { get; }               // Clean trust mask containing only regex
        private bool TrustedReferrer { get; }       // Automatically trust URIs beginning with this as well

        internal TrustItem(string originalMask, bool trustedReferrer)        
        {
            // Construct a Regex as a transform applied to the original mask.
            String regexedMask = originalMask;

            // Remove any stars at the end; they have a special meaning
            regexedMask = regexedMask.TrimEnd('*');

            // Escape any remaining regex special characters
            regexedMask = Regex.Escape(regexedMask); 

            // Make non-star wildcards from cleaned stars
            regexedMask = regexedMask.Replace(@"\*", R_ANYTHING_BUT_SLASH);

            // If it's a local file, begin with the protocol. Otherwise do the prepending thing
            if (MaskDescribesFileProtocol(originalMask))
            {
                if (!MaskStartsWithScheme(originalMask))
                    regexedMask = @"file:///" + regexedMask;
            }
            else
            {
                if (!MaskStartsWithScheme(originalMask))
                {
                    if (!MaskStartsWithSubdomain(originalMask))
                        regexedMask = R_ANY_SUBDOMAIN_OR_NONE + regexedMask;
                    
                    regexedMask = R_SCHEME + regexedMask;       // Anything with any scheme / protocol
                }
            }

            // Check from the beginning, prefix with a carat
            regexedMask = R_STARTS_WITH + regexedMask;

            // A mask that ends in its host name must match the whole host name
            if (!originalMask.EndsWith("*") && !MaskDescribesFileProtocol(originalMask) && MaskEndsInHost(originalMask))
                regexedMask = regexedMask + R_HOST_END;

            Filter = new Regex(regexedMask, RegexOptions.IgnoreCase);
            TrustedReferrer = trustedReferrer;
        }

        public bool IsMatch(string url, string referrer)
        {
            return Filter.IsMatch(url) || (TrustedReferrer && referrer != null && Filter.IsMatch(referrer));
        }

        #region Mask observer methods for Regex

        private static bool MaskStartsWithScheme(string originalMask)
        {
            var regex = new Regex(R_STARTS_WITH + R_SCHEME, RegexOptions.Compiled | RegexOptions.IgnoreCase);

            return regex.IsMatch(originalMask);
        }

        private bool MaskDescribesFileProtocol(string originalMask)
        {
            var regex = new Regex(R_STARTS_WITH + R_LOCAL_FILE, RegexOptions.Compiled | RegexOptions.IgnoreCase);

            return regex.IsMatch(originalMask);
        }

        private static bool MaskEndsInHost(string originalMask)
        {
            var rest = Regex.Replace(originalMask, R_STARTS_WITH + R_SCHEME, string.Empty, RegexOptions.IgnoreCase);

            return rest.Length > 0 && rest.IndexOf('/') < 0;
        }

        private bool MaskStartsWithSubdomain(string originalMask)
        {
            var regex = new Regex(R_STARTS_WITH + R_ANY_SUBDOMAIN + R_DOMAIN_WITH_TLD, RegexOptions.Compiled | RegexOptions.IgnoreCase);

            return regex.IsMatch(originalMask);
        }

        #endregion        
    }
}
