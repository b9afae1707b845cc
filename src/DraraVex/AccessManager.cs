/*
 * Decides whether a URL may be opened, using a trust list whose entries come either from a string
 * array or from a text file, one entry per line. Both loaders first empty the lists and then pass
 * each line to LoadLine, which sorts it into a blacklist or a whitelist by its first character.
 * CheckUrlTrust checks the blacklist before the whitelist, so a URL on both lists is still
 * refused.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorvalor.Client.Common;
using Lorvalor.Client.Module;

namespace Lorvalor.Client.DraraVex
{
    class AccessManager
    {
        internal enum UrlTrustResult
        {
            Allowed,
            TrustedReferrer,
            NotAllowed,
            Forbidden
        }

        private static AccessManager _instance;
        private static readonly object INSTANCE_LOCK = new object();

        private readonly List<TrustItem> _blackList = new List<TrustItem>();
        private readonly List<TrustItem> _whiteList = new List<TrustItem>();

        private AccessManager(){}

        public static AccessManager FromTrustList(string[] policySettingsWhitelist)
        {
            var result = new AccessManager();
            result.LoadTrustList(policySettingsWhitelist);
            return result;
        }

        public static AccessManager FromTrustFile(string cfgTrustFile)
        {
            var result = new AccessManager();
            result.LoadTrustFile(cfgTrustFile);
            return result;
        }

        /// <summary>
        /// Blacklist entries are matched without the referrer and whitelist entries with it. An
        /// empty whitelist allows every URL that is not blacklisted. A non-empty whitelist allows
        /// only URLs that some entry matches, so loading a single '+' line turns default-allow into
        /// default-deny.
        /// </summary>
        internal UrlTrustResult CheckUrlTrust(string url, string referrer )
        {
            foreach (TrustItem item in _blackList)
                if ( item.IsMatch( url, null ) )
                    return UrlTrustResult.Forbidden;
            if ( !_whiteList.Any())
                return UrlTrustResult.Allowed;
            
            foreach (TrustItem item in _whiteList)
                if (item.IsMatch(url, referrer))
                    return UrlTrustResult.Allowed;
            return UrlTrustResult.NotAllowed;
        }

        internal void LoadTrustList( IEnumerable<string> lines )
        {
            CleanLists();
                        
            foreach (string line in lines)
                LoadLine(line);
        }

        internal void LoadTrustFile(string trustFileName)
        {
            CleanLists();
            // A missing or empty file name leaves both lists empty, which CheckUrlTrust treats as
            // allow-all.
            if ( trustFileName.Equals( string.Empty ) || !File.Exists( trustFileName ) ) return;
            StreamReader reader = null;
            string line;
            try
            {
                reader = new StreamReader(trustFileName);
                while ( ( line = reader.ReadLine() ) != null )
                    LoadLine( line );
            }
            catch ( System.Exception ex )
            {
                // Lines read before a failure stay loaded; the exception is logged, not rethrown.
                LogHelper.Log?.Error( this, ex, "Unable to load trust.txt" );
            }
            finally
            {
                reader?.Close();
            }
        }

        private void LoadLine( string line )
        {
            // trim end-of-string characters
            line = line.Trim();
            if ( line.Length == 0 )
                return;

            // get line settings
            char type = line[0];
            string url = line.Remove(0, 1);
            if ( type == '#' )     //It is comment
                return;
            
            // Unprefixed lines, for example "example.org", fall to the default case and become '~'
            // entries built from the whole line, so they are whitelisted. "-example.org" goes to
            // the blacklist, and "+example.org" goes to the whitelist with the TrustItem flag set.
            switch (type)
            {
                case '+':
                    break;
                case '-':
                    break;
                case '~':
                    break;
                default:
                    type = '~';
                    url = line;
                    break;
            }
            url = url.Trim();
            var item = new TrustItem(url, type == '+');
            if ((type == '+') || (type == '~'))
            {
                // List.Contains skips duplicates, which depends on TrustItem's equality.
                if (!_whiteList.Contains(item))
                    _whiteList.Add(item);
            }
            if (type == '-')
            {
                if (!_blackList.Contains(item))
                    _blackList.Add(item);
            }
        }
        private void CleanLists()
        {
            _whiteList.Clear();
            _blackList.Clear();
        }
    }
}
